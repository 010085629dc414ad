/*
 * Lets the user move point-of-sale payment methods between an available list and a preferred list,
 * give each preferred method a function key from F1 to F12, and set its primary color and
 * transparency. BuscaOpcoes reloads both lists from the database. ReordenaAtalhos calls it first
 * and then hands free F-keys to available methods that have none. Clicking a preferred item fills
 * the edit panel and sets the shared fields NumeroTecla, id_metodo, strCorPrimaria and
 * strCorSecundaria, which the arrow buttons, color picker, transparency slider and BtnOK_Click
 * then read and change. Closing is cancelled while any preferred method has no key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvreVik.Selects;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Interação lógica para ConfigMetodoPag.xam
    /// </summary>
    public partial class ConfigMetodoPag : Window
    {
        #region Configurar Disparo de Eventos e Classes

        App app = Application.Current as App;
        SelectFinanceiro sDuplicata = new SelectFinanceiro();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        ClassUpdate SQL = new ClassUpdate();
        ObservableCollection<classPdvMetodo> ListMetodoDispo { get; set; }
        ObservableCollection<classPdvMetodo> ListMetodoPref { get; set; }
        #endregion
        #region Variáveis Globais
        /// <summary>
        /// Number of the function key being edited. It starts at 0 and takes the clicked preferred
        /// item's key; after an arrow click it stays within 1..12.
        /// </summary>
        private int NumeroTecla = 0;
        private int id_metodo = 0;
        /// <summary>
        /// Free function-key numbers: filled with 1..12, then the numbers already used by methods
        /// are removed.
        /// </summary>
        private List<int> Atalhos = new List<int>();
        /// <summary>
        /// Assigned to DialogResult when the window is allowed to close.
        /// </summary>
        private bool Resultado = true;
        private bool TrocarCor = false;

        /// <summary>
        /// Pending colors as hex without '#': primary is "FF"+RRGGBB and secondary is alpha hex +
        /// RRGGBB. BtnOK_Click writes colors only when both are non-empty; saving or cancelling
        /// resets them to empty.
        /// </summary>
        private string strCorPrimaria = "";
        private string strCorSecundaria = "";
        #endregion
        public ConfigMetodoPag()
        {
            InitializeComponent();
            // The edit panels stay hidden until a preferred item is clicked.
            GridTrocaValores.Visibility = Visibility.Collapsed;
            gridTrocaCor.Visibility = Visibility.Collapsed;
            GridEditaValores.Visibility = Visibility.Collapsed;
            ReordenaAtalhos();
        }
        /// <summary>
        /// Resets Atalhos to 1..12 and awaits BuscaOpcoes, which removes the preferred keys. Then
        /// it removes the keys used by available methods and gives each remaining number to the
        /// next keyless available method. Example: preferred F1 and F2, available F3, and two
        /// keyless methods, which receive F4 and F5. Only the in-memory objects change; nothing is
        /// saved here.
        /// </summary>
        private async void ReordenaAtalhos()
        {
            Atalhos.Clear();

            for (int a = 1; a < 13; a++)
            {
                Atalhos.Add(a);
            }
            await BuscaOpcoes();

            // An empty tecla_atalho means no key; "F3" becomes 3 after removing the "F".
            foreach (classPdvMetodo c in ListMetodoDispo.Where(x => !x.tecla_atalho.Equals("")))
            {
                int number = Aux.StringToInt(c.tecla_atalho.Replace("F", ""));
                Atalhos.Remove(number);
            }
            foreach (int valores in Atalhos)
            {
                setTecla("F" + valores.ToString());
            }
        }
        private void setTecla(string tecla)
        {
            // The break gives the key to only the first keyless method, so each call assigns at
            // most one key.
            foreach (classPdvMetodo c in ListMetodoDispo.Where(x => x.tecla_atalho.Equals("")))
            {
                c.tecla_atalho = tecla;
                break;
            }
        }
        #region Busca Informações
        /// <summary>
        /// Loads available (false) and preferred (true) methods into new collections and rebinds
        /// both lists, so earlier item references no longer belong to them. It also removes the
        /// preferred methods' keys from Atalhos.
        /// </summary>
        private async Task BuscaOpcoes()
        {
            ListMetodoDispo = await sDuplicata.SelectMetodoPagPdv(SharedVariables.apps.StrConn, false);
            ListMetodoPref = await sDuplicata.SelectMetodoPagPdv(SharedVariables.apps.StrConn, true);

            ListOpcaoDisponivel.ItemsSource = ListMetodoDispo;
            ListOpcaoPref.ItemsSource = ListMetodoPref;

            Int32 valor = -1;
            foreach (classPdvMetodo c in ListMetodoPref)
            {
                valor = Aux.StringToInt(c.tecla_atalho.Replace("F", ""));
                Atalhos.Remove(valor);
            }
        }
        #endregion
        #region Ações de Click
        /// <summary>
        /// Marks the selected available method as preferred.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            classPdvMetodo selected = ListOpcaoDisponivel.SelectedItem as classPdvMetodo;
            if (selected == null)
            {
                MessageBox.Show("Selecione um item na lista de Opções disponível para poder adicionar!", "Nortex - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                AlteraOpcao(selected.id_metodo, true);
            }
        }
        /// <summary>
        /// Moves the selected preferred method back to the available list.
        /// </summary>
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            classPdvMetodo selected = ListOpcaoPref.SelectedItem as classPdvMetodo;
            if (selected == null)
            {
                MessageBox.Show("Selecione um item na lista de Opções em uso para poder remover!", "Nortex - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                AlteraOpcao(selected.id_metodo, false);
            }
        }
        /// <summary>
        /// Writes the preferencial flag; bool.ToString gives "True" or "False". It then reloads
        /// through BuscaOpcoes only, so Atalhos is not reset to 1..12 here.
        /// </summary>
        private async void AlteraOpcao(Int32 id, Boolean opcao)
        {
            await SQL.ExcSql(SharedVariables.apps.StrConn, "update aux_metodpag set preferencial = " + opcao.ToString() + " where id_metodo='" + id.ToString() + "';");
            await BuscaOpcoes();
        }
        #endregion
        #region Eventos Ações de Click

        /// <summary>
        /// Keeps a single selecionado flag among the available items; Items.Refresh makes the
        /// templates redraw with the new flag.
        /// </summary>
        private void ItemDispo_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = (ListViewItem)sender;
            classPdvMetodo conteudo = (classPdvMetodo)item.DataContext;
            foreach (classPdvMetodo c in ListMetodoDispo)
                c.selecionado = false;
            conteudo.selecionado = true;
            ListOpcaoDisponivel.SelectedItem = conteudo;
            ListOpcaoDisponivel.Items.Refresh();
            btnAdd.IsEnabled = true;
        }
        /// <summary>
        /// Fills the edit panel from the clicked preferred method. user_cor_prim is read as
        /// "#AARRGGBB" with red at chars 3-4, green at 5-6 and blue at 7-8, and the alpha comes
        /// from chars 1-2 of user_canal_alfa. Example: "#FF1E90FF" gives R=30, G=144, B=255.
        /// </summary>
        private void ItemPref_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Byte convers = 0;
            Byte RED = 0;
            Byte GREEN = 0;
            Byte BLUE = 0;
            ListViewItem item = (ListViewItem)sender;
            classPdvMetodo conteudo = (classPdvMetodo)item.DataContext;
            foreach (classPdvMetodo c in ListMetodoPref)
                c.selecionado = false;
            conteudo.selecionado = true;
            id_metodo = conteudo.id_metodo;
            ListOpcaoPref.SelectedItem = conteudo;
            strCorPrimaria = conteudo.user_cor_prim.Replace("#", "");
            strCorSecundaria = conteudo.user_canal_alfa.Replace("#", "");
            ListOpcaoPref.Items.Refresh();

            // Convert.ToInt32 with base 16 accepts the "0x" prefix; Substring throws if the string
            // is shorter than 9 characters.
            String strHex = "0x" + conteudo.user_cor_prim.Substring(3, 2);
            RED = Convert.ToByte(Convert.ToInt32(strHex, 16));
            strHex = "0x" + conteudo.user_cor_prim.Substring(5, 2);
            GREEN = Convert.ToByte(Convert.ToInt32(strHex, 16));
            strHex = "0x" + conteudo.user_cor_prim.Substring(7, 2);
            BLUE = Convert.ToByte(Convert.ToInt32(strHex, 16));
            strHex = "0x" + conteudo.user_canal_alfa.Substring(1, 2);
            convers = Convert.ToByte(Convert.ToInt32(strHex, 16));
            // The slider holds the alpha value 0-255. Setting it can also raise
            // pgrTransp_ValueChanged, which then rewrites strCorSecundaria's alpha.
            pgrTransp.Value = convers;
            PrefCorPrimaria.Background = new SolidColorBrush(Color.FromArgb((Byte)255, RED, GREEN, BLUE));
            txtPrefTecla.Text = conteudo.tecla_atalho;
            NumeroTecla = Aux.StringToInt(conteudo.tecla_atalho.Replace("F", ""));
            // The secondary swatch shows the same RGB at the stored alpha; the primary swatch is
            // fully opaque.
            PrefCorSec.Background = new SolidColorBrush(Color.FromArgb(convers, RED, GREEN, BLUE));
            txtPrecDesc.Text = conteudo.descricao;
            GridTrocaValores.Visibility = Visibility.Visible;
            GridEditaValores.Visibility = Visibility.Visible;
            btnExcluir.IsEnabled = true;
        }
        private void btnUP_Click(object sender, RoutedEventArgs e)
        {
            // Capped at F12.
            NumeroTecla++;
            if (NumeroTecla > 12)
                NumeroTecla = 12;
            txtPrefTecla.Text = "F" + NumeroTecla.ToString();
        }
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            // Kept at F1 or higher.
            NumeroTecla--;
            if (!(NumeroTecla > 0))
                NumeroTecla = 1;
            txtPrefTecla.Text = "F" + NumeroTecla.ToString();
        }
        #endregion
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stops at the first preferred method without a key: it shows a warning and cancels
            // the close.
            foreach (classPdvMetodo c in ListMetodoPref.Where(x => x.tecla_atalho.Equals("")))
            {
                MessageBox.Show("Antes de Sair dessa tela você precisa definir que todos os métodos de pagamento tenham uma tecla de atalho associada. O métodoto de pagamento " +
                    c.descricao.ToUpper() + " não tem uma tecla de atalho associado!", "Nortex - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Cancel = true;
                return;
            }

            DialogResult = Resultado;
        }
        private async void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // NumeroTecla is still 0 when no preferred item was clicked.
            if (NumeroTecla < 1)
            {
                MessageBox.Show("Defina uma tecla de atalho com as setas antes de salvar!", "Nortex - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            string Complemento = "";
            if (!string.IsNullOrEmpty(strCorPrimaria) && !string.IsNullOrEmpty(strCorSecundaria))
            {
                // The alpha is saved as a decimal string: "80" hex becomes "128".
                string strHex = "0x" + strCorSecundaria.Substring(0, 2);
                int convers = Convert.ToInt32(strHex, 16);
                Complemento = ", user_cor_prim = '" + strCorPrimaria + "', user_canal_alfa = '" + convers.ToString() + "' ";
            }
            // Frees this key from any other method first, so each key belongs to one method before
            // it is given to id_metodo.
            await SQL.ExcSql(SharedVariables.apps.StrConn, "update aux_metodpag set tecla_atalho = null where tecla_atalho='F" + NumeroTecla.ToString() + "';");
            // If the update reports failure, the method returns without a message and keeps the
            // pending colors.
            if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update aux_metodpag set tecla_atalho ='F" + NumeroTecla.ToString() + "' " + Complemento + " where id_metodo='" + id_metodo.ToString() + "';"))
            {
                strCorPrimaria = "";
                strCorSecundaria = "";
            }
            else
                return;


            MessageBox.Show("Sua alteração foi salva!", "Nortex - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            GridEditaValores.Visibility = Visibility.Collapsed;
            // Reloads the lists and redistributes the free keys.
            ReordenaAtalhos();

        }

        /// <summary>
        /// Discards the pending colors and reloads from the database.
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            strCorPrimaria = "";
            strCorSecundaria = "";
            GridEditaValores.Visibility = Visibility.Collapsed;
            ReordenaAtalhos();

        }

        private void myColorPicker_Background_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<Color>> e)
        {
            string teste = "#" + myColorPicker.SelectedColor.Value.R.ToString() + myColorPicker.SelectedColor.Value.G.ToString() + myColorPicker.SelectedColor.Value.B.ToString();
        }

        private void btnTrocarCor_Click(object sender, RoutedEventArgs e)
        {
            gridTrocaCor.Visibility = Visibility.Visible;
            // Opens the picker on the current primary swatch color.
            myColorPicker.SelectedColor = ((SolidColorBrush)PrefCorPrimaria.Background).Color;

        }

        /// <summary>
        /// Builds the pending color strings. Example: R=30, G=144, B=255 with the slider at 128
        /// gives "FF1E90FF" and "801E90FF".
        /// </summary>
        private void btnOKCor_Click(object sender, RoutedEventArgs e)
        {
            byte RED = myColorPicker.SelectedColor.Value.R;
            byte GREEN = myColorPicker.SelectedColor.Value.G;
            byte BLUE = myColorPicker.SelectedColor.Value.B;
            int Transp = (int)pgrTransp.Value;
            // X2 pads each byte to two uppercase hex digits, which keeps the fixed offsets used by
            // the parsing code.
            strCorPrimaria = "FF" + RED.ToString("X2") + GREEN.ToString("X2") + BLUE.ToString("X2");
            strCorSecundaria = Transp.ToString("X2") + RED.ToString("X2") + GREEN.ToString("X2") + BLUE.ToString("X2");
            PrefCorPrimaria.Background = new SolidColorBrush(Color.FromArgb((Byte)255, RED, GREEN, BLUE));
            PrefCorSec.Background = new SolidColorBrush(Color.FromArgb((Byte)Transp, RED, GREEN, BLUE));
            TrocarCor = true;
            gridTrocaCor.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs only once a secondary color is pending. It redraws the secondary swatch with the
        /// slider's alpha and replaces the first two hex digits, keeping RRGGBB from offset 2.
        /// Parse errors are ignored.
        /// </summary>
        private void pgrTransp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (!string.IsNullOrEmpty(strCorSecundaria))
                {
                    string strHex = "0x" + strCorSecundaria.Substring(2, 2);
                    Byte RED = Convert.ToByte(Convert.ToInt32(strHex, 16));
                    strHex = "0x" + strCorSecundaria.Substring(4, 2);
                    Byte GREEN = Convert.ToByte(Convert.ToInt32(strHex, 16));
                    strHex = "0x" + strCorSecundaria.Substring(6, 2);
                    Byte BLUE = Convert.ToByte(Convert.ToInt32(strHex, 16));

                    int Transp = (int)pgrTransp.Value;
                    PrefCorSec.Background = new SolidColorBrush(Color.FromArgb((Byte)Transp, RED, GREEN, BLUE));
                    String Complemento = strCorSecundaria.Substring(2, 6);
                    strCorSecundaria = Transp.ToString("X2") + Complemento;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Closes the picker and leaves any pending color strings as they are.
        /// </summary>
        private void btnCanCor_Click(object sender, RoutedEventArgs e)
        {
            TrocarCor = false;
            gridTrocaCor.Visibility = Visibility.Collapsed;
        }
    }
}
