using System;
using Xunit;

namespace EvreVik.Tests.Estoque
{
    [Collection("Banco")]
    public class RastreabilidadeTests
    {
        private readonly Banco banco;

        public RastreabilidadeTests(Banco banco)
        {
            this.banco = banco;
            SharedVariables.apps.StrConn = banco.StrConn;
            SharedVariables.apps.VersaoWeb = false;
        }

        private void Lote(int id_prod, int dias, bool notificar) =>
            banco.Executar("insert into produto_rastro (id_prod, num_lote, qtd_lote, qtd_usada, data_vencimento, notificar) values (" +
                id_prod + ", 'L" + dias + "', 10, 0, current_date + " + dias + ", " + notificar + ")");

        // After login the program warns of batches expired or within the product's alerta_vct
        // days (the latter only when the batch is flagged to notify); a far-future date means none.
        [Fact]
        public async System.Threading.Tasks.Task ExpiryWarningGivesTheEarliestExpiredOrFlaggedBatchWithinTheProductsWarningDays()
        {
            banco.Executar("delete from produto_rastro");
            int id_prod = Convert.ToInt32(banco.Valor("insert into produto_cad (codigo, descricao, alerta_vct) values ('LOTE1', 'PRODUTO COM LOTE', 10) returning id_prod"));
            var rastro = new EvreVik.Selects.SelectRastoProduto();

            Lote(id_prod, 40, true);
            Lote(id_prod, 5, false);
            Assert.True((await rastro.VerificaSeTemProdVencendo(banco.StrConn)).Year > DateTime.Now.Year + 20);

            Lote(id_prod, 5, true);
            Assert.Equal(DateTime.Today.AddDays(5), await rastro.VerificaSeTemProdVencendo(banco.StrConn));

            Lote(id_prod, -2, false);
            Assert.Equal(DateTime.Today.AddDays(-2), await rastro.VerificaSeTemProdVencendo(banco.StrConn));
        }
    }
}
