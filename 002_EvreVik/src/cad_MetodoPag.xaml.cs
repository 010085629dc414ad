/*
 * A WPF window that lists payment methods in a grid and lets the user add, rename and delete them,
 * with bank entries routed to a separate dialog. Rows come from SelectFinanceiro.ListaMetodoPag
 * into GridLocal. Writes go through the classWebMetodoPagamento client when
 * SharedVariables.apps.VersaoWeb is set, and straight to PostgreSQL through Npgsql otherwise. The
 * string Tags on the button images act as button states ("A" enabled, "D" disabled, and "CA",
 * "EA", "ED", "CD" for the Cancel/Delete button), and each click handler checks them first.
 * Habilit and InsertOuEdite mark an insert or edit in progress until Ok or Cancel ends it, and
 * AtualizarAoSair becomes the DialogResult on close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Npgsql;
using System.ComponentModel;
using Microsoft.Win32;
using System.Data.OleDb;
using System.Windows.Forms;
using EvreVik.Selects;
using System.Threading.Tasks;
using ToolText = System.Windows.Controls.ToolTip;
using EvreVik.ViewModel;
using EvreVik.classWebServiceRestFull;
using Newtonsoft.Json;
using System.Data.SqlClient;
using ViewModel;



namespace EvreVik {
    /// <summary>
    /// Lógica interna para cad_MetodoPag.xaml
    /// </summary>
    public partial class cad_MetodoPag : Window {
        /// <summary>
        /// True while the text box is open for an insert or edit. While it is set, Restaurar and
        /// the refresh button do nothing, so the user's typing is not replaced by the selected row.
        /// </summary>
        private Boolean Habilit = false;
        /// <summary>
        /// "I" for insert, "E" for edit, empty when idle. btnOk_Click chooses Gravar or Editar from
        /// it and clears it afterwards.
        /// </summary>
        private String InsertOuEdite = "";
        /// <summary>
        /// Set after successful writes and handed to the caller as DialogResult in Window_Closing.
        /// </summary>
        private Boolean AtualizarAoSair = false;
        private ClassUpdate sql = new ClassUpdate();
        private App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Id of the row last copied into the text box by Restaurar. Editar renames this id,
        /// because Restaurar does not run during an edit.
        /// </summary>
        private int id_metodo;
        /// <summary>
        /// "S" makes every list reload pass "S" to ListaMetodoPag, and any other value passes "T".
        /// It is set only through Listar_Banco.
        /// </summary>
        private String ListarBanco = "";
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Its ListMetodoPag list is changed in place by the handlers below, followed by a grid
        /// refresh, instead of always querying again.
        /// </summary>
        private SelectFinanceiro s_Metodos = new SelectFinanceiro();
        private classWebMetodoPagamento wMetodoPag = new classWebMetodoPagamento();

        public cad_MetodoPag() {
            InitializeComponent();
        }


        /// <summary>
        /// Stores the list filter and loads the grid. Being async void, the caller cannot await the
        /// load or see its errors.
        /// </summary>
        public async void Listar_Banco(String Paramentro) {
            ListarBanco = Paramentro;
            await CarregaListaLocais();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e) {
            // "D" is the disabled state, which Habilitado(true) sets, so a second click during an
            // insert or edit is ignored.
            if (imgAdd.Tag.Equals("D")) return;
            Habilit = true;
            InsertOuEdite = "I";
            Habilitado(true);
            TipTitulo.Text = "Novo Cadastro";
            TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";

            // Habilitado(true) has just set Cancel to "ED", which btnExcluirCancelar_Click
            // rejects. Overriding it with "CA" lets the user cancel the new entry.
            imgAdd.Tag = "D";
            imgCancelar.Tag = "CA";
            LimpaCampos();

        }

        private void btnBanco_Click(object sender, RoutedEventArgs e) {
            AddBanco();
        }

        /// <summary>
        /// Opens the bank dialog with this window's owner. Only a true dialog result reloads the
        /// grid, using the same "S"/"T" choice as CarregaListaLocais, and flags a change.
        /// </summary>
        private async void AddBanco() {
            AuxBancoPreferencial BancoPreferencial = new AuxBancoPreferencial() { Owner = this.Owner };
            if (BancoPreferencial.ShowDialog() == true) {
                if (ListarBanco.Equals("S")) {
                    GridLocal.ItemsSource = await s_Metodos.ListaMetodoPag(SharedVariables.apps.StrConn, "S");
                } else {
                    GridLocal.ItemsSource = await s_Metodos.ListaMetodoPag(SharedVariables.apps.StrConn, "T");
                }
                AtualizarAoSair = true;
                // Edit and Delete are re-enabled only when a row is still selected after the
                // reload.
                if (GridLocal.SelectedItem != null) {
                    imgEditar.Tag = "A";
                    imgCancelar.Tag = "EA";
                }
            }
        }

        /// <summary>
        /// Starts renaming the row Restaurar last loaded. The text box keeps that description for
        /// the user to change.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e) {
            if (imgEditar.Tag.Equals("D")) return;
            InsertOuEdite = "E";
            Habilit = true;
            Habilitado(true);
            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";

            // Same override as in btnAdd_Click: Cancel goes from "ED" to "CA" so that it stays
            // clickable.
            imgAdd.Tag = "D";
            imgCancelar.Tag = "CA";
        }

        /// <summary>
        /// Runs the pending insert or edit, then returns to the idle state, reloads and reselects
        /// the row whose description matches the text box. The boolean from Gravar or Editar is not
        /// checked, so the form leaves edit mode either way.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e) {
            if (!Habilit) return;
            if (InsertOuEdite.Equals("I")) {
                await Gravar();
            } else if (InsertOuEdite.Equals("E")) {
                await Editar();
            }
            InsertOuEdite = "";
            Habilit = false;
            Habilitado(false);
            await CarregaListaLocais();
            Restaurar();
            try {
                // The loop never breaks, so when several rows share a description the last one
                // ends selected. The catch covers a null ItemsSource or description.
                foreach (classAuxMetodo drv in GridLocal.ItemsSource) {
                    if (drv.descricao.Equals(edtLocalEspecie.Text.Trim())) {
                        GridLocal.SelectedItem = drv;
                        GridLocal.ScrollIntoView(drv);
                        GridLocal.Focus();
                    }
                }
            }
            catch (Exception ee) {
                System.Windows.MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Acts as Cancel while Habilit is set and as Delete otherwise. "ED" and "CD" are its
        /// disabled states.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e) {
            if (imgCancelar.Tag.Equals("ED") || imgCancelar.Tag.Equals("CD"))
                return;
            // Cancel path: leaves edit mode, puts back the delete tooltip and reloads the selected
            // row into the text box, dropping the typed text.
            if (Habilit) {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Tag = "EA";
                Restaurar();
            } else {
                if (GridLocal.SelectedItem is classAuxMetodo item) {
                    Habilit = false;
                    Habilitado(false);
                    MessageBoxResult result = System.Windows.MessageBox.Show("Deseja apagar este Método de pagamento? \n\n" + item.descricao,
                                                 "PRIRORA - Info", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question);

                    switch (result) {
                        case MessageBoxResult.Yes:
                            // Web mode. A row with a positive codigo_banco is removed from the
                            // local list even when DeletarMetodo returns false.
                            if (SharedVariables.apps.VersaoWeb) {
                                if (await wMetodoPag.DeletarMetodo(item.id_metodo.ToString(), item.codigo_banco)) {
                                    AtualizarAoSair = true;
                                    s_Metodos.ListMetodoPag.Remove(item);

                                }
                                if (Aux.StringToInt(item.codigo_banco) > 0) {
                                    AtualizarAoSair = true;
                                    s_Metodos.ListMetodoPag.Remove(item);
                                }
                            } else {
                                // Local mode deletes the row directly. The list is then updated in
                                // memory, and Edit and Delete are disabled once it is empty.
                                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn)) {
                                    Conex1.Open();
                                    string DELETE = "delete from aux_metodpag where id_metodo ='" + item.id_metodo.ToString() + "'";
                                    using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE, Conex1)) {
                                        try {
                                            pgCom.ExecuteNonQuery();
                                            edtLocalEspecie.Text = "";
                                            s_Metodos.ListMetodoPag.Remove(item);
                                            if (s_Metodos.ListMetodoPag == null || s_Metodos.ListMetodoPag.Count == 0) {
                                                imgCancelar.Tag = "ED";
                                                imgEditar.Tag = "D";
                                            }
                                            AtualizarAoSair = true;
                                        } catch (Exception ex) {
                                            if (await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set metodpag ='3' where metodpag ='" + item.id_metodo.ToString() + "';")) {
                                                if (await sql.ExcSql(SharedVariables.apps.StrConn, "delete from aux_metodpag where id_metodo ='" + item.id_metodo.ToString() + "'")) {
                                                    s_Metodos.ListMetodoPag.Remove(item);
                                                    AtualizarAoSair = true;
                                                } else
                                                    System.Windows.MessageBox.Show(ex.ToString());
                                            } else
                                                System.Windows.MessageBox.Show(ex.ToString());
                                        }
                                    }
                                    // For a bank-backed method, the bank's preferencial flag in
                                    // aux_banco is also set to 'F'. This runs whether or not the
                                    // delete above succeeded.
                                    if (Aux.StringToInt(item.codigo_banco) > 0) {
                                        string UPDATE = "update aux_banco set preferencial = 'F' WHERE codigo_banco ='" + item.codigo_banco + "'";
                                        using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1)) {
                                            try {
                                                pgCom.ExecuteNonQuery();
                                                AtualizarAoSair = true;
                                                s_Metodos.ListMetodoPag.Remove(item);
                                            } catch (Exception ex) {
                                                System.Windows.MessageBox.Show(ex.ToString());
                                            }
                                        }
                                    }
                                }
                            }

                            break;
                        case MessageBoxResult.No:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Ignored during an edit. Otherwise it reloads the grid and reselects the row matching the
        /// text box, like the tail of btnOk_Click.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e) {
            if (Habilit) return;
            await CarregaListaLocais();
            Restaurar();
            try {
                foreach (classAuxMetodo drv in GridLocal.ItemsSource) {
                    if (drv.descricao.Equals(edtLocalEspecie.Text.Trim())) {
                        GridLocal.SelectedItem = drv;
                        GridLocal.ScrollIntoView(drv);
                        GridLocal.Focus();
                    }
                }
            } catch (Exception ee) {
                System.Windows.MessageBox.Show(ee.Message);
            }

        }

        /// <summary>
        /// Returns false with no selected row, an empty description or a bank row. It returns true
        /// after a save attempt, even a failed one, and when the text is sent to the bank dialog.
        /// The "BANCO" check is a case-sensitive substring test, so "Banco" passes through as a
        /// normal name.
        /// </summary>
        private async Task<Boolean> Editar() {
            if (!(GridLocal.SelectedItem is classAuxMetodo item)) return false;
            // Habilit is still true here, so Restaurar returns at once and the typed text survives
            // the reload. `item` still refers to the row selected before it.
            await CarregaListaLocais();
            Restaurar();
            if (edtLocalEspecie.Text.Trim().Contains("BANCO")) {
                System.Windows.MessageBox.Show("Para adicionar um banco você deve escolher a opção \"Adicionar um Banco\"",
                                                    "PRIRORA - Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                AddBanco();
                return true;
            }
            if (edtLocalEspecie.Text.Trim().Equals("")) {
                System.Windows.MessageBox.Show("O Campo Metodo de Pagamento é de preenchimento Obrigatório!",
                                                    "PRIRORA - Campo Obrigatório", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // Example: a row with codigo_banco "341" gives StringToInt 341 > 0, so renaming is
            // refused. Rows saved with "0" give 0 and pass.
            if (Aux.StringToInt(item.codigo_banco) > 0) {
                System.Windows.MessageBox.Show("Não é possível Editar/Trocar o nome de um Banco!",
                                                    "PRIRORA - Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;

            }

            // The web client gets the "uMetodoPag" operation, the trimmed text and the id as a
            // string. Its boolean becomes the change flag.
            if (SharedVariables.apps.VersaoWeb) {
                AtualizarAoSair = await wMetodoPag
                                            .InsertUpdateMetodo("uMetodoPag", edtLocalEspecie.Text.Trim(),
                                                                id_metodo.ToString());
            } else {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn)) {
                    Conex1.Open();
                    // The description is sent as a parameter, while the id is built into the SQL
                    // text.
                    string UPDATE = "update aux_metodpag set descricao = @descricao WHERE id_metodo ='" + id_metodo.ToString() + "'";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1)) {
                        pgCom.Parameters.AddWithValue("descricao", edtLocalEspecie.Text.Trim());
                        try {
                            pgCom.ExecuteNonQuery();
                            AtualizarAoSair = true;
                        } catch (Exception ex) {
                            System.Windows.MessageBox.Show(ex.ToString());
                            AtualizarAoSair = false;
                        }
                    }
                }
            }

            // Renames the cached object so that Items.Refresh shows the new name without another
            // query.
            foreach (classAuxMetodo it in s_Metodos.ListMetodoPag) {
                if (it.id_metodo == id_metodo) {
                    it.descricao = edtLocalEspecie.Text.Trim();
                }
            }
            GridLocal.Items.Refresh();
            // Any failure while reselecting is ignored here.
            try {
                foreach (classAuxMetodo drv in GridLocal.ItemsSource) {
                    if (drv.descricao.Equals(edtLocalEspecie.Text.Trim())) {
                        GridLocal.SelectedItem = drv;
                        GridLocal.ScrollIntoView(drv);
                        GridLocal.Focus();
                    }
                }
            } catch (Exception ex) {
            }
            return true;
        }

        /// <summary>
        /// Checks empty text before the "BANCO" test, so a blank entry never opens the bank dialog.
        /// Returns AtualizarAoSair, which is false when validation or the write fails.
        /// </summary>
        private async Task<bool> Gravar() {
            AtualizarAoSair = false;

            if (edtLocalEspecie.Text.Trim().Equals("")) {
                System.Windows.MessageBox.Show("O Campo Método de pagamento é de preenchimento Obrigatório!",
                                                    "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (edtLocalEspecie.Text.Trim().Contains("BANCO")) {
                System.Windows.MessageBox.Show("Para adicionar um banco você deve escolher a opção \"Adicionar um Banco\"",
                                                    "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                AddBanco();
                return true;
            }
            if (SharedVariables.apps.VersaoWeb) {
                // Inserts use the "iMetodoPag" operation with id "0", and the server assigns the
                // real id.
                AtualizarAoSair = await wMetodoPag.InsertUpdateMetodo("iMetodoPag", edtLocalEspecie.Text.Trim(), "0");

            } else {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn)) {
                    Conex1.Open();
                    string INSERT = "insert into aux_metodpag (descricao) values (@descricao) ";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1)) {
                        pgCom.Parameters.AddWithValue("descricao", edtLocalEspecie.Text.Trim());
                        try {
                            pgCom.ExecuteNonQuery();
                            AtualizarAoSair = true;
                        } catch (Exception ex) {
                            System.Windows.MessageBox.Show(ex.ToString());
                            AtualizarAoSair = false;
                        }
                    }
                }
            }
            // The new row's id is read back as the current maximum id. The cached row is appended
            // whether or not the insert succeeded.
            int maxAge = await s_Metodos.MaxIdMetodoPag(SharedVariables.apps.StrConn);
            // When no cached list exists yet, ListaMetodoPag is called with "T" before the Add.
            if (s_Metodos.ListMetodoPag == null)
                await s_Metodos.ListaMetodoPag(SharedVariables.apps.StrConn, "T");
            // codigo_banco "0" marks the new row as a plain method, so Editar and delete treat it
            // as non-bank.
            s_Metodos.ListMetodoPag.Add(new classAuxMetodo(maxAge, edtLocalEspecie.Text, "0"));
            GridLocal.Items.Refresh();
            return AtualizarAoSair;
        }

        /// <summary>
        /// Always returns true. Every reload in this window comes through here, except the one in
        /// AddBanco.
        /// </summary>
        public async Task<bool> CarregaListaLocais() {
            if (ListarBanco.Equals("S")) {
                GridLocal.ItemsSource = await s_Metodos.ListaMetodoPag(SharedVariables.apps.StrConn, "S");
            } else {
                GridLocal.ItemsSource = await s_Metodos.ListaMetodoPag(SharedVariables.apps.StrConn, "T");
            }
            return true;
        }

        private void GridLocal_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // Mouse-wheel handling for the grid is passed to the shared ViewModel helper.
            global::ViewModel.mouse.PreviewMouseWheel(GridLocal, e);
        }

        private void GridLocal_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Selecting a row loads it into the text box, unless an insert or edit is in progress.
            Restaurar();
        }

        /// <summary>
        /// In edit mode only Ok stays enabled and Cancel becomes "ED". btnAdd_Click and
        /// btnEditar_Click then set Cancel to "CA" so that cancelling works. Leaving edit mode
        /// enables every button except Ok.
        /// </summary>
        private void Habilitado(Boolean SimNao) {
            global::ViewModel.Util.TrocaCor(edtLocalEspecie, SimNao);
            edtLocalEspecie.IsReadOnly = !SimNao;

            if (SimNao) {
                imgAdd.Tag = "D";
                imgBanco.Tag = "D";
                imgEditar.Tag = "D";

                imgOk.Tag = "A";
                imgCancelar.Tag = "ED";

                imgAtualizar.Tag = "D";
            } else {
                imgAdd.Tag = "A";
                imgBanco.Tag = "A";
                imgEditar.Tag = "A";

                imgOk.Tag = "D";
                imgCancelar.Tag = "EA";

                imgAtualizar.Tag = "A";
            }
        }

        private void LimpaCampos() {
            edtLocalEspecie.Text = "";
        }

        /// <summary>
        /// Copies the selected row into id_metodo and the text box and enables Edit and Delete. It
        /// does nothing while editing or when no classAuxMetodo is selected.
        /// </summary>
        private void Restaurar() {
            if (Habilit) return;
            if (!(GridLocal.SelectedItem is classAuxMetodo item)) return;
            id_metodo = item.id_metodo;
            edtLocalEspecie.Text = item.descricao;
            TipTilCancelar.Text = "Apagar um registro";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";
        }



        private void Window_Closing(object sender, CancelEventArgs e) {
            // WPF allows setting DialogResult only on a window opened with ShowDialog, so the
            // caller must open it that way.
            DialogResult = AtualizarAoSair;
        }
    }
}
