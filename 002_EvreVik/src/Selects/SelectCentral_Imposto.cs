/*
 * Supplies tax settings in two forms: the rows of central_impostos as classCentralImposto objects,
 * and the credit flags of aux_credito_imposto as name/status pairs. Both methods follow the same
 * order. They reset their list property, return the web service result when
 * SharedVariables.apps.VersaoWeb is set, and otherwise query PostgreSQL. A database exception is
 * caught and reported by e-mail and message box unless Aux.MessagemErrosPostgres returns true, and
 * the list is returned either way.
 */
using EvreVik.Enumeradores;
using EvreVik.classWebServiceRestFull;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ViewModel;
using ViewModel.Email;

namespace EvreVik.Selects
{
    public class SelectCentral_Imposto
    {
        #region PROPRIEADES
        public ObservableCollection<classCentralImposto> ListCentralImposto { get; set; }
        public ObservableCollection<confgImposto> ListConfigCreditoImposto { get; set; }
        EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Shared web client used by both methods in web mode.
        /// </summary>
        classWebCentralImposto wImposto = new classWebCentralImposto();
        #endregion
        /// <summary>
        /// CRT only decides whether the row with id 3 is included.
        /// </summary>
        public async Task<ObservableCollection<classCentralImposto>> ListaCentralImposto(string StrConn, int CRT)
        {
            ListCentralImposto = new ObservableCollection<classCentralImposto>();
            if (SharedVariables.apps.VersaoWeb)
            {
                ListCentralImposto = await wImposto.ListaCentralImposto(CRT);
                return ListCentralImposto;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Any CRT other than Regime_Normal returns every row. Regime_Normal returns
                    // all rows except id 3.
                    if (CRT != (int)ClassEnum.CRT.Regime_Normal)
                        SQL = "select * from central_impostos";
                    else SQL = "select * from central_impostos where id <> 3";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    String onde = "";
                                    // onde is the only nullable column handled here; a NULL
                                    // becomes an empty string, while NULLs in the other columns
                                    // throw and end up in the catch.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("onde"))) onde = ds1.GetString(ds1.GetOrdinal("onde"));
                                    ListCentralImposto.Add(new classCentralImposto(
                                        ds1.GetInt16(ds1.GetOrdinal("id")),
                                        ds1.GetString(ds1.GetOrdinal("tipo")),
                                        ds1.GetDecimal(ds1.GetOrdinal("pecentual")), onde));

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After an error the list holds the rows read before the failure.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectCentral_Imposto ListaCentralImposto()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
                return ListCentralImposto;
            }
        }
        /// <summary>
        /// Returns five entries in a fixed order (ICMS, ICMS_ST, IPI, PIS, COFINS) when the
        /// configuration row exists, and an empty collection otherwise.
        /// </summary>
        public async Task<ObservableCollection<confgImposto>> ListaConfigCreditoImposto(string StrConn)
        {
            ListConfigCreditoImposto = new ObservableCollection<confgImposto>();
            if (SharedVariables.apps.VersaoWeb)
            {
                ListConfigCreditoImposto = await wImposto.ListaConfigCreditoImposto();
                return ListConfigCreditoImposto;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Only the row with id 1 is read, and limit 1 guarantees at most one set of
                    // five entries.
                    SQL = "select * from aux_credito_imposto where id ='1' limit 1";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {

                            // The list is recreated here so that the collection returned is always
                            // the one filled by this read.
                            ListConfigCreditoImposto = new ObservableCollection<confgImposto>();
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    // Each boolean column becomes an upper-cased name with "A" for
                                    // true and "I" for false. For example, icms true and ipi false
                                    // give ("ICMS","A") and ("IPI","I"). A NULL flag throws,
                                    // leaving only the entries added before it.
                                    ListConfigCreditoImposto.Add(new confgImposto("icms".ToUpper(), ds1.GetBoolean(ds1.GetOrdinal("icms")) ? "A" : "I"));
                                    ListConfigCreditoImposto.Add(new confgImposto("icms_st".ToUpper(), ds1.GetBoolean(ds1.GetOrdinal("icms_st")) ? "A" : "I"));
                                    ListConfigCreditoImposto.Add(new confgImposto("ipi".ToUpper(), ds1.GetBoolean(ds1.GetOrdinal("ipi")) ? "A" : "I"));
                                    ListConfigCreditoImposto.Add(new confgImposto("pis".ToUpper(), ds1.GetBoolean(ds1.GetOrdinal("pis")) ? "A" : "I"));
                                    ListConfigCreditoImposto.Add(new confgImposto("cofins".ToUpper(), ds1.GetBoolean(ds1.GetOrdinal("cofins")) ? "A" : "I"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectCentral_Imposto ListaConfigCreditoImposto()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
                return ListConfigCreditoImposto;
            }
        }
    }
}
