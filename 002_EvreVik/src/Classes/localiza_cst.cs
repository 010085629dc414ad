using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Npgsql;
using ViewModel;

namespace EvreVik.Classes
{
    /// <summary>
    /// Looks up the ICMS tax situation codes (table cst_icms) so a product line can show the
    /// description of its code.
    /// </summary>
    public class localiza_cst
    {
        public class itemCST
        {
            public string cst { get; set; }
            public string id_codigo { get; set; }
            public string descricao { get; set; }

            public itemCST(string cst, string id_codigo, string descricao)
            {
                this.cst = cst;
                this.id_codigo = id_codigo;
                this.descricao = descricao;
            }
        }

        public ObservableCollection<itemCST> ListCST_ICMS { get; set; } = new ObservableCollection<itemCST>();

        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Fills ListCST_ICMS with every code, ordered by code. Rows read before a failure stay.
        /// </summary>
        public async Task<ObservableCollection<itemCST>> ListaCST_ICMS(string StrConn)
        {
            ListCST_ICMS = new ObservableCollection<itemCST>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT cst, descricao from cst_icms order by cst", Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                    {
                        while (ds1.Read())
                        {
                            string cst = ds1.IsDBNull(0) ? "" : ds1.GetString(0);
                            string descricao = ds1.IsDBNull(1) ? "" : ds1.GetString(1);
                            ListCST_ICMS.Add(new itemCST(cst, cst, descricao));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        MessageBox.Show(ex.ToString());
                }
            }
            return ListCST_ICMS;
        }
    }
}
