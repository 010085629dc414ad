/*
 * Edits one service line of an NFS-e in a dialog: the nfs_servicos row whose id is
 * SharedVariables.apps.id_nfServico. The constructor starts CarregaListasInicial, which awaits the
 * state and unit lists and only then runs CarregaDados to fill the fields from that row and select
 * the matching state, city and unit. Quantity, unit price and discount feed CalcTotalItem, which
 * sets the tax bases through SetaValoresBC and the tax amounts through CalculaImpostos, each
 * amount being base times rate over 100. The per-tax LostFocus handlers redo a single base and
 * rate pair. When emi_crt is below 3 the ordinary rates and bases are held at zero and disabled.
 * btnOK_Click recomputes, writes every field back with one parameterized update, and closes with a
 * true result only when that update succeeds.
 */
using EvreVik.Enumeradores;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

using ViewModel;
using Selects;
using Xceed.Wpf.Toolkit;
using System.Linq;
using Npgsql;
using NpgsqlTypes;
using System.Data;
using System.Windows.Media;
using EvreVik.Email;
using EvreVik.ViewModel;
using EvreVik.Classes;
using System.Runtime.Remoting.Contexts;
using EvreVik.Selects;
using System.Net.NetworkInformation;
using Brush = System.Windows.Media.Brush;
using MessageBox = System.Windows.MessageBox;

namespace EvreVik.NFSe
{
    public partial class ProdServicos : Window
    {
        /// <summary>
        /// Helper whose ExcSql runs the update built in btnServico_Click.
        /// </summary>
        private ClassUpdate sql = new ClassUpdate();
        /// <summary>
        /// Used by btnOK_Click to send the failing update text and the exception when the save
        /// fails.
        /// </summary>
        private EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Holds the city list of the selected state; both CarregaDados and
        /// cbxEstado_SelectionChanged read its ListCidades.
        /// </summary>
        private SelectCidades cidades = new SelectCidades();
        /// <summary>
        /// CarregaDados searches the lists held by this object and s_Estados, so both loads are
        /// awaited in CarregaListasInicial before it runs.
        /// </summary>
        private selectUnidades s_unidU = new selectUnidades();
        private SelectAuxEstado s_Estados = new SelectAuxEstado();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Reads the service line being edited.
        /// </summary>
        private SelectNFS_Servicos s_NFSeServico = new SelectNFS_Servicos();
        /// <summary>
        /// Supplies the ISS rate proposed when cbxRespIssqn moves to index 1.
        /// </summary>
        private SelectCentral_Imposto sImpostos = new SelectCentral_Imposto();
        /// <summary>
        /// Set in CarregaDados from emi_crt. While true, CarregaDados keeps the six ordinary rates
        /// and bases at zero, and SetaValoresBC keeps the six bases at zero.
        /// </summary>
        bool SimplesNacional = false;
        /// <summary>
        /// Default value only; the constructor replaces it with its argument.
        /// </summary>
        int emi_crt = (int)ClassEnum.CRT.Simples_Nacional;
        // Taxation city of the loaded line, selected once the city list of its state is loaded.
        string cidadeTributacao = "";

        public ProdServicos(int emi_crt)
        {
            InitializeComponent();
            // The ISS ST tab stays hidden until cbxRespIssqn selects index 1.
            this.TabISSST.Visibility = Visibility.Collapsed;

            this.emi_crt = emi_crt;
            // This call is async void, so the constructor returns before the lists and the row
            // have been loaded.
            CarregaListasInicial();
        }

        /// <summary>
        /// CarregaDados reads the lists that s_Estados and s_unidU hold, so it runs only after both
        /// loads have been awaited.
        /// </summary>
        private async void CarregaListasInicial()
        {
            cbxEstado.ItemsSource = await s_Estados.ListaAuxEstado(SharedVariables.apps.StrConn, "");
            cbxUniUso.ItemsSource = await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
            // Clears any default selection so that nothing is chosen until CarregaDados matches
            // the stored values.
            cbxUniUso.SelectedIndex = -1;
            cbxEstado.SelectedIndex = -1;

            CarregaDados();
        }

