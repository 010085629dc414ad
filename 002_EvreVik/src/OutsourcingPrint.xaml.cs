/*
 * Maintains printer outsourcing contracts. One grid lists client headers from outsourcing_clifor,
 * and the other lists the chosen header's printers from outsourcing_impressoras for the month and
 * year picked in cbxMes and cbxAno. The grids bind to lists held in sPedido, and handlers edit
 * those lists after each successful database write. Image Tag strings act as on/off switches that
 * the click handlers check first, and Habilitar flips the window between browse and edit mode.
 * InsertOuEdit and InsertOuEditProd record the pending header and printer actions, which
 * btnOk_Click commits in that order before recalculating totals.
 */
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;

namespace EvreVik
{
    public partial class OutsourcingPrint : Window
    {
        #region Variaveis
        /// <summary>
        /// Runs the raw SQL delete and update statements used by the delete and write-off actions;
        /// each returns whether it succeeded.
        /// </summary>
        ClassUpdate SQL = new ClassUpdate();
        App app = Application.Current as App;
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        SelectsClifor sClifor = new SelectsClifor();
        SelectProduto sProduto = new SelectProduto();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectOutsourcing sPedido = new SelectOutsourcing();
        /// <summary>
        /// Pending header action: "I" inserts a new outsourcing_clifor row, "E" updates the
        /// selected one, and "" does nothing. Habilitar(false) resets it.
        /// </summary>
        string InsertOuEdit = "";
        /// <summary>
        /// Pending printer action, with the same "I"/"E"/"" meaning as InsertOuEdit but applied to
        /// outsourcing_impressoras rows.
        /// </summary>
        string InsertOuEditProd = "";
        /// <summary>
        /// Client of the header being built or shown; 0 means none, and VerificaPedido blocks
        /// saving in that case.
        /// </summary>
        int id_clifor = 0;
        /// <summary>
        /// Product id from the product picker or the selected printer row; InsertProduto stores it
        /// as id_prod.
        /// </summary>
        int IdProduto = 0;
        /// <summary>
        /// Group of the printer in the form; 0 means none chosen, and VerificaProduto refuses to
        /// save until a group is set.
        /// </summary>
        int OutsourcingGrupoID = 0;
        #endregion

        public OutsourcingPrint()
        {
            InitializeComponent();

            // The validity-year combo only ever offers the current year and the next one, so any
            // other year cannot be selected there.
            int ano = DateTime.Now.Year;
            int mes = DateTime.Now.Month;
            cbxAnoVigente.Items.Clear();
            cbxAnoVigente.Items.Add(ano);
            cbxAnoVigente.Items.Add(ano + 1);

            // SelectedIndex is zero-based, so month 3 selects index 2.
            cbxMes.SelectedIndex = mes - 1;
            // BuscaAnos is async void and is not awaited, so BuscarInfo starts before the year
            // list has been loaded.
            BuscaAnos();

            BuscarInfo();
        }

        private async void BuscaAnos()
        {
            int Mes = DateTime.Now.Month;
            // A month combo with no selection (index -1) gives 0 here, which BuscaAnos reads as
            // "nothing to restore".
            int MesBkp = cbxMes.SelectedIndex + 1;
            // The year typed or selected before the list is rebuilt is saved so it can be restored
            // after Items.Clear().
            int AnoBkp = Aux.StringToInt(cbxAno.Text);

            // The filter years come from the database; the combo is cleared only after the query
            // finishes.
            var listaAnos = await sPedido.BuscaAnos(SharedVariables.apps.StrConn);
            cbxAno.Items.Clear();
            foreach (var listaItem in listaAnos)
            {
                cbxAno.Items.Add(listaItem);
            }
            // With no years in the database, the current year is added so the filter always has at
            // least one entry.
            if (cbxAno.Items == null || cbxAno.Items.Count == 0)
            {
                cbxAno.Items.Add(DateTime.Now.Year);
            }

            // Restores the previous month and year; only when both were empty does the filter fall
            // back to the current month and year.
            if (MesBkp == 0 && AnoBkp == 0)
            {
                cbxMes.SelectedIndex = Mes - 1;
                cbxAno.Text = DateTime.Now.Year.ToString();
            }
            else
            {
                cbxMes.SelectedIndex = MesBkp - 1;
                cbxAno.Text = AnoBkp.ToString();
            }
            // If the restored text matches no item, the combo is pointed back at the current year.
            if (cbxAno.SelectedIndex == -1)
            {
                if (cbxAno.Items.Count > 0)
                    cbxAno.Text = DateTime.Now.Year.ToString();
                else
                    cbxAno.SelectedIndex = 0;
            }
        }

        private async void BuscarInfo()
        {
            // Reloads the year filter alongside the client list, again without awaiting it.
            BuscaAnos();
            // Fills sPedido.ListOutPedido, which the client grid binds to below.
            await sPedido.BuscaClientes(SharedVariables.apps.StrConn);

            // Binding the list itself means later Add/Remove calls on it show up after
            // Items.Refresh, without another query.
            GridCliente.ItemsSource = sPedido.ListOutPedido;
            // Printers are shown only after a client row is selected.
            GridProduto.ItemsSource = null;
            // Edit is switched off and the delete/cancel button is set to "ED", which
            // btnExcluir_Click ignores.
            imgEditar.Tag = "D";
            imgCancelar.Tag = "ED";

            // Clears the header and printer fields, including id_clifor and OutsourcingGrupoID.
            LimparPedido();
        }

        private void LimparPedido()
        {
            id_clifor = 0;
            edtNumID.Text = "";
            edtCliente.Text = "";
            LimparProd();
        }

