/*
 * Lists every non-cancelled nfe_duplicata for one month, year and title type, with its clifor
 * name, value, accounting-account description and note, sorted by razaosocial. The only method
 * fills ListContaContabilDetalhe and returns it. Errors are checked with Aux.MessagemErrosPostgres
 * and, if it returns false, sent through email.EnviaErro and shown in a MessageBox; the list then
 * holds the rows read before the failure.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;  
using NpgsqlTypes;
using System;  
using System.Collections.ObjectModel;  
using System.Threading.Tasks;  
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectContasContabilDetalhe
    {
        public ObservableCollection<ClassContasContabilDetalhe> ListContaContabilDetalhe { get; set; }

        App app = Application.Current as App;

        EnviaEmailSSL email = new EnviaEmailSSL();

        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        public async Task<ObservableCollection<ClassContasContabilDetalhe>> BuscaContasContabilDetalhe(string StrConn, string Mes, string Ano, string Tipo)
        {
            ListContaContabilDetalhe = new ObservableCollection<ClassContasContabilDetalhe>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {

                try
                {
                    Conex1.Open();

                    string SQL = "";

                    // The LEFT JOIN keeps duplicates without an account, and the CASE replaces
                    // their NULL description with a fixed label, so conta_contabil is never NULL
                    // when read. Month and year are extracted from dvenc and cast to INTEGER.
                    SQL = "Select d.id_clifor, c.razaosocial, d.vdup, (case when cc.descricao is null THEN 'OUTROS NÃO INFORMADO' ELSE cc.descricao END) as conta_contabil, " +
                                "CAST((EXTRACT('month' FROM d.dvenc)) as INTEGER) as mes, CAST((EXTRACT(YEAR FROM d.dvenc)) as INTEGER) as ano, " +
                                "d.obs from clifor c, nfe_duplicata d LEFT JOIN conta_contabil cc ON d.id_conta_contabil = cc.id where c.id_clifor = d.id_clifor and " +
                                    "d.cancelado = FALSE and EXTRACT('month' FROM d.dvenc) = @mes and EXTRACT(YEAR FROM d.dvenc) = @ano and d.tipo_titulo = @tipo order by c.razaosocial" ;

                            using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                            {
                                // All three filters are sent with unknown type so PostgreSQL casts
                                // the text to match EXTRACT and tipo_titulo. For example, Mes "3"
                                // with a given Ano selects duplicates due in March of that year.
                                Cmd1.Parameters.Add(new NpgsqlParameter("@mes", NpgsqlDbType.Unknown) { Value = Mes ?? "" });
                                Cmd1.Parameters.Add(new NpgsqlParameter("@ano", NpgsqlDbType.Unknown) { Value = Ano ?? "" });
                                Cmd1.Parameters.Add(new NpgsqlParameter("@tipo", NpgsqlDbType.Unknown) { Value = Tipo ?? "" });

                                using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                                {
                                    if (ds1.HasRows)
                                    {
                                        while (ds1.Read())
                                        {
                                            string obs = "";
                                            // obs may be NULL and then becomes an empty string,
                                            // whereas razaosocial and vdup are read directly.
                                            if (!ds1.IsDBNull(ds1.GetOrdinal("obs"))) obs = ds1.GetString(ds1.GetOrdinal("obs"));

                                           ListContaContabilDetalhe.Add(new ClassContasContabilDetalhe(ds1.GetInt32(ds1.GetOrdinal("id_clifor")), ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                                ds1.GetDecimal(ds1.GetOrdinal("vdup")), ds1.GetString(ds1.GetOrdinal("conta_contabil")), obs,
                                                ds1.GetInt16(ds1.GetOrdinal("mes")), ds1.GetInt16(ds1.GetOrdinal("ano"))));
                                        }
                                    }
                                }
                            }

                    }
                    catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {

                        email.EnviaErro("SelectContasContabilDetalhe BuscaContasContabilDetalhe()", ex.ToString());
                        MessageBox.Show("SelectContasContabilDetalhe()\r\n\r\n" + ex.ToString(), "Sistema - Erro", MessageBoxButton.OK, MessageBoxImage.Error);

                    }
                }
            }

            return ListContaContabilDetalhe;
        }





    }

}