        private void CarregaDados()
        {
            // For example, emi_crt 1 or 2 gives Simples Nacional treatment and 3 does not. The
            // flag is only ever set here and never cleared.
            if (Convert.ToInt16(emi_crt) < 3)
                SimplesNacional = true;


            // Each returned row overwrites the same fields, so if several rows come back, the last
            // one wins.
            foreach (classListServicos List in s_NFSeServico.ListaNFSeServ(SharedVariables.apps.StrConn, 0, SharedVariables.apps.id_nfServico))
            {
                edtCodigo.Text = List.cserv.ToString();
                edtDesc.Text = List.xserv;
                edtLeiComp.Text = List.clcserv.ToString();
                // Stored before the state is selected, because cbxEstado_SelectionChanged reads it
                // to pick the city once that state's cities are loaded.
                cidadeTributacao = List.localtributacao.ToString();

                // The state is matched on the first two digits of the taxation city code; for
                // example, 1234567 gives "12". Only the first match is used.
                foreach (classAuxEstado a in s_Estados.ListAuxEstado.Where(x => x.cod_ibge.ToString().Equals(List.localtributacao.ToString().Substring(0, 2))))
                {
                    if (a == null)
                        break;
                    else
                        cbxEstado.SelectedItem = a;

                    break;
                }

                // Selects the city from whatever list cidades already holds. If that list is empty
                // or belongs to another state, cbxEstado_SelectionChanged makes the selection
                // after loading the cities.
                foreach (classCidades c in cidades.ListCidades.Where(x => x.cod_ibge == List.localtributacao))
                {
                    if (List.localtributacao == Convert.ToInt32(c.cod_ibge))
                        cbxCidades.SelectedItem = c;
                }

                // Units are matched by sigla against the stored utrib. With no match the unit box
                // stays empty, and btnOK_Click then saves an empty unit.
                foreach (classUnidade u in s_unidU.ListUnidades)
                {
                    if (u.sigla.Equals(List.utrib))
                    {
                        cbxUniUso.SelectedItem = u;
                        break;
                    }
                }

                // Monetary editors receive their values through ToString and
                // Aux.ConverterParaDecimal, while bases and rates go into plain text boxes as raw
                // text.
                edtQtd.Value = Aux.ConverterParaDecimal(List.qtrib.ToString());
                edtValorUnit.Value = Aux.ConverterParaDecimal(List.vunit.ToString());
                edtDesconto.Value = Aux.ConverterParaDecimal(List.vdesc.ToString());
                edtTotal.Value = Aux.ConverterParaDecimal(List.vserv.ToString());
                edtAliqISS.Text = List.piss.ToString();
                edtValBC_ISS.Text = List.vbciss.ToString();
                edtValReducao.Text = List.vred.ToString();
                edtValorISS.Value = Aux.ConverterParaDecimal(List.viss.ToString());
                edtAliqINSS.Text = List.pretinss.ToString();
                edtBC_INSS.Text = List.vbcinss.ToString();
                edtValorINSS.Value = Aux.ConverterParaDecimal(List.vretinss.ToString());
                edtAliqIR.Text = List.pret_ir.ToString();
                edtValBC_IR.Text = List.vbcret_ir.ToString();
                edtValorIR.Value = Aux.ConverterParaDecimal(List.vret_ir.ToString());
                edtAliqCofins.Text = List.pretcofins.ToString();
                edtValorBCCofins.Text = List.vbccofins.ToString();
                edtValCofins.Value = Aux.ConverterParaDecimal(List.vretcofins.ToString());
                edtAliqCSLL.Text = List.pretcsll.ToString();
                edtValorBC_CSLL.Text = List.vbccsll.ToString();
                edtValCSLL.Value = Aux.ConverterParaDecimal(List.vretcsll.ToString());
                edtAliqPISPASEP.Text = List.pretpispasep.ToString();
                edtValorBC_PISPASEP.Text = List.vbcpispasep.ToString();
                edtValPISPASEP.Value = Aux.ConverterParaDecimal(List.vretpispasep.ToString());
                edtValBC_ISSST.Text = List.vbcst.ToString();
                edtAliqISSST.Text = List.pissst.ToString();
                edtValorIRISSST.Value = Aux.ConverterParaDecimal(List.vissst.ToString());
                // The stored responsibility value is used directly as the combo index, so it must
                // lie within the combo's item range.
                cbxRespIssqn.SelectedIndex = List.presp_issqn;

                // Simples Nacional replaces any stored rates and bases with zero and locks them.
                // The amounts loaded above stay until the next CalculaImpostos run, which
                // btnOK_Click performs first, turns them to zero.
                if (SimplesNacional)
                {
                    edtAliqISS.Text = "0";
                    edtAliqINSS.Text = "0";
                    edtAliqIR.Text = "0";
                    edtAliqCofins.Text = "0";
                    edtAliqCSLL.Text = "0";
                    edtAliqPISPASEP.Text = "0";
                    edtValBC_ISS.Text = "0";
                    edtBC_INSS.Text = "0";
                    edtValBC_IR.Text = "0";
                    edtValorBCCofins.Text = "0";
                    edtValorBC_CSLL.Text = "0";
                    edtValorBC_PISPASEP.Text = "0";

                    edtAliqISS.IsEnabled = false;
                    edtAliqINSS.IsEnabled = false;
                    edtAliqIR.IsEnabled = false;
                    edtAliqCofins.IsEnabled = false;
                    edtAliqCSLL.IsEnabled = false;
                    edtAliqPISPASEP.IsEnabled = false;
                    edtValBC_ISS.IsEnabled = false;
                    edtBC_INSS.IsEnabled = false;
                    edtValBC_IR.IsEnabled = false;
                    edtValorBCCofins.IsEnabled = false;
                    edtValorBC_CSLL.IsEnabled = false;
                    edtValorBC_PISPASEP.IsEnabled = false;
                }
            }

        }

