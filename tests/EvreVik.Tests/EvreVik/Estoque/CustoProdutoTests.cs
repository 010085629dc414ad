using System;
using System.Linq;
using ViewModel;
using Xunit;

namespace EvreVik.Tests.Estoque
{
    [Collection("Banco")]
    public class CustoProdutoTests
    {
        private readonly Banco banco;

        public CustoProdutoTests(Banco banco)
        {
            this.banco = banco;
            SharedVariables.apps.StrConn = banco.StrConn;
            SharedVariables.apps.VersaoWeb = false;
        }

        private int Produto(string codigo, decimal com_imp, decimal sem_imp, bool contem_estrutura) =>
            Convert.ToInt32(banco.Valor("insert into produto_cad (codigo, descricao, custo_com_imp, custo_sem_imp, contem_estrutura) values ('" +
                codigo + "', '" + codigo + "', " + com_imp + ", " + sem_imp + ", " + contem_estrutura + ") returning id_prod"));

        // As the structure window writes a line: ini_validade = DateTime.Now, fim_validade 01.01.2117.
        private void Linha(int id_pai, int id_prod, decimal qtd, bool flg_custo, string ini = "now()", string fim = "'01.01.2117'") =>
            banco.Executar("insert into produto_estrutura (id_pai, id_prod, qtd, flg_custo, ini_validade, fim_validade, pasta) values (" +
                id_pai + ", " + id_prod + ", " + qtd + ", " + flg_custo + ", " + ini + ", " + fim + ", false)");

        // The cost of a product is qtd x cost summed over its costed components valid today;
        // components that have their own structure come as separate rows, first, for the next level.
        // CUSTO-IMP is registered as a supplier's invoice registers it (ImportNFe.CadastroProduto): custo_com_imp
        // only, no custo_sem_imp and no contem_estrutura.
        [Fact]
        public async System.Threading.Tasks.Task CostSumsTodaysCostedComponentsAndListsSubAssembliesFirst()
        {
            int pai = Produto("CUSTO-PAI", 0, 0, true);
            Linha(pai, Produto("CUSTO-A", 5, 4, false), 2, true);
            Linha(pai, Produto("CUSTO-B", 3, 2.5m, false), 1, true, ini: "current_date - 10");
            Linha(pai, Convert.ToInt32(banco.Valor("insert into produto_cad (codigo, descricao, custo_com_imp) values ('CUSTO-IMP', 'CUSTO-IMP', 8) returning id_prod")), 2, true);
            Linha(pai, Produto("CUSTO-SEM-FLAG", 100, 100, false), 1, false);
            Linha(pai, Produto("CUSTO-VENCIDO", 50, 50, false), 1, true, ini: "current_date - 10", fim: "current_date - 1");
            int sub = Produto("CUSTO-SUB", 7, 7, true);
            Linha(pai, sub, 3, true);

            var custo = await new SelectCusto().CalcCusto(banco.StrConn, pai);

            Assert.Equal(2, custo.Count);
            Assert.True(custo[0].contem_estrutura);
            Assert.Equal(sub, custo[0].id_prod);
            Assert.Equal(0m, custo[0].custo_com_imp);
            Assert.Equal(29m, custo[1].custo_com_imp);
            Assert.Equal(10.5m, custo[1].custo_sem_imp);
        }

        // A parent made only of sub-assemblies has no flat component to sum: its summed row comes
        // with zero cost, after the sub-assembly rows, not as a read error that cuts the list short.
        [Fact]
        public async System.Threading.Tasks.Task ParentWithOnlySubAssembliesGetsAZeroSummedRow()
        {
            int pai = Produto("CUSTO-SO-SUB-PAI", 0, 0, true);
            int sub = Produto("CUSTO-SO-SUB", 7, 7, true);
            Linha(pai, sub, 2, true);

            var custo = await new SelectCusto().CalcCusto(banco.StrConn, pai);

            Assert.Equal(2, custo.Count);
            Assert.Equal(sub, custo[0].id_prod);
            Assert.False(custo[1].contem_estrutura);
            Assert.Equal(0m, custo[1].custo_com_imp);
            Assert.Equal(0m, custo[1].custo_sem_imp);
        }

        // The web version reads the rows from the web service (Estruturas/EstruturaProduto.php), every
        // field as text; each row keeps its cost with taxes and its cost without taxes apart.
        [Fact]
        public async System.Threading.Tasks.Task WebVersionKeepsTheCostWithoutTaxesOfEachRow()
        {
            var livre = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            livre.Start();
            string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)livre.LocalEndpoint).Port + "/";
            livre.Stop();
            string urlAntiga = SharedVariables.apps.UrlWebService;
            using (var servico = new System.Net.HttpListener())
            {
                servico.Prefixes.Add(url);
                servico.Start();
                var atendido = System.Threading.Tasks.Task.Run(async () =>
                {
                    var pedido = await servico.GetContextAsync();
                    byte[] json = System.Text.Encoding.UTF8.GetBytes("[{\"id_pai\":\"1\",\"id_prod\":\"2\",\"contem_estrutura\":\"false\",\"qtd\":\"2\",\"custo_com_imp\":\"5\",\"custo_sem_imp\":\"4\"}]");
                    pedido.Response.OutputStream.Write(json, 0, json.Length);
                    pedido.Response.Close();
                });
                try
                {
                    SharedVariables.apps.VersaoWeb = true;
                    SharedVariables.apps.UrlWebService = url;

                    var custo = await new SelectCusto().CalcCusto(banco.StrConn, 1);
                    await atendido;

                    Assert.Equal(5m, custo.Single().custo_com_imp);
                    Assert.Equal(4m, custo.Single().custo_sem_imp);
                }
                finally
                {
                    SharedVariables.apps.VersaoWeb = false;
                    SharedVariables.apps.UrlWebService = urlAntiga;
                }
            }
        }
    }
}
