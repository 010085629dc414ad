/*
 * Loads state records from aux_estados as classAuxEstado objects, either from classWebAuxEstados
 * when SharedVariables.apps.VersaoWeb is set or from PostgreSQL. On the database path an optional
 * sigla filter can be given. The result is stored in ListAuxEstado and also returned. AuxEstado is
 * a separate bindable property that raises ChangedAuxEstado whenever it is assigned a different
 * collection. Each record also gets an image resource path under /Icons;component/Bandeiras/ named
 * after its sigla.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectAuxEstado
    {
        private EnviaEmailSSL e_email = new EnviaEmailSSL();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private App app = Application.Current as App;


        public ObservableCollection<classAuxEstado> ListAuxEstado { get; set; }
        /// <summary>
        /// Backing field for AuxEstado.
        /// </summary>
        private ObservableCollection<classAuxEstado> myAuxEstado;

        public event PropertyChangedEventHandler ChangedAuxEstado;
        public ObservableCollection<classAuxEstado> AuxEstado
        {
            get { return this.myAuxEstado; }
            set
            {
                // This is a reference comparison: reassigning the same collection raises nothing,
                // and adding to or removing from it does not go through this setter.
                if (value != this.myAuxEstado)
                {
                   
                    this.myAuxEstado = value;
                    // Listeners receive the property name "AuxEstado" in the event arguments.
                    if (ChangedAuxEstado != null) this.ChangedAuxEstado(this, new PropertyChangedEventArgs("AuxEstado")); 
                }
            }
        }

        /// <summary>
        /// UF only affects the database path; in web mode the service is called without any filter.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<classAuxEstado>> ListaAuxEstado(string StrCnn, string UF = "")
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebAuxEstados w_web = new classWebAuxEstados();

                // The empty collection is immediately replaced by the service result.
                ListAuxEstado = new ObservableCollection<classAuxEstado>();

                ListAuxEstado = await w_web.ListaAuxEstado();

                return ListAuxEstado;
            }
            else
            {
                string SQL = "";
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();
                        // An empty or null UF lists every state ordered by name. Otherwise only
                        // rows whose sigla equals UF are read, with UF passed as a parameter.
                        if (String.IsNullOrEmpty(UF))
                            SQL = "SELECT * from aux_estados order by nome";
                        else
                            SQL = "SELECT * from aux_estados where sigla = @sigla";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            if (!String.IsNullOrEmpty(UF))
                                Cmd1.Parameters.AddWithValue("sigla", UF);

                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                            {
                                // Replaced on every read, so a code that matches nothing gives an
                                // empty list.
                                ListAuxEstado = new ObservableCollection<classAuxEstado>();
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // Defaults kept when an optional column is NULL.
                                        decimal icms_uf = 0;
                                        string iest = "";
                                        string consulta_nfc = "";
                                        string consulta_nfce_homo = "";
                                        

                                        // Any exception while reading these four columns stops the
                                        // rest of them silently. For example, if reading iest
                                        // throws, icms_uf keeps its value while iest and both
                                        // consulta fields stay empty.
                                        try
                                        {
                                            if (!ds1.IsDBNull(ds1.GetOrdinal("icms_uf"))) icms_uf = ds1.GetDecimal(ds1.GetOrdinal("icms_uf"));
                                             if (!ds1.IsDBNull(ds1.GetOrdinal("iest"))) iest = ds1.GetString(ds1.GetOrdinal("iest"));
                                            if (!ds1.IsDBNull(ds1.GetOrdinal("consulta_nfc"))) consulta_nfc = ds1.GetString(ds1.GetOrdinal("consulta_nfc"));
                                            if (!ds1.IsDBNull(ds1.GetOrdinal("consulta_nfce_homo"))) consulta_nfce_homo = ds1.GetString(ds1.GetOrdinal("consulta_nfce_homo"));

                                        }
                                        catch (Exception)
                                        {
                                            
                                        }
                                       

                                        // The remaining columns are read with no null check. The
                                        // image path appends .png to the sigla, so sigla SP gives
                                        // /Icons;component/Bandeiras/SP.png.
                                        this.ListAuxEstado.Add(new classAuxEstado(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                                                                              ds1.GetString(ds1.GetOrdinal("sigla")),
                                                                                                                              ds1.GetString(ds1.GetOrdinal("nome")),
                                                                                                                              ds1.GetInt32(ds1.GetOrdinal("cod_ibge")),
                                                                                                                              ds1.GetString(ds1.GetOrdinal("site_sintegra")),
                                                                                                                              icms_uf,
                                                                                                                              "/Icons;component/Bandeiras/" + ds1.GetString(ds1.GetOrdinal("sigla")) + ".png",
                                                                                                                              iest,
                                                                                                                              consulta_nfc,
                                                                                                                              consulta_nfce_homo));                                            
                                    }
                                }
                            }
                        }
                    }
                    catch (NpgsqlException ex)
                    {
                        // Only NpgsqlException is caught here; exceptions of other types propagate
                        // to the caller.
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            // The SQL text is sent with the error, so the filtered and unfiltered
                            // queries can be told apart.
                            e_email.EnviaErro("SelectAuxEstado - ListaAuxEstado", SQL + "\r\n" + "\r\n" + ex.ToString());
                            MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error); 
                        }                        
                    }
                }
                // If Open failed, this is still the list from the previous call, or null on the
                // first call.
                return ListAuxEstado;
            }
        }

    }
}