        private void btnNCM_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCFOP_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cbxCST_ICMS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns false for "N" and true for every other value, including null, which falls to the
        /// default branch.
        /// </summary>
        private bool Habilitado(string Tipo)
        {
            switch (Tipo)
            {
                case "N":
                    return false;

                case "S":
                    return true;

                default:
                    return true;
            }
        }

        private void btnEqIPI_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cbxCST_PIS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cbxCST_Cofins_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cbxCST_IPI_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        /// <summary>
        /// Each of these handlers only opens the drop-down of its numeric editor.
        /// </summary>
        private void btnCalcQtd_Click(object sender, RoutedEventArgs e)
        {
            this.edtQtd.IsOpen = true;
        }

        private void btnCalcValor_Click(object sender, RoutedEventArgs e)
        {
            this.edtValorUnit.IsOpen = true;
        }

        private void btnCalcDesconto_Click(object sender, RoutedEventArgs e)
        {
            this.edtDesconto.IsOpen = true;
        }

        private void btnCalcTotal_Click(object sender, RoutedEventArgs e)
        {
            this.edtTotal.IsOpen = true;
        }

        private void btnCalcValCofins_Click(object sender, RoutedEventArgs e)
        {
            this.edtValCofins.IsOpen = true;
        }

        private void btnCalcValCSLL_Click(object sender, RoutedEventArgs e)
        {
            this.edtValCSLL.IsOpen = true;
        }

        private void btnCalcValPISPASEP_Click(object sender, RoutedEventArgs e)
        {
            this.edtValPISPASEP.IsOpen = true;
        }

        private void btnCalcValCofinsST_Click(object sender, RoutedEventArgs e)
        {
            edtValCofins.IsOpen = true;
        }

        private void btnCalcSeguro_Click(object sender, RoutedEventArgs e)
        {
            edtSeguro.IsOpen = true;
        }

        private void btnCalcFrete_Click(object sender, RoutedEventArgs e)
        {
            edtFrete.IsOpen = true;
        }

        private void btnCalcOutrasDesp_Click(object sender, RoutedEventArgs e)
        {
            edtOutrasDesp.IsOpen = true;
        }

        private void btnValTotTrib_Click(object sender, RoutedEventArgs e)
        {
            edtValTotTribLT.IsOpen = true;
        }

        private void edtValorIR_Click(object sender, RoutedEventArgs e)
        {
            edtValorIR.IsOpen = true;
        }

        private void btnValCredICMS_Click(object sender, RoutedEventArgs e)
        {
            edtValCredICMS.IsOpen = true;
        }

        private void btnValorIR_Click(object sender, RoutedEventArgs e)
        {
            edtValorIR.IsOpen = true;
        }

        private void btnValorII_Click(object sender, RoutedEventArgs e)
        {
            edtValorII.IsOpen = true;
        }

        private void btnValorISS_Click(object sender, RoutedEventArgs e)
        {
            edtValorISS.IsOpen = true;
        }

        private void btnValorINSS_Click(object sender, RoutedEventArgs e)
        {
            edtValorINSS.IsOpen = true;
        }

        private void btnValorISSST_Click(object sender, RoutedEventArgs e)
        {
            edtValorIRISSST.IsOpen = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }


        /// <summary>
        /// Saves every field of the line in one update. It sets DialogResult only on success, so
        /// any failure leaves the dialog open for correction.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string up = "", cCidade="", cUnidade = "";
            // Recomputes the six tax amounts, plus the ISS ST amount when index 1 is chosen, so
            // the saved amounts match the current bases and rates even if no field has lost focus.
            CalculaImpostos();

            if (edtValBC_ISSST.Text == "0")
                edtValBC_ISSST.Text = "0";