        private void LimparProd()
        {
            edtCodProd.Text = "";
            edtNumSerie.Text = "";
            cbxDataBaixa.SelectedDate = null;
            edtDescProd.Text = "";
            edtLocal.Text = "";
            cbxMesVigente.SelectedIndex = -1;
            cbxAnoVigente.SelectedIndex = -1;
            edtSetor.Text = "";
            edtContIni.Text = "";
            edtContFim.Text = "";
            edtGrupo.Text = "";
            edtQtdFranq.Text = "";
            edtVlrFranq.Text = "";
            edtVlrEx.Text = "";
            OutsourcingGrupoID = 0;
        }

        /// <summary>
        /// Enters edit mode with true and returns to browse mode with false. The grids are disabled
        /// while editing so the selected header and printer cannot change under a pending save.
        /// </summary>
        private void Habilitar(bool SimNao)
        {
            // edtCliente and edtCodProd only go through Util.TrocaCor; their read-only state is
            // not changed here.
            Util.TrocaCor(edtCliente, SimNao);
            Util.TrocaCor(edtCodProd, SimNao);
            Util.TrocaCor(edtNumSerie, SimNao);
            Util.TrocaCor(cbxDataBaixa, SimNao);
            Util.TrocaCor(edtLocal, SimNao);
            Util.TrocaCor(edtSetor, SimNao);
            Util.TrocaCor(edtContIni, SimNao);
            Util.TrocaCor(edtContFim, SimNao);
            edtNumSerie.IsReadOnly = !SimNao;
            cbxDataBaixa.IsEnabled = SimNao;
            edtLocal.IsReadOnly = !SimNao;
            edtSetor.IsReadOnly = !SimNao;
            edtContIni.IsReadOnly = !SimNao;
            edtContFim.IsReadOnly = !SimNao;
            GridCliente.IsEnabled = !SimNao;
            GridProduto.IsEnabled = !SimNao;

            // In edit mode, Add and Edit are off, Ok and the group/product pickers are on, and the
            // delete button becomes "CA", which cancels the edit.
            if (SimNao)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                imgAddGrupo.Tag = "A";
                imgAddProd.Tag = "A";
            }
            else
            {
                imgAdd.Tag = "A";
                imgOk.Tag = "D";
                imgAddProd.Tag = "D";
                imgAddGrupo.Tag = "D";

                // Edit and delete are only offered when there is at least one client header to act
                // on.
                if (sPedido.ListOutPedido == null || sPedido.ListOutPedido.Count == 0)
                {
                    imgEditar.Tag = "D";
                    imgCancelar.Tag = "ED";
                }
                else
                {
                    imgEditar.Tag = "A";
                    imgCancelar.Tag = "EA";
                }
                // Leaving edit mode drops any pending header or printer action, so a later Ok has
                // nothing to commit.
                InsertOuEdit = "";
                InsertOuEditProd = "";
            }
            // The client picker is usable only in edit mode.
            imgAddCliente.Tag = SimNao ? "A" : "D";
        }

