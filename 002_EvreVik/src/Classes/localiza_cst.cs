using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace EvreVik.Classes
{
    /// <summary>
    /// One ICMS tax situation (CST/CSOSN) as the item detail window looks it up: the code it
    /// matches on (cst), the code it shows (id_codigo, the same code) and the description.
    /// </summary>
    public class classLocalizaCST
    {
        public string cst { get; set; }
        public string id_codigo { get; set; }
        public string descricao { get; set; }

        public classLocalizaCST(string cst, string descricao)
        {
            this.cst = cst;
            this.id_codigo = cst;
            this.descricao = descricao;
        }
    }

    /// <summary>
    /// Loads every ICMS tax situation of the cst_icms table, whatever its use or state, so that
    /// the code already stored on an invoice item is always found.
    /// </summary>
    public class localiza_cst
    {
        public ObservableCollection<classLocalizaCST> ListCST_ICMS { get; set; }

        public async Task<ObservableCollection<classLocalizaCST>> ListaCST_ICMS(string StrConn)
        {
            ListCST_ICMS = new ObservableCollection<classLocalizaCST>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT cst, descricao from cst_icms order by cst", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                                ListCST_ICMS.Add(new classLocalizaCST(ds1["cst"].ToString(), ds1["descricao"].ToString()));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("localiza_cst ListaCST_ICMS()\r\n\r\n" + ex.ToString(), ex.ToString());
                }
            }
            return ListCST_ICMS;
        }

        EvreVik.Email.EnviaEmailSSL e_email = new EvreVik.Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
    }
}
