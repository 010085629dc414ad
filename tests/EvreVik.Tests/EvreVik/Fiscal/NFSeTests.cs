using System;
using System.Linq;
using System.Text;
using EvreVik.NFSe;
using EvreVik.NFSe.RetornosWebService;
using Xunit;

namespace EvreVik.Tests.Fiscal
{
    /// <summary>
    /// The NFS-e window's pieces that hold no WPF type: the service lines and totals read back from
    /// nfs_servicos, and the handling of the city's replies (PDF and batch critique).
    /// </summary>
    public class NFSeTests
    {
        [Fact]
        public void PdfReplyGivesTheBase64Document()
        {
            string pdf = Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4\n%teste\n%%EOF"));
            string resposta = "<retorno><codigo>0</codigo><nota><numero>15</numero><pdf>" + pdf + "</pdf></nota></retorno>";

            var ret = new classRetornoPDF();

            Assert.Equal("%PDF-1.4\n%teste\n%%EOF", Encoding.ASCII.GetString(Convert.FromBase64String(ret.RetornoStringPDF(resposta))));
            Assert.Equal(pdf, ret.RetornoStringPDF("  " + pdf + "\r\n"));
            Assert.Equal("", ret.RetornoStringPDF("<retorno><erro>Error1159 Nota fiscal já foi emitida</erro></retorno>"));
        }

        [Fact]
        public void BatchCritiqueGivesEachReason()
        {
            var ret = new classTrataRetCritica();

            resultadoLote processado = ret.RetornoCritica(
                "<resultadoLote><NFSe><motivos><mot>Nota aceita</mot><mot>Error3594 Local de tributação inválido</mot></motivos></NFSe></resultadoLote>");
            Assert.Equal(new[] { "Nota aceita", "Error3594 Local de tributação inválido" }, processado.NFSe.motivos);

            resultadoLote rejeitado = ret.RetornoCritica("<resultadoLote><mot>Error1310 Série não autorizada</mot></resultadoLote>");
            Assert.Null(rejeitado.NFSe);
            Assert.Equal("Error1310 Série não autorizada", rejeitado.mot);
        }
    }

    [Collection("Banco")]
    public class NFSeServicosTests
    {
        private readonly Banco banco;

        public NFSeServicosTests(Banco banco)
        {
            this.banco = banco;
            SharedVariables.apps.StrConn = banco.StrConn;
            SharedVariables.apps.VersaoWeb = false;
        }

        [Fact]
        public void ServiceLinesAndTotalsOfOneInvoice()
        {
            // The lines as InsertNFSe (a class holding the WPF application) writes them; one of another invoice.
            banco.Executar(
                "insert into nfs_servicos (id_nfs, nitem, cserv, clcserv, xserv, utrib, qtrib, vunit, vserv, vdesc, vbciss, piss, viss, vretinss, vret_ir, presp_issqn) values" +
                " (901, 2, 1401, '', 'INSTALACAO', 'UN', 1, 300, 300, 0, 300, 3, 9, 33, 4.5, '')," +
                " (901, 1, 1402, '0', 'MANUTENCAO', 'H', 4, 50, 200, 20, 180, 3, 5.4, 0, 0, '1')," +
                " (902, 1, 1402, '0', 'OUTRA NOTA', 'H', 1, 99, 99, 0, 99, 3, 2.97, 0, 0, '1')");

            var s = new SelectNFS_Servicos();
            var linhas = s.ListaNFSeServ(SharedVariables.apps.StrConn, 901, 0);

            Assert.Equal(new[] { "MANUTENCAO", "INSTALACAO" }, linhas.Select(l => l.xserv));
            Assert.Equal(0, linhas[1].clcserv);
            Assert.Equal(1, linhas[0].presp_issqn);

            var t = s.TotaisNFSe(SharedVariables.apps.StrConn, 901).Single();
            Assert.Equal(500m, t.vserv);
            Assert.Equal(20m, t.vdesc);
            Assert.Equal(480m, t.vbciss);
            Assert.Equal(14.4m, t.viss);
            Assert.Equal(33m, t.vretinss);
            Assert.Equal(4.5m, t.vret_ir);
        }
    }
}
