/*
 * Loads the TelaContasReceber and TelaContasPagar tables from the SQLite database named by
 * app.SqliteConx and turns each row into a classCustomContasPagarReceber of eight booleans. Both
 * list methods follow the same steps. Each builds a fresh collection, stores it in its own
 * property, reads every row with select *, converts each of the eight named columns from its text
 * form through Aux.ConvertToBoolean, and returns the collection. A row that throws while it is
 * being read or converted is left out without notice, so callers get only the rows that converted.
 */
using EvreVik;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectSQLiteTelaContasReceber
    {
        /// <summary>
        /// Each call replaces its property with a new collection, so a collection returned by an
        /// earlier call is not refilled by a later one.
        /// </summary>
        public ObservableCollection<classCustomContasPagarReceber> ListCustomContasPagar { get; set; }
        public ObservableCollection<classCustomContasPagarReceber> ListCustomContasReceber { get; set; }
        /// <summary>
        /// Shared by both methods for the text-to-boolean conversion of every column.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// The App object is fixed when this object is created, but SqliteConx is read again on
        /// every call, so a change to it takes effect on the next call.
        /// </summary>
        App app = Application.Current as App;

        public ObservableCollection<classCustomContasPagarReceber> ListaTelaContasReceber()
        {
            ListCustomContasReceber = new ObservableCollection<classCustomContasPagarReceber>();
            // The connection string is Data Source= followed by app.SqliteConx. The using block
            // closes the connection when reading ends or an exception escapes.
            using (SqliteConnection Conexao = new SqliteConnection("Data Source=" + app.SqliteConx))
            {
                Conexao.Open();

                // Only the eight columns named below are used. If the table lacks any of them, the
                // column lookup throws on every row inside the try, so the list comes back empty.
                string Select = "select * from TelaContasReceber";

                using (SqliteCommand Cmd = new SqliteCommand(Select, Conexao))
                {
                    using (SqliteDataReader dataRead = Cmd.ExecuteReader())
                    {
                        while (dataRead.Read())
                        {
                            // The try covers one row at a time, so a failure skips only that row
                            // and the loop goes on to the next.
                            try
                            {
                                // All eight arguments are bool, so swapping two of them would
                                // still compile. The order must match the constructor's parameter
                                // order exactly.
                                ListCustomContasReceber.Add(new classCustomContasPagarReceber(Aux.ConvertToBoolean(dataRead["col_num_nfe"].ToString()),
                                                                                              Aux.ConvertToBoolean(dataRead["col_data_emissao"].ToString()),
                                                                                              Aux.ConvertToBoolean(dataRead["col_vJuros"].ToString()),
                                                                                              Aux.ConvertToBoolean(dataRead["col_vDesconto"].ToString()),
                                                                                              Aux.ConvertToBoolean(dataRead["col_vpago"].ToString()),
                                                                                              Aux.ConvertToBoolean(dataRead["col_data_baixa"].ToString()),
                                                                                              Aux.ConvertToBoolean(dataRead["col_obs"].ToString()),
                                                                                              Aux.ConvertToBoolean(dataRead["col_dias_atrazo"].ToString())));
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }
            // This is the same object now held in ListCustomContasReceber. When the method returns
            // normally it is empty for a table with no rows, not null.
            return ListCustomContasReceber;
        }

        /// <summary>
        /// Same steps as ListaTelaContasReceber, but it reads TelaContasPagar and fills
        /// ListCustomContasPagar, so both tables must have the same eight column names.
        /// </summary>
        public ObservableCollection<classCustomContasPagarReceber> ListaTelaContasPagar()
        {
            ListCustomContasPagar = new ObservableCollection<classCustomContasPagarReceber>();
            using (SqliteConnection Conexao = new SqliteConnection("Data Source=" + app.SqliteConx))
            {
                Conexao.Open();

                string Select = "select * from TelaContasPagar";

                using (SqliteCommand Cmd = new SqliteCommand(Select, Conexao))
                {
                    using (SqliteDataReader dataRead = Cmd.ExecuteReader())
                    {
                        while (dataRead.Read())
                        {
                            try
                            {
                                ListCustomContasPagar.Add(new classCustomContasPagarReceber(Aux.ConvertToBoolean(dataRead["col_num_nfe"].ToString()),
                                                                                            Aux.ConvertToBoolean(dataRead["col_data_emissao"].ToString()),
                                                                                            Aux.ConvertToBoolean(dataRead["col_vJuros"].ToString()),
                                                                                            Aux.ConvertToBoolean(dataRead["col_vDesconto"].ToString()),
                                                                                            Aux.ConvertToBoolean(dataRead["col_vpago"].ToString()),
                                                                                            Aux.ConvertToBoolean(dataRead["col_data_baixa"].ToString()),
                                                                                            Aux.ConvertToBoolean(dataRead["col_obs"].ToString()),
                                                                                            Aux.ConvertToBoolean(dataRead["col_dias_atrazo"].ToString())));
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }
            return ListCustomContasPagar;
        }
    }

    /// <summary>
    /// Holds one row of either table as one boolean per column of the same name. It has no row
    /// identifier, so two rows with equal values cannot be told apart.
    /// </summary>
    public class classCustomContasPagarReceber
    {
        public bool col_num_nfe { get; set; }
        public bool col_data_emissao { get; set; }
        public bool col_vJuros { get; set; }
        public bool col_vDesconto { get; set; }
        public bool col_vpago { get; set; }
        public bool col_data_baixa { get; set; }
        public bool col_obs { get; set; }
        public bool col_dias_atrazo { get; set; }

        /// <summary>
        /// Each parameter shares its property's name, so this. is needed to assign the property
        /// rather than the parameter itself.
        /// </summary>
        public classCustomContasPagarReceber(bool col_num_nfe,
                                           bool col_data_emissao,
                                           bool col_vJuros,
                                           bool col_vDesconto,
                                           bool col_vpago,
                                           bool col_data_baixa,
                                           bool col_obs,
                                           bool col_dias_atrazo)
        {
            this.col_num_nfe = col_num_nfe;
            this.col_data_emissao = col_data_emissao;
            this.col_vJuros = col_vJuros;
            this.col_vDesconto = col_vDesconto;
            this.col_vpago = col_vpago;
            this.col_data_baixa = col_data_baixa;
            this.col_obs = col_obs;
            this.col_dias_atrazo = col_dias_atrazo;
        }
    }
}
