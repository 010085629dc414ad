/*
 * Shows a dialog that either adds a product to a production order's demand list or changes the
 * quantity of a product already on it, and posts stock movements for the change. The caller must
 * call TipoEditOuInsert before ShowDialog to set the mode, the order and, when editing, the demand
 * line. In insert mode the user picks a product through Tabela_Produto, which leaves its selection
 * in app.Produto. The duplicate check goes to a web service or straight to PostgreSQL, depending
 * on SharedVariables.apps.VersaoWeb. OK then writes the demand row, posts the movements through
 * InsertEstoqueMovimentos and leaves the product id in SharedVariables.apps.id_produto.
 */
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Windows;
using System.Windows.Controls;
using ViewModel;

namespace EvreVik.Custom_Dialog
{
    public partial class IncluiEditaNovoProduto : Window
    {
        /// <summary>
        /// Read only in btnProcurar_Click, where app.Produto holds the product picked in the search
        /// dialog.
        /// </summary>
        private App app = Application.Current as App;
        EvreVik.Email.EnviaEmailSSL e_email = new EvreVik.Email.EnviaEmailSSL();
        /// <summary>
        /// ExcSql returns false when the statement fails, and btnOK_Click then stops before posting
        /// any stock movement.
        /// </summary>
        global::ViewModel.ClassUpdate Update = new ClassUpdate();
        /// <summary>
        /// Holds "I" or "E" as set by TipoEditOuInsert; it stays empty if that method is never
        /// called.
        /// </summary>
        string EditOuInsert = "";
        /// <summary>
        /// Stays 0 until a demand line or a search result fills it.
        /// </summary>
        int id_prod = 0;
        int id_pedido = 0;
        int id_demanda = 0;
        /// <summary>
        /// Passed to InsertEstoqueMovimentos alongside the literal 2. It defaults to 1 and is
        /// replaced by the demand line's or the chosen product's value.
        /// </summary>
        int ax_padrao = 1;
        /// <summary>
        /// Quantity the demand line had when the dialog opened; edit mode uses it to post movements
        /// for the old quantity before the new one.
        /// </summary>
        decimal QdtAtual = 0;
        public IncluiEditaNovoProduto()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Call before ShowDialog. Any Tipo other than "I" or "E" makes OK write nothing and only
        /// close with true. In "E" mode the search button is hidden, so id_prod and ax_padrao stay
        /// as set here, from the demand line.
        /// </summary>
        public void TipoEditOuInsert(string Tipo, int Id_pedido, classDemanda Demanda)
        {
            EditOuInsert = Tipo;
            id_pedido = Id_pedido;
            // Edit mode only unlocks and highlights the quantity, so the product itself cannot be
            // swapped.
            if (EditOuInsert.Equals("E"))
            {
                edtQtd.IsReadOnly = false;
                Util.TrocaCor(edtQtd, true);
                Util.TrocaCor(btnQtd, true);
                this.btnProcurar.Visibility = Visibility.Collapsed;
            }

            // With a null demand the fields keep their defaults, which is the usual insert case.
            if (Demanda != null)
            {
                this.edtCodigo.Text = Demanda.codigo;
                this.edtDesc.Text = Demanda.descricao;
                this.edtQtd.Text = Demanda.qtd.ToString();
                QdtAtual = Demanda.qtd;
                this.txtUnid.Text = Demanda.unidade;
                id_demanda = Demanda.id_demanda;
                id_prod = Demanda.id_prod;
                ax_padrao = Demanda.ax_padrao;
            }
        }

