/*
 * Records the user's choice in SharedVariables.apps.escolha: "NovaNota" from the add button or
 * "UsarExistente" from OK. Either button closes with DialogResult true, so the caller reads
 * escolha after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace EvreVik.Custom_Dialog
{
    /// <summary>
    /// LÛgica interna para pedidoNfeEscolha.xam
    /// </summary>
    public partial class pedidoNfeEscolha : Window
    {
        public pedidoNfeEscolha()
        {
            InitializeComponent();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            SharedVariables.apps.escolha = "NovaNota";
            this.DialogResult = true;

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SharedVariables.apps.escolha = "UsarExistente";
            this.DialogResult = true;
        }
    }

}
