/*
 * Removes a child item from a product structure; ValoresIniciais supplies the structure row id and
 * the parent and child ids. The single-item button first moves the child's own children up to the
 * parent, and falls back to deleting them when that move hits a duplicate key; the delete-all
 * button deletes them outright. Both then remove the link, the child's demand and auxiliary order
 * rows, and the child's produto_cad row when it is in group -1. Resultado records the outcome and
 * becomes DialogResult when the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for CustomDialogEstrutura.xaml
    /// </summary>
    public partial class CustomDialogEstrutura : Window
    {
        private string ID_PAI;
        private string ID_FILHO;
        private App app = Application.Current as App;
        private ClassUpdate Update = new ClassUpdate();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Becomes true only when the final produto_cad delete reports success; Window_Closing
        /// reads it.
        /// </summary>
        private bool Resultado = false;
        private int id_estrutura = 0;

        public CustomDialogEstrutura()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this before a delete button is used; until then the ids are null and
        /// btnDeletarItem_Click returns at once.
        /// </summary>
        public void ValoresIniciais(int id_estrutura, string _ID_PAI, string _ID_FILHO)
        {
            ID_PAI = _ID_PAI;
            ID_FILHO = _ID_FILHO;
            this.id_estrutura = id_estrutura;
        }

        private async void btnDeletarItem_Click(object sender, RoutedEventArgs e)
        {
            if (ID_FILHO == null || ID_PAI == null)
                return;

            if (!Aux.IsInteiro(ID_PAI) || !Aux.IsInteiro(ID_FILHO))
            {
                MessageBox.Show("Selecione um item na estrutura antes de tentar excluir!", "SSL - Info",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                Resultado = false;
                return;
            }
            // Routing rows for this structure row are deleted first, and the result is ignored.
            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pcp_roteiro_producao where id_estrutura ='" + this.id_estrutura.ToString() + "'");

            // Every row whose parent is the removed item gets ID_PAI as its parent, moving those
            // children up one level.
            if (!await Update.ExcSql(SharedVariables.apps.StrConn,
                "update produto_estrutura set id_pai ='" + ID_PAI + "' where id_pai = '" + ID_FILHO + "'"))
            {
                // A duplicate key here means ID_PAI already has one of those children, so
                // DeletarTudo deletes the children's rows instead of moving them.
                if (SharedVariables.apps.ErroGeral.Contains(
                        "duplicate key value violates unique constraint \"produto_estrutura_pkey\"") ||
                    SharedVariables.apps.ErroGeral.Contains("produto_estrutura_idx"))
                {
                    DeletarTudo();
                }
                else
                {
                    Resultado = false;
                }
                return;
            }
            if (!await Update.ExcSql(SharedVariables.apps.StrConn,
                "delete from produto_estrutura where id_pai ='" + ID_PAI + "' and id_prod ='" + ID_FILHO + "'"))
            {
                Resultado = false;
                return;
            }
            // The child's demand and auxiliary order rows are removed without checking the result.
            await Update.ExcSql(SharedVariables.apps.StrConn,
                "delete from produto_demanda where id_prod ='" + ID_FILHO + "'");
            await Update.ExcSql(SharedVariables.apps.StrConn,
                "delete from aux_ordem_pcp where id_prod ='" + ID_FILHO + "'");

            // The id_grupo = '-1' filter limits the product delete to folder rows.
            Resultado = await Update.ExcSql(SharedVariables.apps.StrConn,
                "delete from produto_cad where id_prod ='" + ID_FILHO + "' and id_grupo = '-1'");
            this.Close();
        }

        /// <summary>
        /// Passes Resultado to the caller; any exception from setting DialogResult is ignored.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                this.DialogResult = Resultado;
            }
            catch (Exception)
            {
            }
        }

        private void btnDeletarTudo_Click(object sender, RoutedEventArgs e)
        {
            DeletarTudo();
        }

        /// <summary>
        /// Follows the same sequence as the single-item delete, except the child's own structure
        /// rows are deleted rather than moved. It is async void, so callers do not wait for it.
        /// </summary>
        private async void DeletarTudo()
        {
            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pcp_roteiro_producao where id_estrutura ='" + this.id_estrutura.ToString() + "'");
            if (!await Update.ExcSql(SharedVariables.apps.StrConn,
                "delete from produto_estrutura where id_pai = '" + ID_FILHO + "'"))
            {
                Resultado = false;
                return;
            }
            if (!await Update.ExcSql(SharedVariables.apps.StrConn,
                "delete from produto_estrutura where id_pai ='" + ID_PAI + "' and id_prod ='" + ID_FILHO + "'"))
            {
                Resultado = false;
                return;
            }
            await Update.ExcSql(SharedVariables.apps.StrConn,
                "delete from produto_demanda where id_prod ='" + ID_FILHO + "'");
            await Update.ExcSql(SharedVariables.apps.StrConn,
                "delete from aux_ordem_pcp where id_prod ='" + ID_FILHO + "'");

            Resultado = await Update.ExcSql(SharedVariables.apps.StrConn,
                "delete from produto_cad where id_prod ='" + ID_FILHO + "' and id_grupo = '-1'");
            this.Close();
        }
    }
}
