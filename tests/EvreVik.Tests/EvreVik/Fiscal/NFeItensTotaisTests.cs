using System;
using System.Linq;
using System.Threading.Tasks;
using EvreVik.Classes;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Xunit;

namespace EvreVik.Tests.Fiscal
{
    /// <summary>
    /// NF-e item taxes worked out by the item calculators (Classes/ImpostosItemNFe.cs, as the item
    /// detail window runs them) and the invoice totals SelectAuxNFe sums from the lines, against
    /// the test database. The header and the lines are written here as cadNFe and AddProdNFe write
    /// them: those writers name WPF types (AddProd creates InsertEstoque, which holds the App).
    /// </summary>
    [Collection("Banco")]
    public class NFeItensTotaisTests
    {
        private readonly Banco banco;

        public NFeItensTotaisTests(Banco banco)
        {
            this.banco = banco;
            SharedVariables.apps.StrConn = banco.StrConn;
            SharedVariables.apps.VersaoWeb = false;
        }

        private int NovaNFe() => Convert.ToInt32(banco.Valor("insert into nfe_cabecalho (modelo, status) values (55, 'D') returning id"));

        private int Linha(int id_nfe, int item, decimal valor_total, decimal vdesc, decimal picms, string ipi_pipi, decimal pis_ppis,
            decimal cofins_pcofins, decimal pmvast, decimal picmsst) =>
            Convert.ToInt32(banco.Valor(
                "insert into nfe_produtos (id_nfe, num_item_nfe, qtd, valor_total, vdesc, vfrete, vseg, voutro, picms, predbc, ipi_pipi," +
                " pis_ppis, cofins_pcofins, pmvast, predbcst, picmsst, vicmsst, vbcst, calc_auto) values" +
                $" ({id_nfe}, {item}, 1, {valor_total}, {vdesc}, 0, 0, 0, {picms}, 0, '{ipi_pipi}', {pis_ppis}, {cofins_pcofins}," +
                $" {pmvast}, 0, {picmsst}, 0, 0, true) returning id"));

        private object Coluna(string coluna, int id) => banco.Valor($"select {coluna} from nfe_produtos where id = {id}");

        // The item detail window's calculators, on the line it is editing.
        private static void Calcula(int id_linha, classNFeCabecalho cab)
        {
            SharedVariables.apps.id_prod_nfe = id_linha;
            new classImpostoIPI().CalculoIPl(cab);
            new classImpostoICMS().CalculodoICMS(cab);
            new classImpostoPIS().CalculoPIS(cab);
            new classImpostoCOFINS().CalculoCOFINS(cab);
            new classImpostoICMSST().CalculodoICMSST(cab);
            new classICMSUFDestino().GetProdutoNCM(cab, false);
        }

        [Fact]
        public async Task TwoLinesGiveTheInvoiceTotals()
        {
            var cab = new classNFeCabecalho { ind_final = 0, id_dest = 1, ind_ie_dest = 1 };
            int id_nfe = NovaNFe();
            int linha1 = Linha(id_nfe, 1, 300m, 0, 18, "5", 1.65m, 7.6m, 0, 0);
            int linha2 = Linha(id_nfe, 2, 150m, 10m, 18, "0", 0, 0, 40, 18);
            Calcula(linha1, cab);
            Calcula(linha2, cab);

            Assert.Equal(54m, Coluna("vicms", linha1));
            Assert.Equal(15m, Coluna("ipi_vipi", linha1));
            Assert.Equal(140m, Coluna("vbc", linha2));

            var s = new SelectAuxNFe();
            await s.TotaisNFe(SharedVariables.apps.StrConn, id_nfe, 0);
            var t = s.ListTotaisNFe.Single();

            Assert.Equal(450m, t.totalproduto);
            Assert.Equal(10m, t.vdesc);
            Assert.Equal(440m, t.icms_vbc);
            Assert.Equal(79.20m, t.vicms);
            Assert.Equal(196m, t.vbcst);          // (150 - 10) x 1.40
            Assert.Equal(10.08m, t.vicmsst);      // 196 x 18% less the line's own 25.20
            Assert.Equal(15m, t.ipi_vipi);
            Assert.Equal(4.95m, t.pis_vpis);
            Assert.Equal(22.80m, t.cofins_vcofins);
            Assert.Equal(0m, t.tot_vicms_ufdest);
            Assert.Equal(465.08m, t.tot_vnf);     // 450 - 10 + 10.08 + 15
        }

        [Fact]
        public void FinalConsumerAddsIpiToTheBaseAndInterstateOwesTheDestinationState()
        {
            int id_nfe = NovaNFe();
            int linha = Linha(id_nfe, 1, 100m, 0, 12, "10", 0, 0, 0, 0);
            banco.Executar($"update nfe_produtos set picms_uf_dest = 18, picms_inter = 12, pfcp_uf_dest = 2 where id = {linha}");

            // A contributor in the same state: own ICMS on the product value only, nothing to the destination.
            Calcula(linha, new classNFeCabecalho { ind_final = 0, id_dest = 1, ind_ie_dest = 1 });
            Assert.Equal(12m, Coluna("vicms", linha));
            Assert.Equal(0m, Coluna("vicms_uf_dest", linha));

            // A non-contributor final consumer in another state.
            Calcula(linha, new classNFeCabecalho { ind_final = 1, id_dest = 2, ind_ie_dest = 9 });
            Assert.Equal(110m, Coluna("vbc", linha));            // 100 + IPI 10
            Assert.Equal(13.20m, Coluna("vicms", linha));
            Assert.Equal(110m, Coluna("vbc_uf_dest", linha));
            Assert.Equal(6.60m, Coluna("vicms_uf_dest", linha));  // 110 x (18% - 12%)
            Assert.Equal(2.20m, Coluna("vfcp_uf_dest", linha));
        }

        [Fact]
        public void StNeverGoesNegative()
        {
            var cab = new classNFeCabecalho { ind_final = 0, id_dest = 1, ind_ie_dest = 1 };
            int linha = Linha(NovaNFe(), 1, 100m, 0, 12, "0", 0, 0, 10, 12);

            Calcula(linha, cab);
            Assert.Equal(1.20m, Coluna("vicmsst", linha));        // 110 x 12% less own 12.00

            banco.Executar($"update nfe_produtos set picms = 18 where id = {linha}");
            Calcula(linha, cab);
            Assert.Equal(0m, Coluna("vicmsst", linha));           // 13.20 less own 18.00
        }

        [Fact]
        public async Task StOnlyUnderACfopOfTheSubstituteTaxpayer()
        {
            banco.Executar("insert into cfop (codigo, descricao) values" +
                " (5401, 'Venda de produção do estabelecimento em operação com produto sujeito ao regime de substituição tributária, na condição de contribuinte substituto')," +
                " (5405, 'Venda de mercadoria adquirida ou recebida de terceiros em operação com mercadoria sujeita ao regime de substituição tributária, na condição de contribuinte substituído')," +
                " (5102, 'Venda de mercadoria adquirida ou recebida de terceiros')");
            var s = new SelectAuxNFe();

            Assert.True(await s.CalcularST(SharedVariables.apps.StrConn, " 5401 "));
            Assert.False(await s.CalcularST(SharedVariables.apps.StrConn, "5405"));
            Assert.False(await s.CalcularST(SharedVariables.apps.StrConn, "5102"));
            Assert.False(await s.CalcularST(SharedVariables.apps.StrConn, ""));
        }
    }
}
