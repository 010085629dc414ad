/*
 * Dialog that lists service codes in a grid, filters them by search text, and lets the user pick
 * one or toggle its preferred flag. A pick stores the row id in SharedVariables.apps.id_servico
 * and closes with DialogResult true, while cancel stores 0 and closes with false. A preferred-flag
 * toggle is saved through the web service when SharedVariables.apps.VersaoWeb is set, and
 * otherwise by a direct SQL update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using ViewModel;

namespace EvreVik.NFSe
{
    /// <summary>
    /// Interaction logic for BuscaServicos.xaml
    /// </summary>
    public partial class BuscaServicos : Window
    {
        ClassUpdate sql = new ClassUpdate();
        App app = System.Windows.Application.Current as App;
        EvreVik.classWebServiceRestFull.classWebServicos wServ = new EvreVik.classWebServiceRestFull.classWebServicos();
        SelectCodigosServicos s_CodigosServ = new SelectCodigosServicos();
        public BuscaServicos()
        {
            InitializeComponent();
            // An empty search loads the full list on open; because the load is async void, the
            // constructor returns before the grid is filled.
            PesquisaServicos("");
        }
        async void PesquisaServicos(string Pesquisa)
        {
            GridServicos.ItemsSource = await s_CodigosServ.ListaCodigosServicos(SharedVariables.apps.StrConn, Pesquisa,0);
            GridServicos.Items.Refresh();
        }
        private void edtPesquisar_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Enter starts a search, so other keys let the user keep typing.
            if (e.Key == Key.Return)
            {
                PesquisaServicos(edtPesquisar.Text.Trim());
            }
        }
        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            PesquisaServicos(edtPesquisar.Text.Trim());
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            classCodigosServicos gg = GridServicos.SelectedItem as classCodigosServicos;
            // With no row selected the dialog stays open and id_servico keeps whatever value it
            // had before.
            if (gg == null) return;
            SharedVariables.apps.id_servico = gg.id;
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling sets id_servico to 0 instead of leaving an earlier choice in place.
            SharedVariables.apps.id_servico = 0;
            this.DialogResult = false;
        }

        private void GridServicos_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            classCodigosServicos gg = GridServicos.SelectedItem as classCodigosServicos;
            if (gg == null) return;
            SharedVariables.apps.id_servico = gg.id;
            this.DialogResult = true;

        }

        private void GridServicos_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridServicos, e);
        }

        async private void GridServicos_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a click on an Image whose Tag is non-null counts as a click on the preferred
            // icon; clicks elsewhere in a row change nothing here.
            Boolean HeImagem = false;
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            try
            {
                //verifica se e a imagem da linha para poder setar se e preferencial
                System.Windows.Controls.Image txt = dep as System.Windows.Controls.Image;
                if (txt != null)
                {
                    if (txt.Tag != null) HeImagem = true;
                }
            }
            catch (Exception)
            {
                return;
            }

            // Walks up the visual tree to the enclosing cell; a click that reaches a column header
            // first stops there and is then ignored.
            while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            if (dep == null) return;
            if (dep is DataGridCell && HeImagem)
            {
                DataGridCell cell = dep as DataGridCell;
                classCodigosServicos gg = cell.DataContext as classCodigosServicos;

                // The bound item is flipped first, so both the saved value and the refreshed grid
                // show the new state.
                if (!gg.preferencial)
                {
                    gg.preferencial = true;
                }
                else
                {
                    gg.preferencial = false;
                }
                // The web call gets lowercase text such as "true", while the SQL path writes
                // bool.ToString(), such as True.
                if (SharedVariables.apps.VersaoWeb)
                    await wServ.SetaPreferencial(gg.preferencial.ToString().ToLower(), gg.id.ToString());
                else
                   sql.ExcSql(SharedVariables.apps.StrConn, "update nfs_atividades set preferencial =" + gg.preferencial.ToString() + " where id='" + gg.id.ToString() + "'");

                // Redraws the rows so the icon matches the toggled flag.
                GridServicos.Items.Refresh();
            }
        }
    }
}