            if (edtAliqISSST.Text == "0")
                edtAliqISSST.Text = "0";

            // A null withheld ISS ST value is stored as zero.
            if (edtValorIRISSST.Value == null || edtValorIRISSST.Value == 0)
                edtValorIRISSST.Value = 0;

            // A one-item list turns the selected object into its code. With nothing selected the
            // loop body never runs and the code stays empty.
            List<Object> L = new List<Object>();

            if (cbxCidades.SelectedItem != null)
                L.Add(cbxCidades.SelectedItem);
            foreach (classCidades C in L)
            {
                cCidade = C.cod_ibge.ToString();
            }

            
            L.Clear();
            if (cbxUniUso.SelectedItem != null)
                L.Add(cbxUniUso.SelectedItem);
            foreach(classUnidade U in L)
            {
                cUnidade = U.sigla;
            }

            try
            {
                // Every column is a named parameter filled by AddParam, so field text never
                // becomes part of the statement itself.
                up = "update nfs_servicos set xserv = @xserv" + 
                    ", localtributacao = @localtributacao" + 
                    ", utrib = @utrib" +
                    ", qtrib = @qtrib" +
                    ", vunit = @vunit" +
                    ", vserv = @vserv" +
                    ", vdesc = @vdesc" +
                    ", vbciss = @vbciss" +
                    ", piss = @piss" +
                    ", viss = @viss" +

                    ", vbcinss = @vbcinss" +
                    ", pretinss = @pretinss" +
                    ", vretinss = @vretinss" +
                    ", vred = @vred" +

                    ", vbcret_ir = @vbcret_ir" +
                    ", pret_ir = @pret_ir" +
                    ", vret_ir = @vret_ir" +

                    ", vbccofins = @vbccofins" +
                    ", pretcofins = @pretcofins" +
                    ", vretcofins = @vretcofins" +

                    ", vbccsll = @vbccsll" +
                    ", pretcsll = @pretcsll" +
                    ", vretcsll = @vretcsll" +

                    ", vbcpispasep = @vbcpispasep" +
                    ", pretpispasep = @pretpispasep" +
                    ", vretpispasep = @vretpispasep" +
                    ", totalaproxtribserv = @totalaproxtribserv" +

                    ", vredbcst = @vredbcst" +
                    ", vbcst = @vbcst" +
                    ", pissst = @pissst" +
                    ", vissst = @vissst" +
                    ", presp_issqn = @presp_issqn" +
                    " where id = @id";

                using (NpgsqlConnection cn = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    cn.Open();
                    using (NpgsqlCommand cmd = new NpgsqlCommand(up, cn))
                    {
                        // Only xserv uses AddWithValue, which lets Npgsql infer the type from the
                        // string.
                        cmd.Parameters.AddWithValue("xserv", edtDesc.Text.Trim());
                        AddParam(cmd, "localtributacao", cCidade);
                        AddParam(cmd, "utrib", cUnidade);
                        // Nullable editor values are converted to text and passed through
                        // Aux.ReplaceVirgula before being sent.
                        AddParam(cmd, "qtrib", Aux.ReplaceVirgula((edtQtd.Value.ToString())));
                        AddParam(cmd, "vunit", Aux.ReplaceVirgula((edtValorUnit.Value.ToString())));
                        AddParam(cmd, "vserv", Aux.ReplaceVirgula((edtTotal.Value.ToString())));
                        AddParam(cmd, "vdesc", Aux.ReplaceVirgula((edtDesconto.Value.ToString())));
                        AddParam(cmd, "vbciss", Aux.ReplaceVirgula((edtValBC_ISS.Text)));
                        AddParam(cmd, "piss", Aux.ReplaceVirgula((edtAliqISS.Text)));
                        AddParam(cmd, "viss", Aux.ReplaceVirgula((edtValorISS.Value.ToString())));

                        AddParam(cmd, "vbcinss", Aux.ReplaceVirgula((edtBC_INSS.Text)));
                        AddParam(cmd, "pretinss", Aux.ReplaceVirgula((edtAliqINSS.Text)));
                        AddParam(cmd, "vretinss", Aux.ReplaceVirgula((edtValorINSS.Value.ToString())));
                        AddParam(cmd, "vred", Aux.ReplaceVirgula((edtValReducao.Text)));

                        AddParam(cmd, "vbcret_ir", Aux.ReplaceVirgula((edtValBC_IR.Text)));
                        AddParam(cmd, "pret_ir", Aux.ReplaceVirgula((edtAliqIR.Text)));
                        AddParam(cmd, "vret_ir", Aux.ReplaceVirgula((edtValorIR.Value.ToString())));

                        AddParam(cmd, "vbccofins", Aux.ReplaceVirgula((edtValorBCCofins.Text)));
                        AddParam(cmd, "pretcofins", Aux.ReplaceVirgula((edtAliqCofins.Text)));
                        AddParam(cmd, "vretcofins", Aux.ReplaceVirgula((edtValCofins.Value.ToString())));

                        AddParam(cmd, "vbccsll", Aux.ReplaceVirgula((edtValorBC_CSLL.Text)));
                        AddParam(cmd, "pretcsll", Aux.ReplaceVirgula((edtAliqCSLL.Text)));
                        AddParam(cmd, "vretcsll", Aux.ReplaceVirgula((edtValCSLL.Value.ToString())));

                        AddParam(cmd, "vbcpispasep", Aux.ReplaceVirgula((edtValorBC_PISPASEP.Text)));
                        AddParam(cmd, "pretpispasep", Aux.ReplaceVirgula((edtAliqPISPASEP.Text)));
                        AddParam(cmd, "vretpispasep", Aux.ReplaceVirgula((edtValPISPASEP.Value.ToString())));
                        // Sum of the six tax amounts; for example, 50 + 11 + 15 + 30 + 10 + 6.5 =
                        // 122.5. The ISS ST amount is not included, and a single null amount makes
                        // the whole sum null.
                        AddParam(cmd, "totalaproxtribserv", Aux.ReplaceVirgula((
                                                    edtValorISS.Value +
                                                    edtValorINSS.Value +
                                                    edtValorIR.Value +
                                                    edtValCofins.Value +
                                                    edtValCSLL.Value +
                                                    edtValPISPASEP.Value).ToString()));

                        // The ISS ST base reduction is always written as zero.
                        AddParam(cmd, "vredbcst", 0.ToString());
                        AddParam(cmd, "vbcst", Aux.ReplaceVirgula((edtValBC_ISSST.Text)));
                        AddParam(cmd, "pissst", Aux.ReplaceVirgula((edtAliqISSST.Text)));
                        AddParam(cmd, "vissst", Aux.ReplaceVirgula((edtValorIRISSST.Value.ToString())));
                        // The combo index itself is stored, which matches how CarregaDados
                        // restores it.
                        AddParam(cmd, "presp_issqn", cbxRespIssqn.SelectedIndex.ToString());
                        AddParam(cmd, "id", Convert.ToString(SharedVariables.apps.id_nfServico));
                        try
                        {
                            // On a database error, the statement text and the exception are
                            // emailed and shown, and the return keeps the dialog open.
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            email.EnviaErro("ProdServicos - btnOK_Click()", up + "\r\n\r\n" + ex.ToString());
                            MessageBox.Show(ex.ToString());
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors raised outside the command, such as when opening the connection, are only
                // shown, and the dialog stays open.
                MessageBox.Show(ex.Message);
                return;
            }
            // Reached only after a successful update; setting it closes the dialog with a true
            // result.
            DialogResult = true;
        }

        /// <summary>
        /// Adds a parameter of unknown type so PostgreSQL converts the text to the column's type. A
        /// null value is sent as SQL NULL.
        /// </summary>
        private static void AddParam(NpgsqlCommand cmd, string name, string value)
        {
            cmd.Parameters.Add(new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = (object)value ?? DBNull.Value });
        }

        /// <summary>
        /// Loads the cities of the selected state, then reselects the saved taxation city if it is
        /// among them. For any other state no city matches cidadeTributacao, so the city box is
        /// left unselected.
        /// </summary>
        private async void cbxEstado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classAuxEstado E = cbxEstado.SelectedItem as classAuxEstado;
            if (E != null)
            {
                cbxCidades.ItemsSource = await cidades.BuscaCidades(SharedVariables.apps.StrConn, E.sigla);
                foreach (classCidades c in cidades.ListCidades.Where(x => x.cod_ibge.ToString().Equals(cidadeTributacao)))
                    cbxCidades.SelectedItem = c;
            }
        }


