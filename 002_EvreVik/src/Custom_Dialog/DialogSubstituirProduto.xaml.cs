/*
 * Swaps the product of one production-order demand line for another product and quantity. InfoQtd
 * is called first: it stores the demand id, shows the current product's data, and awaits
 * s_PCP.ListaDemandaOrdem for the order, whose ListDemandaOrdem btnOK_Click later filters.
 * btnSubstitui_Click picks the new product through a Tabela_Produto dialog and prefills the new
 * quantity. btnOK_Click posts four stock movements per matching demand row, then updates
 * produto_demanda.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvreVik.Selects;
using ViewModel;
using EvreVik.Email;
using System.Diagnostics.CodeAnalysis;

namespace EvreVik.Custom_Dialog
{
    /// <summary>
    /// L√≥gica interna para DialogSubstituirProduto.xam
    /// </summary>
    public partial class DialogSubstituirProduto : Window
    {
        SelectsPCP s_PCP = new SelectsPCP();
        ClassUpdate Update = new ClassUpdate();
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        App app = App.Current as App;
        /// <summary>
        /// Id of the product chosen in btnSubstitui_Click. It stays 0 until a product is picked.
        /// </summary>
        int NovoIdSubstituir = 0;
        int id_demanda = 0;

        public DialogSubstituirProduto()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Declared async void, so the caller regains control before ListaDemandaOrdem finishes.
        /// </summary>
        public async void InfoQtd(int IdDemanda, EvreVik.ViewModel.classDemanda Demanda)
        {
            id_demanda = IdDemanda;
            edtCodigo.Text = Demanda.codigo;
            edtDesc.Text = Demanda.descricao;
            edtQtdAtual.Text = Demanda.qtd.ToString();
            txtUniAtual.Text = Demanda.unidade;

            await s_PCP.ListaDemandaOrdem(SharedVariables.apps.StrConn, Demanda.id_pedido);


        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnSubstitui_Click(object sender, RoutedEventArgs e)
        {
            Tabela_Produto tabela = new Tabela_Produto();
            tabela.Owner = this.Owner; //exemplo para abrir acima da tela do owner
            tabela.BuscaApenasMateriaPrima("M");
            tabela.Width = 800;
            tabela.Height = 400;
            tabela.btnOk.Visibility = Visibility.Visible;
            tabela.ResizeMode = ResizeMode.NoResize;
            if (tabela.ShowDialog() == true)
            {
                // Each pass overwrites the same fields, so the last product in app.Produto is the
                // one used.
                foreach (classProduto p in this.app.Produto)
                {
                    NovoIdSubstituir = p.id_prod;
                    edtNovoCodigo.Text = p.codigo;
                    edtNovaDesc.Text = p.descricao;
                    // The comma is swapped for a dot before the invariant parse. For example,
                    // "12,5" becomes 12.5, so the new quantity starts equal to the current one.
                    edtQtdNova.Value = decimal.Parse(edtQtdAtual.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                    txtNovaUnid.Text = p.unid_uso;
                }

                Util.TrocaCor(edtQtdNova, true);
                Util.TrocaCor(btnQtd, true);
            }
        }

        private void btnQtd_Click(object sender, RoutedEventArgs e)
        {
            this.edtQtdNova.IsOpen = true;
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A null or non-positive quantity stops the save before any stock movement is written.
            if (edtQtdNova.Value == null || edtQtdNova.Value <= 0)
            {
                MessageBox.Show("A quantidade n√£o pode ser zero!", "SSL - Campo Obrigat√≥rio", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            //inicio das variaveis subtituirProduto
            string SQL = "";

            EvreVik.sql_Insert.InsertEstoque inEstoque = new EvreVik.sql_Insert.InsertEstoque();
            // For each matching row, the old product gets an "S" movement under 2 and then an "E"
            // under d.ax_padrao. The new product gets the mirror pair, "S" under d.ax_padrao and
            // then "E" under 2.
            foreach (var d in s_PCP.ListDemandaOrdem.Where(x => x.id_demanda == id_demanda))
            {
                // id_pedido is padded to five digits in the history text. For example, 42 becomes
                // "00042".
                await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn,
                       "S", "S", d.id_prod, d.qtd, 2,
                   "ORDEM PRODUCAO " + d.id_pedido.ToString("00000") + " SUBSTITUICAO DE PRODUTO", SharedVariables.apps.id_user, "OP", d.id_pedido);

                await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn,
                    "E", "S", d.id_prod, d.qtd, d.ax_padrao,
                  "ORDEM PRODUCAO " + d.id_pedido.ToString("00000") + " SUBSTITUICAO DE PRODUTO", SharedVariables.apps.id_user, "OP", d.id_pedido);

                await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn,
                    "S", "S", NovoIdSubstituir, edtQtdNova.Value.Value, d.ax_padrao,
                   "ORDEM PRODUCAO " + d.id_pedido.ToString("00000") + " SUBSITITUICAO DE PRODUTO", SharedVariables.apps.id_user, "OP", d.id_pedido);

                await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn,
                    "E", "S", NovoIdSubstituir, edtQtdNova.Value.Value, 2,
                  "ORDEM PRODUCAO " + d.id_pedido.ToString("00000") + " SUBSTITUICAO DE PRODUTO", SharedVariables.apps.id_user, "OP", d.id_pedido);
            }

            // Invariant culture keeps a dot as the decimal separator. For example, 3.5 is written
            // as '3.5'.
            SQL = "update produto_demanda set qtd ='" + edtQtdNova.Value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "', id_prod = '" + NovoIdSubstituir.ToString() + "' where id_demanda ='" + id_demanda.ToString() + "'";

            await Update.ExcSql(SharedVariables.apps.StrConn, SQL);
            // The dialog closes with true once the update call returns, after all movements have
            // been posted.
            this.DialogResult = true;
            return;
        }

    }
}