        private async void btnProcurar_Click(object sender, RoutedEventArgs e)
        {
            Tabela_Produto TabelaDeProduto = new Tabela_Produto() { Owner = this.Owner };
            TabelaDeProduto.BuscaApenasMateriaPrima("M");
            TabelaDeProduto.Width = 800;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            bool? resultado = TabelaDeProduto.ShowDialog();
            if (resultado == true)
            {
                // Each item overwrites the previous one, so if app.Produto holds several products
                // the last one wins.
                foreach (var item in app.Produto)
                {
                    id_prod = item.id_prod;
                    this.edtCodigo.Text = item.codigo;
                    this.edtDesc.Text = item.descricao;
                    this.txtUnid.Text = item.unid_uso;
                    ax_padrao = item.ax_padrao;
                }

                // On a duplicate the fields already show the chosen product, but the quantity
                // controls stay uncolored; btnOK_Click repeats this check in insert mode and
                // refuses the same product again.
                if (SharedVariables.apps.VersaoWeb)
                {
                    EvreVik.classWebServiceRestFull.classWebOrdemProducao wOrdem = new EvreVik.classWebServiceRestFull.classWebOrdemProducao();
                    if (await wOrdem.TemItemDemanda(id_pedido.ToString(), id_prod.ToString()) == 1)
                    {
                        MessageBox.Show("Este produto já está na demanda. Um mesmo produto não deve aparecer duas veses na demanda.", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }
                else
                {
                    if (JaTemRegistro("select id_demanda from produto_demanda where id_prod = '" + id_prod.ToString() + "' and id_pedido ='" + id_pedido.ToString() + "'"))
                    {
                        MessageBox.Show("Este produto já está na demanda. Um mesmo produto não deve aparecer duas veses na demanda.", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }
                Util.TrocaCor(edtQtd, true);
                Util.TrocaCor(btnQtd, true);
            }
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Value is nullable, so an empty box counts as no quantity, the same as zero or a
            // negative number.
            if (edtQtd.Value == null || edtQtd.Value <= 0)
            {
                MessageBox.Show("Você deve informar uma quantidade maior que Zerro.", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            EvreVik.sql_Insert.InsertEstoque InsertEstoque = new EvreVik.sql_Insert.InsertEstoque();
            // The check is repeated here because the user may press OK after ignoring the search
            // warning, or without searching at all.
            if (EditOuInsert.Equals("I"))
            {
                if (SharedVariables.apps.VersaoWeb)
                {
                    EvreVik.classWebServiceRestFull.classWebOrdemProducao wOrdem = new EvreVik.classWebServiceRestFull.classWebOrdemProducao();
                    if (await wOrdem.TemItemDemanda(id_pedido.ToString(), id_prod.ToString()) == 1)
                    {
                        MessageBox.Show("Este produto já está na demanda. Um mesmo produto não deve aparecer duas veses na demanda.", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }
                else
                {
                    if (JaTemRegistro("select id_demanda from produto_demanda where id_prod = '" + id_prod.ToString() + "' and id_pedido ='" + id_pedido.ToString() + "'"))
                    {
                        MessageBox.Show("Este produto já está na demanda. Um mesmo produto não deve aparecer duas veses na demanda.", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

                // The quantity is formatted in the current culture and commas become dots, so 12,5
                // is written as '12.5'. If the insert fails, the method returns and the dialog
                // stays open.
                if (!await Update.ExcSql(SharedVariables.apps.StrConn, "insert into produto_demanda (id_pedido, id_prod, qtd) values ('" + id_pedido.ToString() + "','" + id_prod.ToString() + "','" + Convert.ToDouble(edtQtd.Value).ToString().Replace(",", ".") + "');"))
                    return;

                // Two movements of the same quantity: the first with "S" and ax_padrao, the second
                // with "E" and 2.
                await InsertEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", id_prod, edtQtd.Value.Value, ax_padrao, "ORDEM PRODUCAO " + id_pedido.ToString("00000") + " ADICIONA PRODUTO", SharedVariables.apps.id_user, "OP", id_pedido);
                await InsertEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", id_prod, edtQtd.Value.Value, 2, "ORDEM PRODUCAO " + id_pedido.ToString("00000") + " ADICIONA PRODUTO", SharedVariables.apps.id_user, "OP", id_pedido);
            }
            else if (EditOuInsert.Equals("E"))
            {
                // Only the quantity changes, keyed by the demand line's id_demanda.
                if (!await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_demanda set qtd ='" + Convert.ToDouble(edtQtd.Value).ToString().Replace(",", ".") + "' where id_demanda ='" + id_demanda.ToString() + "';"))
                    return;

                // The first pair uses the old quantity with the insert pair's arguments swapped
                // ("S" with 2, then "E" with ax_padrao). The second pair repeats the insert
                // pattern with the new quantity. For example, going from 10 to 15 posts two
                // movements of 10 and then two of 15.
                await InsertEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", id_prod, QdtAtual, 2, "ORDEM PRODUCAO " + id_pedido.ToString("00000") + " ESTORNO", SharedVariables.apps.id_user, "OP", id_pedido);
                await InsertEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", id_prod, QdtAtual, ax_padrao, "ORDEM PRODUCAO " + id_pedido.ToString("00000") + " ADICIONA PRODUTO", SharedVariables.apps.id_user, "OP", id_pedido);
                await InsertEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", id_prod, edtQtd.Value.Value, ax_padrao, "ORDEM PRODUCAO ADICIONA PRODUTO", SharedVariables.apps.id_user, "OP", id_pedido);
                await InsertEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", id_prod, edtQtd.Value.Value, 2, "ORDEM PRODUCAO ADICIONA PRODUTO", SharedVariables.apps.id_user, "OP", id_pedido);
            }

            // Callers read the chosen product from here after the dialog returns true.
            SharedVariables.apps.id_produto = id_prod;
            this.DialogResult = true;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnQtd_Click(object sender, RoutedEventArgs e)
        {
            // Opens the quantity control's pop-up editor.
            edtQtd.IsOpen = true;
        }

        /// <summary>
        /// Runs the query synchronously on its own connection and returns true at the first row
        /// whose id_demanda is greater than 0. The query must return an integer column named
        /// id_demanda, or GetOrdinal fails.
        /// </summary>
        private bool JaTemRegistro(string SQL)
        {
            using (NpgsqlConnection con = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                con.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(SQL, con))
                {
                    NpgsqlDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows == true)
                    {
                        while (dr.Read())
                        {
                            if (dr.GetInt32(dr.GetOrdinal("id_demanda")) > 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
