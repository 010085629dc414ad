/*
 * Edits the wholesale quantity-discount rows shown in GridAtacado and switches their input fields
 * between editable and read-only. EditarAtacado writes the selected row's quantity, discount and
 * date range to produto_desc_qtd by id. It then copies the same values onto the bound item so the
 * grid shows them without reloading. The cancel button handler uses the Tag of imgCancelDesc as a
 * small state machine with the values "CA", "EA" and "CD". Depending on that state, it either
 * locks the fields and restores their values or puts the selected row into edit mode.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.ViewModel;
using Npgsql;
using SharedVariables;
using Util = ViewModel.Util;

namespace EvreVik
{
    public partial class cad_produto : Window
    {
        async Task<bool> EditarAtacado()
        {
            // UPDATE is declared outside the try block so the catch can include the SQL text in
            // the error e-mail.
            var UPDATE = "";
            // Returns false without touching the database when no row is selected or the selection
            // is not a ClassProdDescQtd.
            if (!(GridAtacado.SelectedItem is ClassProdDescQtd item)) return false;

            UPDATE = $"update produto_desc_qtd set qtd = @qtd, prc_desconto = @prc_desconto, data_ini = @data_ini, " +
                     $"data_fim = @data_fim where id = @id;";

            try
            {
                using var Conex1 = new NpgsqlConnection(apps.StrConn);
                Conex1.Open();
                using (var pgCom = new NpgsqlCommand(UPDATE, Conex1))
                {
                    pgCom.Parameters.AddWithValue("id", item.id);
                    pgCom.Parameters.AddWithValue("qtd", Aux.ConverterParaDecimal(edtQtdAtacado.Text));
                    pgCom.Parameters.AddWithValue("prc_desconto", edtDescAtacado.Value);
                    pgCom.Parameters.AddWithValue("data_ini", cbxAtacadoDtInicial.SelectedDate);
                    pgCom.Parameters.AddWithValue("data_fim", cbxAtacadoDtFinal.SelectedDate);
                    // The affected row count is not checked, so an id that no longer exists still
                    // leads to a return of true.
                    pgCom.ExecuteNonQuery();

                    item.qtd = Aux.ConverterParaDecimal(edtQtdAtacado.Text);
                    item.prc_desconto = edtDescAtacado.Value.Value;
                    item.data_ini = cbxAtacadoDtInicial.SelectedDate.Value;
                    item.data_fim = cbxAtacadoDtFinal.SelectedDate.Value;
                    // Refresh re-reads the items so the grid displays the values just assigned.
                    GridAtacado.Items.Refresh();

                    return true;
                }
            }

            catch (Exception ex)
            {
                // Errors that Aux.MessagemErrosPostgres handles (returning true) are neither
                // e-mailed nor shown again here, and every failure returns false.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    email.EnviaErro("Cadastro de Produto - EditarAtacado()", UPDATE + "\r\n\r\n" + ex);
                    MessageBox.Show(ex.ToString());
                }

                return false;
            }
        }

        private void btnCancelarDesconto_Click(object sender, RoutedEventArgs e)
        {
            // In state "CA" the fields are locked and restored. The Tag moves to "EA" only when
            // the product has discount rows; otherwise it stays "CA".
            if (imgCancelDesc.Tag.Equals("CA"))
            {
                if (string.IsNullOrEmpty(InsertOuEdite))
                {
                    // With no InsertOuEdite mode set, the group shrinks to a height of 321 and its
                    // buttons are hidden.
                    GrupoAtacado.Height = 321;
                    BtnsAtacado.Visibility = Visibility.Hidden;
                }

                DesabilitaCamposAtacado();
                RestauraVlrAtacado();

                if (sProduto.ListProdDescQtd != null && sProduto.ListProdDescQtd.Count > 0)
                    imgCancelDesc.Tag = "EA";
            }
            else if (imgCancelDesc.Tag.Equals("EA"))
            {
                var item = GridAtacado.SelectedItem as ClassProdDescQtd;
                // From "EA", no selection moves the Tag to "CD". A selected row enters edit mode
                // ("E") and the Tag returns to "CA", so the next click cancels.
                if (item == null)
                {
                    imgCancelDesc.Tag = "CD";
                }
                else
                {
                    imgCancelDesc.Tag = "CA";
                    InsertOrEditAtacado = "E";
                    HabilitaAtacado();
                }
            }
        }

        private void DesabilitaCamposAtacado()
        {
            // Clearing InsertOrEditAtacado leaves no insert or edit pending. The grid is
            // re-enabled so another row can be chosen, and imgAddDesc goes back to "A".
            InsertOrEditAtacado = "";

            Util.TrocaCor(cbxAtacadoDtInicial, false);
            Util.TrocaCor(cbxAtacadoDtFinal, false);
            Util.TrocaCor(edtQtdAtacado, false);
            Util.TrocaCor(edtDescAtacado, false);
            Util.TrocaCor(edtVlrVendaAtacado, false);
            Util.TrocaCor(btnCalcDescAtacado, false);
            Util.TrocaCor(btnCalcVlrAtacado, false);

            cbxAtacadoDtInicial.IsEnabled = false;
            cbxAtacadoDtFinal.IsEnabled = false;
            edtQtdAtacado.IsReadOnly = true;
            edtQtdAtacado.IsReadOnly = true;
            edtDescAtacado.IsReadOnly = true;
            edtVlrVendaAtacado.IsReadOnly = true;
            GridAtacado.IsEnabled = true;

            imgAddDesc.Tag = "A";
        }
    }
}