        private void CbxCidades_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        /// <summary>
        /// After the user picks a service in BuscaServicos, reloads the service codes for
        /// SharedVariables.apps.id_servico. It writes their id, description, municipal code and law
        /// to this line straight away, independently of btnOK_Click.
        /// </summary>
        private async void btnServico_Click(object sender, RoutedEventArgs e)
        {
            BuscaServicos win = new BuscaServicos
            { 
                Owner = this.Owner
            };

            if(win.ShowDialog() == true)
            {
                SelectCodigosServicos s_CodigosServ = new SelectCodigosServicos();

                await s_CodigosServ.ListaCodigosServicos(SharedVariables.apps.StrConn, "", SharedVariables.apps.id_servico);

                foreach (classCodigosServicos List in s_CodigosServ.ListCodigosServicos)
                {
                    // The values are joined into the SQL text. Single quotes in the description
                    // are doubled, and a null description becomes empty, so that the quoted
                    // literal stays closed.
                    if (await sql.ExcSql(SharedVariables.apps.StrConn, "update nfs_servicos set id_servico ='" + List.id + 
                                                                        "', xserv ='"+(List.descricao ?? "").Replace("'", "''")+
                                                                        "',cserv='" + List.cod_atv_municipio +
                                                                        "', clcserv ='" + List.lei + 
                                                                        "' where id = '" + SharedVariables.apps.id_nfServico + "'"))
                    {
                        // The fields change only when ExcSql reports success. The chosen code's
                        // rate is also copied into the ISS rate box.
                        edtCodigo.Text = List.cod_atv_municipio.ToString();
                        edtDesc.Text = List.descricao;
                        edtLeiComp.Text = List.lei.ToString();
                        edtAliqISS.Text = List.alicota.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Selecting all the text lets a newly typed rate replace the old one.
        /// </summary>
        private void EdtAliqIR_GotFocus(object sender, RoutedEventArgs e)
        {
            edtAliqIR.Select(0, edtAliqIR.Text.Length);
        }

        /// <summary>
        /// Return moves focus to the next control, as Tab would, so the field's lost-focus handling
        /// runs.
        /// </summary>
        private void edtQtd_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void cbxUniUso_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void edtValorUnit_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void edtDesconto_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void edtTotal_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void edtValorICMSDeson_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void edtCnpjFab_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void edtCnpjFab_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void cbxEscala_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// A cleared editor is reset to zero rather than left null.
        /// </summary>
        private void edtSeguro_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtSeguro.Value == null)
                edtSeguro.Value = decimal.Zero;
        }

        private void edtFrete_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtFrete.Value == null)
                edtFrete.Value = decimal.Zero;
        }

