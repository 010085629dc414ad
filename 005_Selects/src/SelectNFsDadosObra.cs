/*
 * Loads the work-site address rows stored for one service invoice (table nfs_dados_obra, matched
 * on id_nfs) into an observable collection of ClassNFsDadosObra, keeps that collection in
 * ListDadosObra and returns it. Nullable text and city-code columns fall back to empty strings or
 * zero. Any exception is handed to a helper that checks the text for known PostgreSQL messages,
 * and unrecognised errors are emailed and shown in a message box.
 */
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using ViewModel;
using System.Windows;
using System.Data;
using ViewModel.Email;
using ViewModel.ClassWebServiceRestFull;

namespace Selects
{
    public class SelectNFsDadosObra
    {
        /// <summary>
        /// Replaced with a new collection on each call once the connection opens, so callers can
        /// read it after the call as well as from the return value.
        /// </summary>
        public ObservableCollection<ClassNFsDadosObra> ListDadosObra { get; set; }
        public async Task<ObservableCollection<ClassNFsDadosObra>> BuscaDadosObra(string StrCnn, int id_nfs)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // Created only after Open succeeds; if Open throws, the method returns
                    // whatever the property already held, which is null on a fresh instance.
                    ListDadosObra = new ObservableCollection<ClassNFsDadosObra>();

                    // Selects every column, and the reader below finds each one by name, so column
                    // order in the table does not matter.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT * from nfs_dados_obra where id_nfs ='" + id_nfs + "'", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Defaults for a NULL column: an empty string for text and
                                    // zero for the city code.
                                    int ccidade_obra = 0;
                                    string xlog_obra = "";
                                    string xbairro_obra = "";
                                    string xcep_obra = "";
                                    string xcidade_obra = "";
                                    string xuf_obra = "";
                                    string xpais_obra = "";
                                    string xcompl_obra = "";
                                    string vnumero_obra = "";
                                    #region TRATAMENTO DE CAMPOS NULL
                                    // Each nullable column is checked with IsDBNull before it is
                                    // read, because GetString or GetInt32 on a NULL value throws.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xlog_obra"))) xlog_obra = ds1.GetString(ds1.GetOrdinal("xlog_obra"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xcompl_obra"))) xcompl_obra = ds1.GetString(ds1.GetOrdinal("xcompl_obra"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vnumero_obra"))) vnumero_obra = ds1.GetString(ds1.GetOrdinal("vnumero_obra"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xbairro_obra"))) xbairro_obra = ds1.GetString(ds1.GetOrdinal("xbairro_obra"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xcep_obra"))) xcep_obra = ds1.GetString(ds1.GetOrdinal("xcep_obra"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ccidade_obra"))) ccidade_obra = ds1.GetInt32(ds1.GetOrdinal("ccidade_obra"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xcidade_obra"))) xcidade_obra = ds1.GetString(ds1.GetOrdinal("xcidade_obra"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xuf_obra"))) xuf_obra = ds1.GetString(ds1.GetOrdinal("xuf_obra"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xpais_obra"))) xpais_obra = ds1.GetString(ds1.GetOrdinal("xpais_obra"));
                                    #endregion
                                    // id, id_nfs and cpais_obra are read without a NULL check, so
                                    // a NULL in any of them throws, the catch below runs and the
                                    // rows added so far are still returned.
                                    ListDadosObra.Add(new ClassNFsDadosObra(ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_nfs")), xlog_obra, xcompl_obra,
                                        vnumero_obra, xbairro_obra, xcep_obra, ccidade_obra, xcidade_obra, xuf_obra,
                                        ds1.GetInt32(ds1.GetOrdinal("cpais_obra")), xpais_obra));
                                }
                            }
                        }
                    }
                }//FIM TRY
                catch (Exception ex)
                {
                    // When the helper returns false for the full exception text, the error is
                    // emailed with the method name and shown to the user.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("SelectNFsDadosObra - BuscaDadosObra()", ex.ToString());
                            MessageBox.Show("SelectNFsDadosObra - BuscaDadosObra()\r\n\r\n" + ex.ToString());
                        }
                    }
                }
            }
            return ListDadosObra;
        }

        /// <summary>
        /// Both helpers are created per instance and are used only by the catch block.
        /// </summary>
        EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
    }
}
