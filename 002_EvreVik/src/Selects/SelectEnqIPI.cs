/*
 * Looks up IPI enquadramento codes from tab_enq_ipi for a search text, limited to the code range
 * that fits the given CST, or gets them from classWebEnqIPI when SharedVariables.apps.VersaoWeb is
 * set. The search text picks the column (code or description), and the CST picks the range. Each
 * row also carries a shortened, upper-cased description for display. Errors that
 * Aux.MessagemErrosPostgres does not handle are e-mailed and shown in a MessageBox.
 */
using EvreVik.Email;
using EvreVik.classWebServiceRestFull;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectEnqIPI
    {
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        EnviaEmailSSL email = new EnviaEmailSSL();

        #region Propriedades e Métodos

        public ObservableCollection<ViewModel.classEnqIPI> ListEnqIPI { get; set; }

        /// <summary>
        /// Replaces ListEnqIPI with a new collection, fills it, and returns it.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.classEnqIPI>> ListaEnqIPI(string StrConn, string Pesquisa, string CST)
        {
            string SQL = "";
            string Campo = "";

            ListEnqIPI = new ObservableCollection<ViewModel.classEnqIPI>();

            if (SharedVariables.apps.VersaoWeb)
            {
                // The web client is created per call, unlike the shared fields used by the
                // database path.
                classWebEnqIPI w_web = new classWebEnqIPI();
                ListEnqIPI = await w_web.ListaEnqIPI(Pesquisa, CST);

                return ListEnqIPI;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();

                    // When Aux.IsInteiro accepts Pesquisa, the search runs against codigo;
                    // otherwise it runs against descricao. Campo only ever holds one of these two
                    // literals before it is joined into the SQL.
                    if (Aux.IsInteiro(Pesquisa)) Campo = "codigo"; else Campo = "descricao";

                    // A null CST throws here inside the try, and the catch handles it. An empty
                    // CST applies no code range.
                    if (CST.Equals(""))
                    {
                        // Code 999 is always included, whatever the search text, because of the
                        // "or codigo='999'" clause.
                        SQL = "SELECT * from tab_enq_ipi where " + Campo + " like @pesquisa or codigo='999' order by codigo, descricao";
                    }
                    else if (CST.Equals("02") || CST.Equals("52"))
                    {
                        // Example: CST "52" with Pesquisa "3" gives codes containing 3 between 201
                        // and 299, plus 999.
                        SQL = "SELECT * from tab_enq_ipi where " + Campo + " like @pesquisa and CAST(codigo as INTEGER) BETWEEN 201 and 299 or codigo='999' order by codigo, descricao";
                    }
                    else if (CST.Equals("04") || CST.Equals("54"))
                    {
                        // AND binds tighter than OR, so for CST "04" the result is (match and code
                        // 1–99) or code 999.
                        SQL = "SELECT * from tab_enq_ipi where " + Campo + " like @pesquisa and CAST(codigo as INTEGER) BETWEEN 1 and 99 or codigo='999' order by codigo, descricao";
                    }
                    else if (CST.Equals("05") || CST.Equals("55"))
                    {
                        // CST "05" or "55" keeps codes 101 to 199, plus 999.
                        SQL = "SELECT * from tab_enq_ipi where " + Campo + " like @pesquisa and CAST(codigo as INTEGER) BETWEEN 101 and 199 or codigo='999' order by codigo, descricao";
                    }
                    else
                    {
                        // Any other CST keeps codes above 399, plus 999.
                        SQL = "SELECT * from tab_enq_ipi where " + Campo + " like @pesquisa and CAST(codigo as INTEGER) > 399 or codigo='999' order by codigo, descricao";
                    }

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The search text is wrapped in % on both sides, so it matches anywhere in
                        // the column. Pesquisa "12" matches codes such as 112 or 125.
                        Cmd1.Parameters.AddWithValue("pesquisa", "%" + Pesquisa + "%");

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string desc_reduziada = "";

                                    // A description longer than 100 characters is cut to its first
                                    // 100 and given "...". A 130-character text becomes 103
                                    // characters and is then upper-cased, while the full
                                    // description is passed unchanged.
                                    if (ds1.GetString(ds1.GetOrdinal("descricao")).Length > 100)
                                        desc_reduziada = ds1.GetString(ds1.GetOrdinal("descricao")).Substring(0, 100) + "...";
                                    else
                                        desc_reduziada = ds1.GetString(ds1.GetOrdinal("descricao"));

                                    ListEnqIPI.Add(new ViewModel.classEnqIPI(ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("grupo_cst")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")), desc_reduziada.ToUpper()));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectEnqIPI - ListaEnqIPI()", ex.ToString());
                        // This is the only select here that gives its error box a caption and an
                        // error icon.
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return ListEnqIPI;
        }
        #endregion
    }
}