        private void edtOutrasDesp_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtOutrasDesp.Value == null)
                edtOutrasDesp.Value = decimal.Zero;
        }

        private void edtValorII_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtValorII.Value == null)
                edtValorII.Value = decimal.Zero;
        }

        /// <summary>
        /// A missing or non-positive quantity only shows a warning. Focus is not held, and the
        /// total is not recomputed, so the previous total remains.
        /// </summary>
        private void edtQtd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtQtd.Value == null || edtQtd.Value <= decimal.Zero)
            {
                MessageBox.Show("Você precisa informar uma quantidade maior que zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
                CalcTotalItem();
        }

        private void edtValorUnit_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtValorUnit.Value == null || edtValorUnit.Value <= decimal.Zero)
            {
                MessageBox.Show("Você precisa informar um Valor Unitário maior que zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
                CalcTotalItem();
        }

        /// <summary>
        /// A null discount is not below zero, so it reaches the else branch and becomes zero before
        /// the total is computed.
        /// </summary>
        private void edtDesconto_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtDesconto.Value < decimal.Zero)
            {
                MessageBox.Show("O valor do Desconto não pode ser menor que zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                if (edtDesconto.Value == null)
                    edtDesconto.Value = decimal.Zero;

                CalcTotalItem();
            }
        }

        /// <summary>
        /// Recomputes from unit price, quantity and discount, so a typed total is replaced by the
        /// computed one.
        /// </summary>
        private void edtTotal_LostFocus(object sender, RoutedEventArgs e)
        {
            CalcTotalItem();
        }

        /// <summary>
        /// An emptied rate is set to "0", and then ISS is base times rate over 100; for example,
        /// base 1000 and rate 5 give 50.
        /// </summary>
        private void edtAliqISS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtAliqISS.Text.Equals(""))
                edtAliqISS.Text  = "0";

            edtValorISS.Value = Aux.ConverterParaDecimal(edtValBC_ISS.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqISS.Text.Trim()) / 100;
        }

        /// <summary>
        /// Recomputes ISS from the new base with the same formula.
        /// </summary>
        private void edtValBC_ISS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtValBC_ISS.Text.Equals(""))
                edtValBC_ISS.Text = "0";

            edtValorISS.Value = Aux.ConverterParaDecimal(edtValBC_ISS.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqISS.Text.Trim()) / 100;
        }

        /// <summary>
        /// The reduction value is only given a default here; no calculation in this window uses it.
        /// </summary>
        private void edtValReducao_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtValReducao.Text.Equals(""))
                edtValReducao.Text = "0";
        }

        /// <summary>
        /// Cofins, INSS, IR, CSLL and PIS/PASEP follow the same pattern: an empty rate or base
        /// becomes "0", and the paired amount is recomputed.
        /// </summary>
        private void edtAliqCofins_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtAliqCofins.Text.Equals(""))
                edtAliqCofins.Text = "0";

            edtValCofins.Value = Aux.ConverterParaDecimal(edtValorBCCofins.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqCofins.Text.Trim()) / 100;
        }

        private void EdtAliqINSS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtAliqINSS.Text.Equals(""))
                edtAliqINSS.Text = "0";

            edtValorINSS.Value = Aux.ConverterParaDecimal(edtBC_INSS.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqINSS.Text.Trim()) / 100;
        }

        private void edtBC_INSS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtBC_INSS.Text.Equals(""))
                edtBC_INSS.Text = "0";

            edtValorINSS.Value = Aux.ConverterParaDecimal(edtBC_INSS.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqINSS.Text.Trim()) / 100;
        }

        private void EdtAliqIR_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtAliqIR.Text.Equals(""))
                edtAliqIR.Text = "0";

            edtValorIR.Value = Aux.ConverterParaDecimal( edtValBC_IR.Text.Trim() ) * Aux.ConverterParaDecimal( edtAliqIR.Text.Trim() ) / 100;
        }

        private void edtValBC_IR_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtValBC_IR.Text.Equals(""))
                edtValBC_IR.Text = "0";

            edtValorIR.Value = Aux.ConverterParaDecimal(edtValBC_IR.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqIR.Text.Trim()) / 100;
        }

        private void EdtAliqCSLL_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtAliqCSLL.Text.Equals(""))
                edtAliqCSLL.Text = "0";

            edtValCSLL.Value = Aux.ConverterParaDecimal(edtValorBC_CSLL.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqCSLL.Text.Trim()) / 100;
        }

        private void EdtValorBC_CSLL_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtValorBC_CSLL.Text.Equals(""))
                edtValorBC_CSLL.Text = "0";

            edtValCSLL.Value = Aux.ConverterParaDecimal(edtValorBC_CSLL.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqCSLL.Text.Trim()) / 100;
        }

        private void EdtAliqPISPASEP_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtAliqPISPASEP.Text.Equals(""))
                edtAliqPISPASEP.Text = "0";

            edtValPISPASEP.Value = Aux.ConverterParaDecimal(edtValorBC_PISPASEP.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqPISPASEP.Text.Trim()) / 100;
        }

        private void EdtValorBC_PISPASEP_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtValorBC_PISPASEP.Text.Equals(""))
                edtValorBC_PISPASEP.Text = "0";

            edtValPISPASEP.Value = Aux.ConverterParaDecimal(edtValorBC_PISPASEP.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqPISPASEP.Text.Trim()) / 100;
        }

        private void Calc_vTotTrib()
        {

        }


        /// <summary>
        /// The total is unit price times quantity minus discount; for example, 12.50 times 4 minus
        /// 5 gives 45, and that total becomes every base. A null operand makes the total null,
        /// Convert.ToDecimal turns that into 0, and all bases and amounts drop to zero.
        /// </summary>
        private void CalcTotalItem()
        {
            edtTotal.Value = edtValorUnit.Value * edtQtd.Value - edtDesconto.Value;
            decimal total = Convert.ToDecimal(edtTotal.Value);
            SetaValoresBC(total);

        }

        /// <summary>
        /// Under Simples Nacional the six ordinary bases are zero, while the ISS ST base always
        /// takes the total. Every amount is then recomputed from the new bases.
        /// </summary>
        private void SetaValoresBC(decimal valor)
        {
            if (SimplesNacional)
            {
                edtValBC_ISS.Text = "0";
                edtBC_INSS.Text = "0";
                edtValBC_IR.Text = "0";
                edtValorBCCofins.Text = "0";
                edtValorBC_CSLL.Text = "0";
                edtValorBC_PISPASEP.Text = "0";
            }
            else
            {
                edtValBC_ISS.Text = valor.ToString();
                edtBC_INSS.Text = valor.ToString();
                edtValBC_IR.Text = valor.ToString();
                edtValorBCCofins.Text = valor.ToString();
                edtValorBC_CSLL.Text = valor.ToString();
                edtValorBC_PISPASEP.Text = valor.ToString();
            }
            edtValBC_ISSST.Text = valor.ToString();
            CalculaImpostos();
        }


        /// <summary>
        /// Computes each tax amount as base times rate over 100 from the text boxes. The ISS ST
        /// amount is recomputed only when cbxRespIssqn is at index 1; otherwise its current value
        /// is kept.
        /// </summary>
        private void CalculaImpostos()
        {
            edtValorISS.Value = Aux.ConverterParaDecimal(edtValBC_ISS.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqISS.Text.Trim()) / 100;
            edtValorINSS.Value = Aux.ConverterParaDecimal(edtBC_INSS.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqINSS.Text.Trim()) / 100;
            edtValorIR.Value = Aux.ConverterParaDecimal(edtValBC_IR.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqIR.Text.Trim()) / 100;
            edtValCofins.Value = Aux.ConverterParaDecimal(edtValorBCCofins.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqCofins.Text.Trim()) / 100;
            edtValCSLL.Value = Aux.ConverterParaDecimal(edtValorBC_CSLL.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqCSLL.Text.Trim()) / 100;
            edtValPISPASEP.Value = Aux.ConverterParaDecimal(edtValorBC_PISPASEP.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqPISPASEP.Text.Trim()) / 100;

            if (cbxRespIssqn.SelectedIndex == 1)
            {
                edtValorIRISSST.Value = Aux.ConverterParaDecimal(edtValBC_ISSST.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqISSST.Text.Trim()) / 100;
            }
        }

        private void edtQtd_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Index 1 shows the ISS ST tab and may propose an ISS rate from the central tax table. Any
        /// other index hides the tab but keeps its values, which btnOK_Click still saves.
        /// </summary>
        private async void cbxRespIssqn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxRespIssqn.SelectedIndex == 1)
            {
                // Reads SharedVariables.apps.CRT, not the emi_crt passed to this dialog. An "ISS"
                // entry writes its rate only while the line has no withheld ISS rate of its own.
                await sImpostos.ListaCentralImposto(SharedVariables.apps.StrConn, SharedVariables.apps.CRT);

                // For example, with two ISS entries of 2 and 3 and an empty rate, the rate becomes
                // 2 and the second entry is skipped. An entry with a zero percentage leaves the
                // next ISS entry eligible.
                foreach(classCentralImposto C in sImpostos.ListCentralImposto)
                {
                    if ((edtAliqISSST.Text.Equals("") || Aux.ConverterParaDecimal(edtAliqISSST.Text) == 0) && C.tipo.Equals("ISS"))
                    {
                        edtAliqISSST.Text = C.pecentual.ToString();
                        CalculaImpostos();
                    }
                }

                this.TabISSST.Visibility = Visibility.Visible;
            }
            else
                this.TabISSST.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Repeats the selection handler's logic when the combo's context menu closes, so the tab
        /// and the rate are refreshed on either event.
        /// </summary>
        private async void cbxRespIssqn_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            if (cbxRespIssqn.SelectedIndex == 1)
            {
                await sImpostos.ListaCentralImposto(SharedVariables.apps.StrConn, SharedVariables.apps.CRT);

                foreach (classCentralImposto C in sImpostos.ListCentralImposto)
                {
                    if ((edtAliqISSST.Text.Equals("") || Aux.ConverterParaDecimal(edtAliqISSST.Text) == 0) && C.tipo.Equals("ISS"))
                    {
                        edtAliqISSST.Text = C.pecentual.ToString();
                        CalculaImpostos();
                    }
                }

                this.TabISSST.Visibility = Visibility.Visible;
            }
            else
                this.TabISSST.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Unlike CalculaImpostos, this path computes the ISS ST amount whatever cbxRespIssqn
        /// holds.
        /// </summary>
        private void edtAliqISSST_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaISS_ST();
        }

        private void edtAliqISSST_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                CalculaISS_ST();
            }
        }

        private void edtValBC_ISSST_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaISS_ST();
        }

        private void edtValBC_ISSST_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                CalculaISS_ST();
            }
        }

        /// <summary>
        /// Leaving or confirming the amount field recomputes it, so a value typed there is replaced
        /// by base times rate over 100.
        /// </summary>
        private void edtValorIRISSST_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaISS_ST();
        }

        private void edtValorIRISSST_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                CalculaISS_ST();
            }
        }

        /// <summary>
        /// ISS ST amount is base times rate over 100; for example, base 800 and rate 2 give 16. An
        /// empty or unparsable entry is handled by Aux.ConverterParaDecimal.
        /// </summary>
        private void CalculaISS_ST()
        {
            edtValorIRISSST.Value = Aux.ConverterParaDecimal(edtValBC_ISSST.Text.Trim()) * Aux.ConverterParaDecimal(edtAliqISSST.Text.Trim()) / 100;
        }
    }
}
