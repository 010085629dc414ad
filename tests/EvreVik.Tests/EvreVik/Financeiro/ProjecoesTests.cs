using System.Linq;
using EvreVik.Selects;
using Xunit;

namespace EvreVik.Tests.Financeiro
{
    /// <summary>
    /// Revenue/expense projections (window Projecoes): the rows the window lists by tipo
    /// and the id it looks up to choose between updating a year and inserting one.
    /// </summary>
    [Collection("Banco")]
    public class ProjecoesTests
    {
        private readonly Banco banco;

        public ProjecoesTests(Banco banco)
        {
            this.banco = banco;
            SharedVariables.apps.StrConn = banco.StrConn;
            SharedVariables.apps.VersaoWeb = false;
        }

        [Fact]
        public void ProjectionsAreListedByTipoNewestYearFirstAndFoundByTipoAndYear()
        {
            banco.Executar("delete from proj_receita_desp;" +
                "insert into proj_receita_desp (tipo, ano, janeiro, fevereiro, marco, abril, maio, junho, julho, agosto, setembro, outubro, novembro, dezembro) values " +
                "('D', 2025, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10)," +
                "('D', 2026, 1500.5, 1500.5, 1500.5, 1500.5, 1500.5, 1500.5, 1500.5, 1500.5, 1500.5, 1500.5, 1500.5, 1500.5)," +
                "('R', 2026, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99);");
            var p = new SelectProjDespRec();

            var despesas = p.ListaProjecao(banco.StrConn, "D");

            Assert.Null(p.ERRO);
            Assert.Equal(new[] { "2026", "2025" }, despesas.Select(d => d.ano));
            Assert.Equal(1500.5, despesas[0].dezembro);
            int id2026 = despesas[0].id;
            Assert.Equal(id2026, p.ReturnId(banco.StrConn, "D", "2026"));
            Assert.Equal(0, p.ReturnId(banco.StrConn, "D", "2027"));
        }
    }
}
