using System;
using System.Threading.Tasks;
using EvreVik.PDV_Telas;
using Npgsql;

namespace EvreVik.Produtos
{
    /// <summary>
    /// Prints the receipt the PDV offers after a store-credit (crediário) payment is received
    /// (PDV.3 FinalizaRecCrediario). The receipt is the one-value report of the cash movements,
    /// printed by ClassReciboAporteSangria, with the amount paid so far on the sale's instalments
    /// and, in the note, the sale, the customer and what is still open.
    /// </summary>
    public class ClassImprimeComprovante
    {
        private ClassReciboAporteSangria Recibo = new ClassReciboAporteSangria();
        private Selects.SelectNfeCab s_NfeCab = new Selects.SelectNfeCab();

        /// <summary>
        /// async void like the other print calls of the PDV: control returns to the caller at the
        /// first await.
        /// </summary>
        public async void Comprovante(string ID_NFe, string NomeImpressora, string TipoPapel, int id_impressora)
        {
            int id_nf = Convert.ToInt32(ID_NFe);
            decimal Pago = 0, EmAberto = 0;
            string Cliente = "";

            foreach (var x in await s_NfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", ID_NFe))
                Cliente = x.dest_razao_social;

            const string SELECT = "select coalesce(sum(coalesce(vpago, 0)), 0), coalesce(sum(vdup - coalesce(vpago, 0)), 0) from nfe_duplicata where id_nf = @id_nf";
            using (var Conex = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                await Conex.OpenAsync();
                using (var pgCom = new NpgsqlCommand(SELECT, Conex))
                {
                    pgCom.Parameters.AddWithValue("id_nf", id_nf);
                    using (var dr = await pgCom.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            Pago = dr.GetDecimal(0);
                            EmAberto = dr.GetDecimal(1);
                        }
                    }
                }
            }

            string Obs = "Venda Nº " + id_nf.ToString("000000") + " - " + Cliente + " - Em aberto: " + EmAberto.ToString("N2");
            Recibo.ImprimeReciboSangriaAporte("COMPROVANTE DE PAGAMENTO - CREDIÁRIO", Pago, Obs, NomeImpressora, TipoPapel, id_impressora);
        }
    }
}
