/*
 * Manages the printers tied to one cash register (id_caixa) in the pdv_impressora table: it lists
 * the printers installed on the machine, loads the saved ones, and lets the user add, edit or
 * delete them, or open a settings dialog for the paper size. The image Tag strings work as a
 * shared state machine: each button handler returns at once when its image Tag is "D", and the
 * Cancel Tag picks between leaving the form and deleting the selected row. InsertOuEdit, set by
 * the Add or Edit button, decides whether OK runs Insert or Editar. Resultado becomes true after
 * any change that succeeds and is handed back as DialogResult when the window closes.
 */
using EvreVik.Enumeradores;
using System;
using System.Drawing.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using ViewModel;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Interação lógica para ConfigImpressoraPDV.xaml
    /// </summary>
    public partial class ConfigImpressoraPDV : Window
    {

        App app = Application.Current as App;

        ClassUpdate Update = new ClassUpdate();
        /// <summary>
        /// Shows Postgres errors in Insert and Editar; when MessagemErrosPostgres returns false,
        /// the raw exception text is shown instead.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();



        /// <summary>
        /// Keeps the loaded printer list: Insert and the delete branch change
        /// sImpre.ListImpressoras directly and then only call Items.Refresh, rather than reloading
        /// from the database.
        /// </summary>
        SelectImpressorasPDV sImpre = new SelectImpressorasPDV();
        SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
        SelectConfigGerais sConfig = new SelectConfigGerais();



        int id_caixa = 0;
        /// <summary>
        /// "I" makes OK insert, "E" makes it update, and "" makes OK run neither, though it still
        /// resets the form.
        /// </summary>
        string InsertOuEdit = "";
        /// <summary>
        /// Starts false and is set true by each insert, update, delete or settings dialog that
        /// succeeds; Window_Closing returns it to the caller.
        /// </summary>
        bool Resultado = false;


        public ConfigImpressoraPDV(int id_caixa)
        {
            InitializeComponent();
            this.id_caixa = id_caixa;
            // The settings button stays hidden until myListImpressoras_SelectionChanged sees a row
            // with paper "58" or "80".
            btnConfig.Visibility = Visibility.Hidden;
            // BuscaConfiguracoes and BuscaImpressoras are async void, so they are not awaited and
            // finish after the constructor returns.
            BuscaConfiguracoes();
            BuscaImpressorasInstaladas();
            BuscaImpressoras();
        }


        async void BuscaConfiguracoes()
        {
            // Also stores the configuration rows in the shared SharedList.appl.ListConfigSistema,
            // which btnEditar_Click reads again later.
            SharedList.appl.ListConfigSistema = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
            // Each row overwrites the visibility, so the last row decides it: for example, if the
            // last row is not of the bar/restaurant type, the location group is hidden even when
            // an earlier row was.
            foreach (classConfigSistema cf in SharedList.appl.ListConfigSistema)
            {
                if (cf.tipo_comercio != (int)ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete)
                    gpLocalImpre.Visibility = Visibility.Hidden;
                else
                    gpLocalImpre.Visibility = Visibility.Visible;
            }

        }


        async void BuscaImpressoras()
        {
            myListImpressoras.ItemsSource = await sImpre.BuscaImpressoras(SharedVariables.apps.StrConn, id_caixa);
            // With no saved printers, only Add is enabled; Cancel gets "CD", which matches neither
            // branch of Cancel_Click, so Cancel does nothing.
            if(sImpre.ListImpressoras.Count == 0)
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "D";
                imgCancelar.Tag = "CD";
                imgOk.Tag = "D";
                InsertOuEdit = "";
                gridConfig.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Fills the combo with the names of the installed Windows printers, so btnOK_Click, which
        /// rejects SelectedIndex -1, only accepts a name from this list.
        /// </summary>
        void BuscaImpressorasInstaladas()
        {
            for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
            {
                string impressora = PrinterSettings.InstalledPrinters[i];
                cbxNameImpr.Items.Add(impressora);
            }
        }


        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
           
            // Tag "D" means the button is disabled; every handler with an image gate returns here
            // without doing anything.
            if(imgAdd.Tag.Equals("D"))
                return;
            chk80mm.IsChecked = false;
            chk58mm.IsChecked = false;
            chkA4mm.IsChecked = false;

            chkCaixa.IsChecked = false;
            chkCozinha.IsChecked = false;

            cbxNameImpr.SelectedIndex = -1;

            imgAdd.Tag = "D";
            imgEditar.Tag = "D";
            // "CA" makes Cancel leave the form, and "I" makes OK insert.
            imgCancelar.Tag = "CA";
            imgOk.Tag = "A";
            InsertOuEdit = "I";
            gridConfig.Visibility = Visibility.Visible;

        }

        private async void btnEditar_Click(object sender, RoutedEventArgs e)
        {


            if (imgEditar.Tag.Equals("D"))
                return;

            
            // Edit needs a selected row; without one it only shows a message and the Tags stay as
            // they were.
            ClassImpressorasPDV item = myListImpressoras.SelectedItem as ClassImpressorasPDV;
            if (item == null)
            {
                MessageBox.Show("Escolha uma impressora na lista para poder editar!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }


            imgAdd.Tag = "D";
            imgEditar.Tag = "D";
            imgCancelar.Tag = "CA";
            imgOk.Tag = "A";
            InsertOuEdit = "E";

            cbxNameImpr.Text = item.nome_impressora;

            // A paper value other than "58", "80" or "A4" leaves the checkboxes as they were
            // before.
            switch (item.tipo_papel)
            {
                case "58":
                    chk80mm.IsChecked = false;
                    chk58mm.IsChecked = true;
                    chkA4mm.IsChecked = false;
                    break;
                case "80":
                    chk80mm.IsChecked = true;
                    chk58mm.IsChecked = false;
                    chkA4mm.IsChecked = false;
                    break;
                case "A4":
                    chk80mm.IsChecked = false;
                    chk58mm.IsChecked = false;
                    chkA4mm.IsChecked = true;
                    break;
            }


            // An unknown or empty location is shown as the cash-register location ("CX").
            switch (item.local_impressora)
            {
                case "CX":
                    chkCaixa.IsChecked = true;
                    chkCozinha.IsChecked = false;
                    break;
                case "CZ":
                    chkCaixa.IsChecked = false;
                    chkCozinha.IsChecked = true;
                    break;
                default:
                    chkCaixa.IsChecked = true;
                    chkCozinha.IsChecked = false;
                    break;
            }

            // This can only hide the location group, never show it; otherwise the visibility comes
            // from BuscaConfiguracoes.
            foreach (classConfigSistema cf in SharedList.appl.ListConfigSistema)
            {
                if (cf.tipo_comercio != (int)ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete)
                {
                    gpLocalImpre.Visibility = Visibility.Hidden;
                }
            }


             gridConfig.Visibility = Visibility.Visible;
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;


            // Checks the input in this order: a printer is chosen, then at least one paper size is
            // ticked; each failure keeps the form open.
            if (cbxNameImpr.SelectedIndex == -1) 
            { 
                MessageBox.Show("Escolha uma impressora para poder continuar", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxNameImpr.IsDropDownOpen = true;
                return;
            }


            if(chk58mm.IsChecked == false && chk80mm.IsChecked == false && chkA4mm.IsChecked == false)
            {
                MessageBox.Show("Escolha do tipo de papel é obrigatória!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (InsertOuEdit.Equals("I"))
            {
                // When the save fails, the method returns before the Tags are reset, so the user
                // stays in insert or edit mode and can try again.
                if (!(await Insert()))
                    return;
            }
            else if(InsertOuEdit.Equals("E"))
            {
                if (!(Editar()))
                    return;
            }

           
            imgAdd.Tag = "A";
            imgEditar.Tag = "A";
            // "EA" makes the next Cancel press delete the selected row instead of closing the
            // form.
            imgCancelar.Tag = "EA";
            imgOk.Tag = "D";
            InsertOuEdit = "";
            gridConfig.Visibility = Visibility.Hidden;

        }


        async Task<bool> Insert()
        {
            // When more than one size is ticked, the last check wins, so A4 beats 80 and 80 beats
            // 58: with 58 and 80 both ticked, "80" is stored.
            string tipo_papel = "";
            if(chk58mm.IsChecked == true)
                tipo_papel = "58";
            if (chk80mm.IsChecked == true)
                tipo_papel = "80";
            if (chkA4mm.IsChecked == true)
                tipo_papel = "A4";

            // Defaults to "CX"; it becomes "CZ" only when Cozinha is ticked and Caixa is not, and
            // with both ticked the value is "CX".
            string local_impressora = "CX";
            if(chkCaixa.IsChecked == true || chkCozinha.IsChecked == true)
            {
                local_impressora = (chkCaixa.IsChecked == true) ? "CX" : "CZ";
            }



            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();
                    string INSERT = "insert into pdv_impressora (id_caixa, nome_impressora, local_impressora, tipo_papel) values (@id_caixa, @nome_impressora, @local_impressora, @tipo_papel) ";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_caixa", id_caixa);
                        pgCom.Parameters.AddWithValue("nome_impressora", cbxNameImpr.Text.Trim());
                        pgCom.Parameters.AddWithValue("local_impressora", local_impressora);
                        pgCom.Parameters.AddWithValue("tipo_papel", tipo_papel);
                        pgCom.ExecuteNonQuery();

                        // The new row's id is taken from a separate query for the highest id, then
                        // used to build the list entry without reloading.
                        int MaxId = await sImpre.SelectMaxID(SharedVariables.apps.StrConn);
                        sImpre.ListImpressoras.Add(new ClassImpressorasPDV(MaxId, id_caixa, cbxNameImpr.Text.Trim(), local_impressora, tipo_papel));
                        myListImpressoras.Items.Refresh();
                        Resultado = true;
                    }

                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        MessageBox.Show(ex.ToString());
                    }
                    // Any exception from opening the connection, the insert or the id query shows
                    // a message and returns false, and Resultado stays as it was.
                    return false;
                }
                return true;
            }


         

        }

        /// <summary>
        /// Updates the selected row in the database and then changes the same object in place; it
        /// returns false without a message when no row is selected.
        /// </summary>
        bool Editar()
        {
            ClassImpressorasPDV item = myListImpressoras.SelectedItem as ClassImpressorasPDV;
            if (item == null)
                return false;


            // Uses the same last-wins rule as Insert: A4 over 80 over 58.
            string tipo_papel = "";
            if (chk58mm.IsChecked == true)
                tipo_papel = "58";
            if (chk80mm.IsChecked == true)
                tipo_papel = "80";
            if (chkA4mm.IsChecked == true)
                tipo_papel = "A4";


            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    
                    Conex1.Open();
                    string StrUpdate = "update pdv_impressora set nome_impressora =@nome_impressora, local_impressora =@local_impressora, tipo_papel =@tipo_papel WHERE id=@id";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(StrUpdate, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("nome_impressora", cbxNameImpr.Text.Trim());
                        // Unlike Insert, leaving both location boxes unticked stores "CZ" here,
                        // because only Caixa is checked.
                        pgCom.Parameters.AddWithValue("local_impressora", (chkCaixa.IsChecked == true) ? "CX" : "CZ");
                        pgCom.Parameters.AddWithValue("tipo_papel", tipo_papel);
                        pgCom.Parameters.AddWithValue("id", item.id);
                        pgCom.ExecuteNonQuery();
                        // The in-memory item changes only after ExecuteNonQuery succeeds, so when
                        // the update fails the list keeps its old values.
                        item.nome_impressora = cbxNameImpr.Text.Trim();
                        item.local_impressora = (chkCaixa.IsChecked == true) ? "CX" : "CZ";
                        item.tipo_papel = tipo_papel;
                        myListImpressoras.Items.Refresh();
                        Resultado = true;
                    }

                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        MessageBox.Show(ex.ToString());
                    }
                    return false;
                }

                return true;


            }



        }
      

        private async void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // "CA" (set by Add or Edit) leaves the form; "EA" (set by selecting a row or a
            // successful save) deletes; any other Tag does nothing.
            if (imgCancelar.Tag.Equals("CA"))
            {
                imgAdd.Tag = "A";
                if (myListImpressoras.Items.Count > 0)
                    imgEditar.Tag = "A";
                else
                    imgEditar.Tag = "D";
                imgCancelar.Tag = "ED";
                imgOk.Tag = "D";
                InsertOuEdit = "";
                // If a row was selected, clearing it raises myListImpressoras_SelectionChanged,
                // whose null branch then sets the Tags again.
                myListImpressoras.SelectedIndex = -1;
                gridConfig.Visibility = Visibility.Hidden;

            }
            else if (imgCancelar.Tag.Equals("EA"))
            {

                ClassImpressorasPDV item = myListImpressoras.SelectedItem as ClassImpressorasPDV;
                if (item == null)
                {
                    MessageBox.Show("Escolha uma impressora na lista para poder editar!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Configure the message box to be displayed
                MessageBoxResult result = System.Windows.MessageBox.Show("Deseja relamente excluir essa impressora?", "SSL - Info",
                                              MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        
                        string StrExcluir = "";
                        Boolean Resul = false;

                        // The paper-specific settings rows for "80" or "58" are deleted before the
                        // printer row, in a single script; "A4" printers have no such table here.
                        if (item.tipo_papel.Equals("80"))
                            StrExcluir = "delete from pdv_config_impressao80mm where id_impressora ='" + item.id.ToString() + "'; ";
                        else if (item.tipo_papel.Equals("58"))
                            StrExcluir = "delete from pdv_config_impressao58mm where id_impressora ='" + item.id.ToString() + "'; ";

                        StrExcluir = StrExcluir + "delete from pdv_impressora where id ='" + item.id.ToString() + "';";

                        Resul = await Update.ExcSql(SharedVariables.apps.StrConn, StrExcluir);

                        // The row leaves the in-memory list only when ExcSql reports success; on
                        // failure the list stays as it is.
                        if (Resul)
                        {
                            sImpre.ListImpressoras.Remove(item);
                            myListImpressoras.Items.Refresh();
                            // When the last printer is removed, Edit is disabled and the settings
                            // button is hidden, because no row is left to act on.
                            if (sImpre.ListImpressoras.Count == 0)
                            {
                                imgEditar.Tag = "D";
                                imgCancelar.Tag = "ED";
                                btnConfig.Visibility = Visibility.Hidden;
                            }
                            Resultado = true;
                        }


                        break;
                }

            }


        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            ClassImpressorasPDV item = myListImpressoras.SelectedItem as ClassImpressorasPDV;
            if(item == null)
            {
                MessageBox.Show("Escolha uma impressora na lista para poder editar!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The button is shown only for paper "58" or "80", so any other value opens the 80mm
            // dialog.
            if (item.tipo_papel.Equals("58"))
            {
                // The dialog gets this window's Owner, not this window, and a true dialog result
                // counts as a change through Resultado.
                ConfigImpressao58mm imp58 = new ConfigImpressao58mm(item.id) { Owner = this.Owner };
                if (imp58.ShowDialog() == true)
                {
                   Resultado = true;
                }
            }
            else
            {
                ConfigImpressao80mm imp80 = new ConfigImpressao80mm(item.id) { Owner = this.Owner };
                if (imp80.ShowDialog() == true)
                {
                    Resultado = true;
                }
            }

        }

        private void chk58mm_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void chk58mm_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void chk80mm_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void chkA4mm_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void chkA4mm_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs on every selection change, including when code clears the selection or removes the
        /// selected item.
        /// </summary>
        private void myListImpressoras_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClassImpressorasPDV item = myListImpressoras.SelectedItem as ClassImpressorasPDV;
            if (item == null)
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "D";
                imgCancelar.Tag = "ED";
                imgOk.Tag = "D";
                InsertOuEdit = "";
            }
            else
            {
                // Only 58mm and 80mm printers have a settings dialog, so the button appears just
                // for those.
                if (item.tipo_papel.Equals("58") || item.tipo_papel.Equals("80"))
                {
                    btnConfig.Visibility = Visibility.Visible;
                }
                else
                {
                    btnConfig.Visibility = Visibility.Hidden;
                }

                // Selecting a row resets the Tags to browsing, which disables OK, but it leaves
                // InsertOuEdit and the form's visibility as they were.
                imgAdd.Tag = "A";
                imgEditar.Tag = "A";
                imgCancelar.Tag = "EA";
                imgOk.Tag = "D";
                
               
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Gives the caller Resultado; WPF allows setting DialogResult only on a window opened
            // with ShowDialog and throws otherwise.
            this.DialogResult = Resultado;
        }

        
    }
}