        /// <summary>
        /// Quantity and limit boxes use the integer-only key filter, while the value boxes use
        /// EditBox.ApenasNumerosVirgula, which also receives the sender.
        /// </summary>
        private void edtQtdFranqColor_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosInteiros(e);
        }

        private void edtVlrFranqColor_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void edtVlrExColor_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void edtLimUtilColor_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosInteiros(e);
        }

        private void edtLimiteExColor_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosInteiros(e);
        }

        private void edtVlrAddColor_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void edtQtdFranqMono_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosInteiros(e);
        }

        private void edtVlrFranqMono_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void edtVlrExMono_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void edtLimUtilMono_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosInteiros(e);
        }

        private void edtLimiteExMono_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosInteiros(e);
        }

        private void edtVlrAddMono_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void btnAddCliente_Click(object sender, RoutedEventArgs e)
        {
            // Picking a client is only allowed while Ok is active, that is, in edit mode.
            if (imgOk.Tag.Equals("D")) return;
            AddCliente();
        }

        async private void AddCliente()
        {
            // Guards direct calls from btnAdd_Click and VerificaPedido as well as the button.
            if (imgAddCliente.Tag.Equals("D")) return;

            BuscaClifor Cad_Clifor = new BuscaClifor();
            Cad_Clifor.Owner = Owner;
            // Opens the client search dialog in its "C"/"NFe" mode without its extra option.
            Cad_Clifor.ParametroInicial("C", "NFe", false);
            if (Cad_Clifor.ShowDialog() == true)
            {
                // app.Clifor being null means the dialog closed without a client being chosen.
                if (app.Clifor == null) return;

                // Reloads the chosen client by SharedVariables.apps.id_clifor using the "ID"
                // filter, to get its id and name.
                await sClifor.ListaClifor(SharedVariables.apps.StrConn, "C", "ID", SharedVariables.apps.id_clifor.ToString());
                // The last non-null row wins; a null row stops the loop and keeps the values taken
                // so far.
                foreach (var Lclifor in sClifor.ListClifor)
                {
                    if (Lclifor == null) { break; }
                    id_clifor = Lclifor.id_clifor;
                    edtCliente.Text = Lclifor.razaosocial;
                }
            }
        }

        private async void btnBuscaProd_Click(object sender, RoutedEventArgs e)
        {
            // Choosing a product requires edit mode.
            if (imgOk.Tag.Equals("D")) return;

            // With no client, VerificaPedido shows a message and opens the client picker, and this
            // click ends there.
            if (!VerificaPedido()) return;

            // A new header is saved before any printer is added, so the printer has a parent id.
            // Raising the Edit click then switches InsertOuEdit to "E", so Ok later updates this
            // header instead of inserting it again.
            if (InsertOuEdit.Equals("I"))
            {
                if (!await Insert()) return;
                imgEditar.Tag = "A";
                btnEditar.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (InsertOuEdit.Equals("E"))
            {
                // An existing header is updated first; if the update reports failure, the product
                // picker is not opened.
                if (!await Editar())
                {
                    return;
                }
            }

            Tabela_Produto TabelaDeProduto = new Tabela_Produto();
            TabelaDeProduto.Owner = Owner;
            TabelaDeProduto.Width = 800;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnAjuda.Visibility = Visibility.Hidden;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            // The product table is opened with the current client's id.
            TabelaDeProduto.PassaParamentros(id_clifor);
            if (TabelaDeProduto.ShowDialog() == true)
            {
                // The chosen product becomes a pending printer insert. LimparProd also resets
                // OutsourcingGrupoID, so the group must be picked after the product.
                InsertOuEditProd = "I";
                LimparProd();
                // If any returned product has situacao "I", the pick is refused with the form
                // already cleared and the pending insert left set.
                foreach (var Prod in app.Produto)
                {
                    IdProduto = Prod.id_prod;

                    if (Prod.situacao.Equals("I"))
                    {
                        MessageBox.Show("O produto \"" + Prod.codigo + " - " + Prod.descricao + "\r\n\r\nEstá inativo e não pode ser mais Vendido!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

                // Only the last returned product ends up in the form.
                foreach (var Lprod in app.Produto)
                {
                    IdProduto = Lprod.id_prod;
                    edtCodProd.Text = Lprod.codigo;
                    edtDescProd.Text = Lprod.descricao;
                }
            }
            GridProduto.Items.Refresh();
            GridCliente.Items.Refresh();
        }

        /// <summary>
        /// Inserts a header for id_clifor and adds it to the bound list and the grid. Returns false
        /// after reporting any exception, which tells callers to stop.
        /// </summary>
        async private Task<bool> Insert()
        {
            int id = 0;
            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    // The six colour and mono franchise columns are always written as 0 here.
                    string INSERT = "insert into outsourcing_clifor (id_clifor, color_qtd_franq, color_vlr_franquia, color_vlr_ex_imp, mono_qtd_franq, mono_vlr_franquia, mono_vlr_ex_imp) " +
                                    "values " +
                                    "(@id_clifor, @color_qtd_franq, @color_vlr_franquia, @color_vlr_ex_imp, @mono_qtd_franq, @mono_vlr_franquia, @mono_vlr_ex_imp)";
                    using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                        pgCom.Parameters.AddWithValue("color_qtd_franq", 0);
                        pgCom.Parameters.AddWithValue("color_vlr_franquia", 0);
                        pgCom.Parameters.AddWithValue("color_vlr_ex_imp", 0);
                        pgCom.Parameters.AddWithValue("mono_qtd_franq", 0);
                        pgCom.Parameters.AddWithValue("mono_vlr_franquia", 0);
                        pgCom.Parameters.AddWithValue("mono_vlr_ex_imp", 0);
                        pgCom.ExecuteNonQuery();

                        // The new header's id is taken from sPedido.MaxIdPedido, not from the
                        // insert statement.
                        id = await sPedido.MaxIdPedido(SharedVariables.apps.StrConn);
                        imgAddProd.Tag = "A";

                        // Adding to ListOutPedido makes the header show in the grid without
                        // reloading all clients.
                        sPedido.ListOutPedido.Add(new ClassOutsourcing(id, id_clifor, edtCliente.Text.Trim(), 0, 0, 0, 0, 0, 0));

                        GridCliente.Items.Refresh();
                        // Selecting the new row fires GridCliente_SelectionChanged, which fills
                        // the header fields and loads the new header's (empty) printer list.
                        foreach (ClassOutsourcing drv in GridCliente.ItemsSource)
                        {
                            if (drv.id == id)
                            {
                                GridCliente.SelectedItem = drv;
                                GridCliente.ScrollIntoView(drv);
                                GridCliente.Focus();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are sent through e_email.EnviaErro with the method label and full
                // exception text, then shown to the user.
                e_email.EnviaErro("OutSorcePrint - Insert()", ex.ToString());
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }
        async private Task<bool> Editar()
        {
            // The update targets the header selected in the grid, not id_clifor.
            var item = GridCliente.SelectedItem as ClassOutsourcing;
            if (item == null)
            {
                MessageBox.Show("Selecione um cliente na tabela para poder adicionar equipamentos!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    // Writes 0 to the same six franchise columns that Insert fills; id_clifor is
                    // not part of the update, so the header's client stays as stored.
                    string UPDATE = "update outsourcing_clifor set color_qtd_franq = @color_qtd_franq, color_vlr_franquia = @color_vlr_franquia," +
                                    "color_vlr_ex_imp = @color_vlr_ex_imp, mono_qtd_franq = @mono_qtd_franq, mono_vlr_franquia = @mono_vlr_franquia, mono_vlr_ex_imp = @mono_vlr_ex_imp " +
                                    "where id = @id";
                    using (var pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id", item.id);
                        pgCom.Parameters.AddWithValue("color_qtd_franq", 0);
                        pgCom.Parameters.AddWithValue("color_vlr_franquia", 0);
                        pgCom.Parameters.AddWithValue("color_vlr_ex_imp", 0);
                        pgCom.Parameters.AddWithValue("mono_qtd_franq", 0);
                        pgCom.Parameters.AddWithValue("mono_vlr_franquia", 0);
                        pgCom.Parameters.AddWithValue("mono_vlr_ex_imp", 0);
                        pgCom.ExecuteNonQuery();

                        GridCliente.Items.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                e_email.EnviaErro("OutSorcePrint - Editar()", ex.ToString());
                MessageBox.Show(ex.Message);
            }
            return true;
        }
        /// <summary>
        /// Returns false when no client is set and opens the client picker, so the action has to be
        /// repeated after a client is chosen.
        /// </summary>
        private bool VerificaPedido()
        {
            if (id_clifor == 0)
            {
                MessageBox.Show("Antes você precisa informar um cliente!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                AddCliente();
                return false;
            }
            else return true;
        }
        /// <summary>
        /// Checks run in order and the first failure returns. For example, start "500" and end
        /// "400" fails the end-below-start check. Start "-5" and end "10" passes that check and
        /// then fails the negative-start check.
        /// </summary>
        private bool VerificaProduto()
        {
            if (OutsourcingGrupoID == 0)
            {
                MessageBox.Show("Selecione um Grupo para poder adicionar equipamentos!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            else if (cbxMesVigente.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Mês vigente é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxMesVigente.IsDropDownOpen = true;
                cbxMesVigente.Focus();
                return false;
            }
            else if (cbxAnoVigente.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Ano vigente é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxAnoVigente.IsDropDownOpen = true;
                cbxAnoVigente.Focus();
                return false;
            }
            else if (edtLocal.Text.Equals(""))
            {
                MessageBox.Show("O Campo Local é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtLocal.Focus();
                return false;
            }
            else if (Aux.ConverterParaDecimal(edtContFim.Text) < Aux.ConverterParaDecimal(edtContIni.Text))
            {
                MessageBox.Show("A contagem final não pode ser menor que a contagem inicial!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtContFim.Focus();
                return false;
            }
            else if (Aux.ConverterParaDecimal(edtContIni.Text) < 0)
            {
                MessageBox.Show("A contagem inicial não pode ser menor zero!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtContIni.Focus();
                return false;
            }
            else if (Aux.ConverterParaDecimal(edtContFim.Text) < 0)
            {
                MessageBox.Show("A contagem final não pode ser menor zero!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtContFim.Focus();
                return false;
            }
            else return true;
        }
        /// <summary>
        /// Validates the form, inserts a printer row under the selected header, then mirrors it
        /// into ListOutImpress and selects it. Returns false on validation failure or after
        /// reporting an exception.
        /// </summary>
        async private Task<bool> InsertProduto()
        {
            int UtimoIdProd = 0;

            if (!VerificaProduto()) return false;

            // The parent header comes from the client grid's selection, not from id_clifor.
            var item = GridCliente.SelectedItem as ClassOutsourcing;
            if (item == null)
            {
                MessageBox.Show("Selecione um cliente na tabela para poder adicionar impressoras!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            try
            {

                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string INSERT = "insert into outsourcing_impressoras (id_outsourcing_cli, id_prod, id_grupo, num_serie, contage_ini, contagem_final, mes, ano, local, setor, data_baixa) " +
                                    "values (@id_outsourcing_cli, @id_prod, @id_grupo, @num_serie, @contage_ini, @contagem_final, @mes, @ano, @local, @setor, @data_baixa)";
                    using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_outsourcing_cli", item.id);
                        pgCom.Parameters.AddWithValue("id_prod", IdProduto);
                        // A blank serial number is stored as NULL rather than an empty string.
                        if (edtNumSerie.Text.Trim().Equals("")) pgCom.Parameters.AddWithValue("num_serie", DBNull.Value);
                        else pgCom.Parameters.AddWithValue("num_serie", edtNumSerie.Text.Trim());
                        pgCom.Parameters.AddWithValue("contage_ini", Aux.StringToInt(edtContIni.Text));
                        pgCom.Parameters.AddWithValue("contagem_final", Aux.StringToInt(edtContFim.Text));
                        // The month is read from the first two characters of the month combo's
                        // text, so text beginning "03" gives 3.
                        pgCom.Parameters.AddWithValue("mes", Aux.StringToInt(cbxMesVigente.Text.Substring(0, 2)));
                        pgCom.Parameters.AddWithValue("ano", Aux.StringToInt(cbxAnoVigente.Text));
                        pgCom.Parameters.AddWithValue("local", edtLocal.Text.Trim());
                        pgCom.Parameters.AddWithValue("setor", edtSetor.Text.Trim());
                        pgCom.Parameters.AddWithValue("id_grupo", OutsourcingGrupoID);
                        // Only the date part of the write-off date is stored; with no date chosen
                        // the column is NULL.
                        if (cbxDataBaixa.SelectedDate.HasValue) pgCom.Parameters.AddWithValue("data_baixa", cbxDataBaixa.SelectedDate.Value.Date);
                        else pgCom.Parameters.AddWithValue("data_baixa", DBNull.Value);
                        pgCom.ExecuteNonQuery();

                        // The new printer's id is taken from sPedido.MaxIdProd after the insert.
                        UtimoIdProd = await sPedido.MaxIdProd(SharedVariables.apps.StrConn);
                    }
                }

                // The list is created when no printers were loaded yet, so the Add below has a
                // target.
                if (sPedido.ListOutImpress == null) sPedido.ListOutImpress = new System.Collections.ObjectModel.ObservableCollection<ClassOutsourcingImp>();

                // default(DateTime), year 1, stands for "no write-off date"; the rest of the
                // window tests Year == 1 for this.
                DateTime dtBaixa = new DateTime();
                if (cbxDataBaixa.SelectedDate.HasValue) dtBaixa = cbxDataBaixa.SelectedDate.Value;

                // The in-memory row repeats the stored values and also carries the group name and
                // franchise values parsed from the group fields, so the grid can show them without
                // a reload.
                sPedido.ListOutImpress.Add(new ClassOutsourcingImp(UtimoIdProd, item.id, IdProduto, edtCodProd.Text.Trim(), edtDescProd.Text.Trim(), edtNumSerie.Text.Trim(),
                    false, Aux.StringToInt(edtContIni.Text), Aux.StringToInt(edtContFim.Text), Aux.StringToInt(cbxMesVigente.Text.Substring(0, 2)),
                    Aux.StringToInt(cbxAnoVigente.Text), edtLocal.Text.Trim(), edtSetor.Text.Trim(), dtBaixa, OutsourcingGrupoID, edtGrupo.Text.Trim(), 
                    Aux.ConverterParaDecimal(edtQtdFranq.Text), Aux.ConverterParaDecimal(edtVlrFranq.Text), Aux.ConverterParaDecimal(edtVlrEx.Text), 0, 0, 0, 0));
                // Re-binding covers the case where the list was just created above.
                GridProduto.ItemsSource = sPedido.ListOutImpress;

                GridProduto.Items.Refresh();
                GridCliente.Items.Refresh();

                // Selecting the new row fires GridProduto_SelectionChanged, which reloads the form
                // from that row.
                foreach (ClassOutsourcingImp drv in GridProduto.ItemsSource)
                {
                    if (drv.id == UtimoIdProd)
                    {
                        GridProduto.SelectedItem = drv;
                        GridProduto.ScrollIntoView(drv);
                        GridProduto.Focus();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                e_email.EnviaErro("OutSorcePrint - InsertProduto()", ex.ToString());
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Updates the printer selected in the printer grid, both in the database and in
        /// ListOutImpress. Returns false on validation failure, when no printer is selected, or
        /// after reporting an exception.
        /// </summary>
        async private Task<bool> EditarProduto()
        {
            if (!VerificaProduto()) return false;

            var item = GridProduto.SelectedItem as ClassOutsourcingImp;
            if (item == null)
            {
                MessageBox.Show("Selecione um cliente na tabela para poder adicionar impressoras!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string INSERT = "update outsourcing_impressoras set id_prod = @id_prod, id_grupo = @id_grupo, num_serie = @num_serie, contage_ini = @contage_ini, contagem_final = @contagem_final, " +
                        "mes = @mes, ano = @ano, local = @local, setor = @setor, data_baixa = @data_baixa " +
                        "where id = @id;";
                    using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id", item.id);
                        // The product id is kept from the stored row; IdProduto is not used by an
                        // update.
                        pgCom.Parameters.AddWithValue("id_prod", item.id_prod);
                        pgCom.Parameters.AddWithValue("id_grupo", OutsourcingGrupoID);
                        // As in InsertProduto, a blank serial number becomes NULL and a missing
                        // write-off date becomes NULL.
                        if (edtNumSerie.Text.Trim().Equals("")) pgCom.Parameters.AddWithValue("num_serie", DBNull.Value);
                        else pgCom.Parameters.AddWithValue("num_serie", edtNumSerie.Text.Trim());
                        pgCom.Parameters.AddWithValue("contage_ini", Aux.StringToInt(edtContIni.Text));
                        pgCom.Parameters.AddWithValue("contagem_final", Aux.StringToInt(edtContFim.Text));
                        pgCom.Parameters.AddWithValue("mes", Aux.StringToInt(cbxMesVigente.Text.Substring(0, 2)));
                        pgCom.Parameters.AddWithValue("ano", Aux.StringToInt(cbxAnoVigente.Text));
                        pgCom.Parameters.AddWithValue("local", edtLocal.Text.Trim());
                        pgCom.Parameters.AddWithValue("setor", edtSetor.Text.Trim());

                        if (cbxDataBaixa.SelectedDate.HasValue)
                        {
                            pgCom.Parameters.AddWithValue("data_baixa", cbxDataBaixa.SelectedDate.Value.Date);
                        }
                        else
                        {
                            pgCom.Parameters.AddWithValue("data_baixa", DBNull.Value);
                        }

                        pgCom.ExecuteNonQuery();
                    }
                }

                // Year-1 DateTime marks the in-memory row as having no write-off date.
                DateTime dtBaixa = new DateTime();
                if (cbxDataBaixa.SelectedDate.HasValue) dtBaixa = cbxDataBaixa.SelectedDate.Value;

                // Every in-memory row with the same id gets the form values, including group name
                // and franchise values; product code and description are left unchanged.
                foreach (var drv in sPedido.ListOutImpress.Where(x => x.id == item.id))
                {
                    drv.num_serie = edtNumSerie.Text.Trim();
                    drv.contage_ini = Aux.StringToInt(edtContIni.Text);
                    drv.contagem_final = Aux.StringToInt(edtContFim.Text);
                    drv.mes = Aux.StringToInt(cbxMesVigente.Text.Substring(0, 2));
                    drv.ano = Aux.StringToInt(cbxAnoVigente.Text);
                    drv.local = edtLocal.Text.Trim();
                    drv.setor = edtSetor.Text.Trim();
                    drv.data_baixa = dtBaixa;
                    drv.id_grupo = OutsourcingGrupoID;
                    drv.desc_grupo = edtGrupo.Text.Trim();
                    drv.qtd_franq = Aux.ConverterParaDecimal(edtQtdFranq.Text);
                    drv.vlr_franquia = Aux.ConverterParaDecimal(edtVlrFranq.Text);
                    drv.vlr_ex_imp = Aux.ConverterParaDecimal(edtVlrEx.Text);
                }

                GridProduto.Items.Refresh();
            }
            catch (Exception ex)
            {
                e_email.EnviaErro("OutSorcePrint - EditarProduto()", ex.ToString());
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a new header: clears the form, enters edit mode, marks a pending insert, then
        /// opens the client picker straight away.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D")) return;
            LimparPedido();
            Habilitar(true);
            InsertOuEdit = "I";

            AddCliente();
        }

        /// <summary>
        /// Enters edit mode on the selected header. Adding products is enabled, and if a printer is
        /// selected, Ok will also update that printer.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D")) return;
            Habilitar(true);
            InsertOuEdit = "E";
            imgAddProd.Tag = "A";

            if (GridProduto.SelectedItem is ClassOutsourcingImp Produto)
            {
                InsertOuEditProd = "E";
            }
        }

        /// <summary>
        /// Commits pending work in a fixed order: header insert or update first, so a new printer
        /// has a parent, then printer insert or update. Any failure returns and leaves edit mode on
        /// for another try.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D")) return;
            if (!VerificaPedido()) return;

            if (InsertOuEdit.Equals("I"))
            {
                if (!await Insert()) return;
            }
            else if (InsertOuEdit.Equals("E"))
            {
                if (!await Editar())
                {
                    return;
                }
            }

            if (InsertOuEditProd.Equals("I"))
            {
                if (!await InsertProduto())
                {
                    return;
                }
            }

            // This is a separate if, not an else, so it still runs after the "I" branch above; the
            // "E" branch runs only when InsertOuEditProd holds "E".
            if (InsertOuEditProd.Equals("E"))
            {
                if (!await EditarProduto())
                {
                    return;
                }
            }
            // Browse mode clears both pending flags, so the same Ok cannot commit twice.
            Habilitar(false);
            RecalculaTotais();
        }

        private void mnLancarProx_Click(object sender, RoutedEventArgs e)
        {
            // Any printer without a write-off date (Year == 1) blocks the roll-over to the next
            // month.
            foreach(var item in sPedido.ListOutImpress)
            {
                if(item.data_baixa.Year == 1)
                {
                    MessageBox.Show("Para fazer o lançamento do próximo mês, todas as impressoras precisam estar com a contagem completa e com a data da baixa preencida!"
                        , "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            MessageBoxResult result = MessageBox.Show("Deseja lançar o próximo mês?", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    LancarProximoMes();
                    break;
            }
        }

        /// <summary>
        /// Copies the printer list into the next month. Month 12 of year N becomes month 1 of year
        /// N+1, and any other month just adds one. Only the first printer is used to check whether
        /// the client already has rows for that period.
        /// </summary>
        private async void LancarProximoMes()
        {
            int Ano = 0; int mes = 0;
            foreach (var item in sPedido.ListOutImpress)
            {
                Ano = item.ano;
                mes = item.mes;
                if (mes == 12)
                {
                    Ano++;
                    mes = 1;
                }
                else mes++;

                if (await sPedido.JaTemLancado(SharedVariables.apps.StrConn, item.id_outsourcing_cli, mes, Ano))
                {
                    MessageBox.Show("Esse cliente já tem um lançamento para o próximo mês!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // The break limits the duplicate check to the first printer; all printers belong
                // to the same header.
                break;
            }

            // Each printer gets its own next period worked out from its own mes/ano, and is
            // inserted on its own connection.
            foreach (var item in sPedido.ListOutImpress)
            {
                Ano = item.ano;
                mes = item.mes;
                if (mes == 12)
                {
                    Ano++;
                    mes = 1;
                }
                else mes++;

                try
                {
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        Conex1.Open();
                        // No data_baixa value is given, so the copied rows start without a
                        // write-off date.
                        string INSERT = "insert into outsourcing_impressoras (id_outsourcing_cli, id_prod, id_grupo, num_serie, colorida, contage_ini, contagem_final, mes, ano, local, setor) " +
                                        "values (@id_outsourcing_cli, @id_prod, @id_grupo, @num_serie, @colorida, @contage_ini, @contagem_final, @mes, @ano, @local, @setor)";
                        using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id_outsourcing_cli", item.id_outsourcing_cli);
                            pgCom.Parameters.AddWithValue("id_prod", item.id_prod);
                            pgCom.Parameters.AddWithValue("id_grupo", item.id_grupo);
                            pgCom.Parameters.AddWithValue("num_serie", item.num_serie);
                            pgCom.Parameters.AddWithValue("colorida", item.colorida);
                            // Both counters start at the previous final count, so the new month
                            // opens with zero usage until the final count is edited.
                            pgCom.Parameters.AddWithValue("contage_ini", item.contagem_final);
                            pgCom.Parameters.AddWithValue("contagem_final", item.contagem_final);
                            pgCom.Parameters.AddWithValue("mes", mes);
                            pgCom.Parameters.AddWithValue("ano", Ano);

                            string Local = "";
                            // Local is trimmed only when it is longer than one character.
                            if (item.local.Length > 1) Local = item.local.Trim();
                            else Local = item.local;

                            pgCom.Parameters.AddWithValue("local", Local);
                            pgCom.Parameters.AddWithValue("setor", item.setor);
                            pgCom.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    e_email.EnviaErro("OutSorcePrint - LancarProximoMes()", ex.ToString());
                    MessageBox.Show(ex.Message);
                }                        
            }
            // The confirmation is shown once the loop ends, whatever happened to individual rows.
            MessageBox.Show("Lançado!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// One button serves two purposes by tag: "CA" in edit mode cancels the edit, "EA" in
        /// browse mode deletes the selected header, and "ED" does nothing.
        /// </summary>
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("CA"))
            {
                Habilitar(false);
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                ExcluirPedido();
            }
        }

        /// <summary>
        /// Deletes the selected header and all its printer rows after a confirmation, then removes
        /// it from the bound list.
        /// </summary>
        async private void ExcluirPedido()
        {
            var item = GridCliente.SelectedItem as ClassOutsourcing;
            if (item == null) return;

            MessageBoxResult result = MessageBox.Show("Deseja realmente excluir esse cliente e todos os seus registros associados? Após excluir não é possível recuperar!", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // Printer rows are deleted first, and the header is deleted only if that
                    // succeeds. The int id is written into the SQL text.
                    if (await SQL.ExcSql(SharedVariables.apps.StrConn, "delete from outsourcing_impressoras where id_outsourcing_cli='" + item.id.ToString() + "';"))
                    {
                        if (await SQL.ExcSql(SharedVariables.apps.StrConn, "delete from outsourcing_clifor where id='" + item.id.ToString() + "';"))
                        {
                            sPedido.ListOutPedido.Remove(item);
                            GridCliente.Items.Refresh();
                            // When the last header goes, edit and delete are switched off and the
                            // form is cleared, since nothing is left to select.
                            if (sPedido.ListOutPedido.Count == 0)
                            {
                                imgEditar.Tag = "D";
                                imgCancelar.Tag = "ED";
                                LimparPedido();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds and previews the FastReport outsourcing report for the selected client from the
        /// loaded printers and group totals.
        /// </summary>
        async private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            string Domian = AppDomain.CurrentDomain.BaseDirectory;
            FastReport.Report report = new FastReport.Report();
            var item = GridCliente.SelectedItem as ClassOutsourcing;
            if (item == null)
            {
                MessageBox.Show("Selecione um cliente para poder visualizar o relatório!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (sPedido.ListOutImpress == null || sPedido.ListOutImpress.Count == 0)
            {
                MessageBox.Show("Selecione um cliente para poder visualizar o relatório!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Starts refreshing sPedido.ListTotais for the selected client and filter period; this
            // call is async void.
            RecalculaTotais();
            // Group totals are written onto the first row of each run of consecutive rows with the
            // same id_grupo, and the franchise and total fields of the rest of that run are set to
            // 0, so each group's amounts print once. Groups 5,5,7 give totals on rows 1 and 3 and
            // zeros on row 2.
            int id_grupo = 0;
            foreach (var im in sPedido.ListOutImpress)
            {
                if(id_grupo != im.id_grupo)
                {
                    id_grupo = im.id_grupo;
                    foreach (var total in sPedido.ListTotais.Where(x => x.id_grupo == im.id_grupo))
                    {
                        im.utilizado = total.utilizado;
                        im.excedido = total.excedido;
                        im.total_ex = total.total_ex;
                        im.total_pagar = total.total_pagar;
                    }
                }
                else
                {
                    im.vlr_ex_imp = 0;
                    im.qtd_franq = 0;
                    im.vlr_franquia = 0;
                    im.utilizado = 0;
                    im.excedido = 0;
                    im.total_ex = 0;
                    im.total_pagar = 0;
                }
            }

            // The report layout is loaded from Relatorios\rlOutsourcing.frx under the
            // application's base directory.
            report.Load(Domian + @"\Relatorios\rlOutsourcing.frx");

            List<ClassOutsourcingImp> ListColor = new List<ClassOutsourcingImp>();
            List<ClassTotais> ListTotal = new List<ClassTotais>();
            ListColor = sPedido.ListOutImpress.ToList();
            ListTotal = sPedido.ListTotais.ToList();
            // The report reads printers as data source "pb" and group totals as "t", from copies
            // of the lists.
            report.RegisterData(ListColor, "pb");
            report.RegisterData(ListTotal, "t");
            report.SetParameterValue("razaosocial", item.razaosocial);

            report.SetParameterValue("color_qtd_franq", item.color_qtd_franq);
            report.SetParameterValue("color_vlr_franquia", item.color_vlr_franquia);
            report.SetParameterValue("color_vlr_ex_imp", item.color_vlr_ex_imp);

            // The grand total is the sum of total_pagar over all groups, and 0 when there are no
            // totals.
            decimal total_geral = 0;
            if (sPedido.ListTotais != null)
                total_geral = sPedido.ListTotais.Sum(x => x.total_pagar);
            report.SetParameterValue("total_geral", total_geral);

            EvreVik.Relatorios.RelatoriosPreview windows = new EvreVik.Relatorios.RelatoriosPreview(report, "Pedido de Outsourcing");
            windows.Owner = Owner;
            windows.Title = "Pedido de Outsourcing";
            if (windows.ShowDialog() == true)
            {
            }

            // After the preview closes, the selected client's printers for the filter month and
            // year are fetched again through sPedido.BuscaProduto; the returned list is not bound
            // here.
            await sPedido.BuscaProduto(SharedVariables.apps.StrConn, item.id, Aux.StringToInt(cbxMes.Text.Substring(0, 2)), Aux.StringToInt(cbxAno.Text.Trim()));
        }

        /// <summary>
        /// Enter in the search box reloads the client list.
        /// </summary>
        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
                BuscarInfo();
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscarInfo();
        }

        private void GridCliente_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        private void mnExcluirContrato_Click(object sender, RoutedEventArgs e)
        {
            ExcluirPedido();
        }

        private void GridCliente_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridCliente, e);
        }

        /// <summary>
        /// Loads the chosen header into the form and fetches its printers for the month and year in
        /// the filter combos.
        /// </summary>
        async private void GridCliente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = GridCliente.SelectedItem as ClassOutsourcing;
            if (item == null) return;

            id_clifor = item.id_clifor;
            edtNumID.Text = item.id.ToString();
            edtCliente.Text = item.razaosocial;

            // Totals are refreshed for the newly selected header.
            RecalculaTotais();

            // Clears only the printer fields; group, validity month/year and franchise fields keep
            // their old values until a printer row is selected.
            edtCodProd.Text = "";
            edtNumSerie.Text = "";
            cbxDataBaixa.SelectedDate = null;
            edtDescProd.Text = "";
            edtLocal.Text = "";
            edtSetor.Text = "";
            edtContIni.Text = "";
            edtContFim.Text = "";
            // A selected header makes edit and delete available.
            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";

            // Gera a lista de impressoras
            GridProduto.ItemsSource = await sPedido.BuscaProduto(SharedVariables.apps.StrConn, item.id, Aux.StringToInt(cbxMes.Text.Substring(0, 2)), Aux.StringToInt(cbxAno.Text.Trim()));

            // Selecting the first printer fills the printer form through
            // GridProduto_SelectionChanged.
            if (sPedido.ListOutImpress != null && sPedido.ListOutImpress.Count > 0)
            {
                GridProduto.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Asks sPedido.BuscaTotais for the selected header's group totals in the filter period;
        /// printing later reads them from sPedido.ListTotais. Does nothing when no client is
        /// selected.
        /// </summary>
        async private void RecalculaTotais()
        {
            // Gera os calculos dos totais para cada grupo de impressoras
            var item = GridCliente.SelectedItem as ClassOutsourcing;
            if (item == null) return;
            await sPedido.BuscaTotais(SharedVariables.apps.StrConn, item.id, Aux.StringToInt(cbxMes.Text.Substring(0, 2)), Aux.StringToInt(cbxAno.Text.Trim()));            
        }

        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridProduto, e);
        }

        /// <summary>
        /// Copies the selected printer into the form so EditarProduto and VerificaProduto work on
        /// its values, including its group.
        /// </summary>
        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = GridProduto.SelectedItem as ClassOutsourcingImp;
            if (item == null) return;

            OutsourcingGrupoID = item.id_grupo;
            // Month 1..12 selects index 0..11.
            cbxMesVigente.SelectedIndex = item.mes - 1;
            // The year is matched by text against the validity-year items, which the constructor
            // limits to the current and next year.
            cbxAnoVigente.Text = item.ano.ToString();
            IdProduto = item.id_prod;
            edtCodProd.Text = item.codigo_prod;
            edtNumSerie.Text = item.num_serie;

            // Year 1 means no write-off date, so the date picker is cleared instead of showing
            // that year.
            if (item.data_baixa.Year == 1) cbxDataBaixa.SelectedDate = null;
            else cbxDataBaixa.SelectedDate = item.data_baixa;

            edtDescProd.Text = item.descricao;
            edtLocal.Text = item.local;
            edtSetor.Text = item.setor;
            edtContIni.Text = item.contage_ini.ToString();
            edtContFim.Text = item.contagem_final.ToString();
            edtGrupo.Text = item.desc_grupo;
            // Franchise values are shown as currency strings (C2, C4 for the excess value);
            // Aux.ConverterParaDecimal parses them back when saving.
            edtQtdFranq.Text = string.Format("{0:C2}", item.qtd_franq);
            edtVlrFranq.Text = string.Format("{0:C2}", item.vlr_franquia);
            edtVlrEx.Text = string.Format("{0:C4}", item.vlr_ex_imp);
        }

        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Deletes the selected printer row after confirmation; the list and form change only if
        /// the delete succeeded.
        /// </summary>
        async private void mnExcluir_Click(object sender, RoutedEventArgs e)
        {
            var item = GridProduto.SelectedItem as ClassOutsourcingImp;
            if (item == null) return;

            MessageBoxResult result = MessageBox.Show("Deseja realmente excluir essa impressora? Após excluir não é possível recuperar!", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (await SQL.ExcSql(SharedVariables.apps.StrConn, "delete from outsourcing_impressoras where id ='" + item.id.ToString() + "';"))
                    {
                        sPedido.ListOutImpress.Remove(item);
                        GridProduto.Items.Refresh();
                        LimparProd();
                    }
                    break;
            }
        }

        private void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Closing the month or year filter's context menu reloads the client list.
        /// </summary>
        private void cbxMes_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            BuscarInfo();
        }

        private void cbxAno_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            BuscarInfo();
        }

        /// <summary>
        /// Picks a group for the printer being edited, in edit mode only, through the group window
        /// shown in search mode.
        /// </summary>
        private async void btnAddGrupo_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddGrupo.Tag.Equals("D")) return;

            OutsourcingGrupo windows = new OutsourcingGrupo();
            windows.Owner = Owner;
            windows.gridBotoes.Visibility = Visibility.Hidden;
            windows.gridCampos.Visibility = Visibility.Hidden;
            windows.gridPesquisa.Visibility = Visibility.Visible;
            if (windows.ShowDialog() == true)
            {
                // The chosen group id comes back through SharedVariables.apps.OutsourcingGrupoID.
                OutsourcingGrupoID = SharedVariables.apps.OutsourcingGrupoID;
                await sPedido.BuscaGruposByID(SharedVariables.apps.StrConn, OutsourcingGrupoID);

                // Group name and franchise values fill the read-only group fields; with several
                // rows the last one wins.
                foreach (var item in sPedido.ListOutGrupos)
                {
                    edtGrupo.Text = item.descricao;
                    edtQtdFranq.Text = string.Format("{0:C2}", item.qtd_franq);
                    edtVlrFranq.Text = string.Format("{0:C2}", item.vlr_franquia);
                    edtVlrEx.Text = string.Format("{0:C2}", item.vlr_ex_imp);
                }
            }
            else
            {
                // Cancelling while adding a new printer drops any earlier group, so
                // VerificaProduto will ask for one.
                if (InsertOuEditProd.Equals("I")) OutsourcingGrupoID = 0;
            }
        }
        /// <summary>
        /// Marks every printer of the selected client in the filter month and year as written off,
        /// using the database's current date.
        /// </summary>
        async private void mnBaixar_Click(object sender, RoutedEventArgs e)
        {
            var cli = GridCliente.SelectedItem as ClassOutsourcing;
            if (cli == null) return;
            MessageBoxResult result = MessageBox.Show("Deseja realmente finalizar esse mês definindo uma data de baixa?", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // Month and year come from the filter combos, with the month read from the
                    // first two characters of cbxMes's text.
                    if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update outsourcing_impressoras set data_baixa= date(now()) where id_outsourcing_cli ='" + cli.id.ToString() + "' and mes ='" + Aux.StringToInt(cbxMes.Text.Substring(0, 2)).ToString() + "' and ano ='" + Aux.StringToInt(cbxAno.Text.Trim()).ToString() + "';"))
                    {
                        // The in-memory rows get today's local date, matching the database update
                        // without a reload.
                        foreach (var item in sPedido.ListOutImpress)
                        {
                            item.data_baixa = DateTime.Now.Date;
                        }
                        GridProduto.Items.Refresh();
                        LimparProd();
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens the group window for maintenance with its search area hidden. It then resets
        /// OutsourcingGrupoID to 0 whatever the result, so the printer needs a group picked again
        /// before it can be saved.
        /// </summary>
        private void btnBuscaGrupo_Click(object sender, RoutedEventArgs e)
        {
            OutsourcingGrupo windows = new OutsourcingGrupo();
            windows.Owner = Owner;
            windows.gridPesquisa.Visibility = Visibility.Hidden;
            if (windows.ShowDialog() == true)
            {
            }
            OutsourcingGrupoID = 0;
        }

        /// <summary>
        /// Counter boxes accept only integer keys, matching the StringToInt conversion used when
        /// saving.
        /// </summary>
        private void edtContIni_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosInteiros(e);
        }

        private void edtContFim_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosInteiros(e);
        }
    }
}
