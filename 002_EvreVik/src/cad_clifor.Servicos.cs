/*
 * Handles the contact, lookup, role and service actions of the clifor record window, working on
 * the record identified by id_clifor. Every email and service action starts by checking its
 * image's Tag and returns when it is "D"; AtivarDesativarBotoes is the shared switch for the phone
 * and email images. Lookup dialogs are opened modally and exchange values through apps fields,
 * which are set before ShowDialog and read back only on a true result. The context menu writes
 * role letters into the imgnMenu tags, and the mnMenu click handlers turn those letters into
 * updates of the role columns. Services need a saved record: picking one fills the edit fields,
 * and the next pick first stores the pending one through InsertServisoCliente.
 */
#region .

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvreVik.NFSe;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using SharedList;
using SharedVariables;
using ViewModel;
using static System.String;

#endregion

namespace EvreVik
{
    /// <summary>
    ///     Interação lógica para cad_clifor.xam
    /// </summary>
    public partial class cad_clifor : Window
    {
        /// <summary>
        /// Edits the selected email in the cad_email dialog and reloads the grid from the database
        /// only when the dialog returns true.
        /// </summary>
        private async void btnEditarEmail_Click(object sender, RoutedEventArgs e)
        {
            // "D" is the disabled marker set by AtivarDesativarBotoes; the handler does nothing
            // while the edit image carries it.
            if (imgEditarEmail.Tag.Equals("D")) return;
            var item = GridEmail.SelectedItem as classEmail;
            if (GridEmail.SelectedItem == null)
            {
                // With no selection the first row is chosen. On an empty grid, SelectedIndex 0
                // still leaves SelectedItem null, so the next check shows the message.
                GridEmail.SelectedIndex = 0;
                item = GridEmail.SelectedItem as classEmail;
            }

            // This second null check covers the empty grid left by the fallback above.
            if (GridEmail.SelectedItem == null)
            {
                MessageBox.Show("Selecione na tabela um Email para editar!", "SSL - Info", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // The record id and email id are placed in apps, and the item is appended to
            // appl.appclassEmail, before the dialog is created. They are therefore already set
            // when it opens.
            apps.id_clifor = id_clifor;
            apps.id_email = item.id_email;
            appl.appclassEmail.Add(item);
            var CadEmail = new cad_email { Owner = Owner };
            // ShowDialog returns bool?. A cancelled dialog skips the reload, so the grid keeps its
            // current rows.
            if ((bool)CadEmail.ShowDialog())
                GridEmail.ItemsSource = await s_Email.ListaEmail(apps.StrConn, id_clifor);
        }

        /// <summary>
        /// Deletes the selected email after a Yes/No confirmation and then reloads the grid for the
        /// record. The delete goes through the web service when apps.VersaoWeb is set, otherwise
        /// directly through Npgsql.
        /// </summary>
        private async void btnExcluirEmail_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelarEmail.Tag.Equals("D")) return;
            var item = GridEmail.SelectedItem as classEmail;
            if (item == null)
            {
                MessageBox.Show("Selecione na tabela um email para poder excluir!", "SSL - Info", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            var result = MessageBox.Show("Deseja apagar este Email? \r\n" + item.email, "SSL - Info",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // In web mode the result of DeletarEmail is not checked, and the grid reload
                    // below still runs.
                    if (apps.VersaoWeb)
                    {
                        await wEmail.DeletarEmail(item.id_email.ToString());
                    }
                    else
                    {
                        // The local delete uses a parameter for id_email, and the using block
                        // disposes the connection even when the catch runs.
                        using (var Conex1 = new NpgsqlConnection(apps.StrConn))
                        {
                            try
                            {
                                Conex1.Open();
                                var DELETE = "delete from clifor_email where id_email = @id_email";
                                using (var pgCom = new NpgsqlCommand(DELETE, Conex1))
                                {
                                    pgCom.Parameters.AddWithValue("id_email", item.id_email);
                                    pgCom.ExecuteNonQuery();
                                }
                            }
                            catch (Exception ex)
                            {
                                // The error text is first passed to Aux.MessagemErrosPostgres.
                                // When it returns true, nothing more is done with the exception
                                // here.
                                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                {
                                    // A row still referenced through a foreign key cannot be
                                    // deleted. Instead it is marked ativo = 'N', so the email
                                    // stays in the table but is flagged inactive.
                                    if (ex.ToString().Contains("violates foreign key constraint"))
                                    {
                                        await Update.ExcSql(apps.StrConn,
                                            "update clifor_email set ativo = 'N' where id_email ='" +
                                            item.id_email + "';");
                                    }
                                    else
                                    {
                                        email.EnviaErro("cad_clifor btnExcluirEmail_Click()", ex.ToString());
                                        MessageBox.Show(ex.ToString());
                                    }
                                }
                            }
                        }
                    }

                    // The catch never returns, so the reload runs after a delete, after the ativo
                    // fallback and after a reported error alike.
                    GridEmail.ItemsSource = await s_Email.ListaEmail(apps.StrConn, id_clifor);
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Reloads the email grid and then turns the delete image off, both through IsEnabled and
        /// through its "D" tag.
        /// </summary>
        private async void btnAtualizarEmail_Click(object sender, RoutedEventArgs e)
        {
            if (imgAtualizarEmail.Tag.Equals("D")) return;
            GridEmail.ItemsSource = await s_Email.ListaEmail(apps.StrConn, id_clifor);
            // After a refresh nothing is selected on purpose, so delete stays blocked until the
            // Tag is set back to something other than "D".
            imgCancelarEmail.IsEnabled = false;
            imgCancelarEmail.Tag = "D";
        }

        /// <summary>
        /// Sets the Tag markers that the phone and email handlers check. True gives "A" to add,
        /// edit and refresh; false gives "D" to all eight images.
        /// </summary>
        private void AtivarDesativarBotoes(bool Ativar)
        {
            // Even when enabling, both delete images get "D", so delete must be switched on
            // separately.
            if (Ativar)
            {
                imgAddFone.Tag = "A";
                imgEditarFone.Tag = "A";
                imgCancelarFone.Tag = "D";
                imgAtualizarFone.Tag = "A";

                imgAddEmail.Tag = "A";
                imgEditarEmail.Tag = "A";
                imgCancelarEmail.Tag = "D";
                imgAtualizarEmail.Tag = "A";
            }
            else
            {
                imgAddFone.Tag = "D";
                imgEditarFone.Tag = "D";
                imgCancelarFone.Tag = "D";
                imgAtualizarFone.Tag = "D";

                imgAddEmail.Tag = "D";
                imgEditarEmail.Tag = "D";
                imgCancelarEmail.Tag = "D";
                imgAtualizarEmail.Tag = "D";
            }
        }

        /// <summary>
        /// Opens the CFOP search with filters passed through apps and copies the chosen code and
        /// description back. It does nothing unless Habilit is true.
        /// </summary>
        private void btnCFOP_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit) return;
            apps.BuscCFOP = edtCFOPCod.Text;
            // The filters are fixed to "S" for entry/exit, and to "F" for operations outside the
            // state unless changed just below.
            apps.CFOP_ent_saida = "S";
            apps.CFOP_fora_estado = "F";
            // When the record's Sigla equals apps.MeuEstado, the filter becomes "D"; any other
            // state keeps "F".
            if (Sigla.Equals(apps.MeuEstado)) apps.CFOP_fora_estado = "D";

            var w = new BuscaCFOP("") { Owner = Owner };
            // Both branches clear the two filter fields afterwards, so later CFOP searches do not
            // inherit them.
            if ((bool)w.ShowDialog())
            {
                edtCFOPCod.Text = apps.CFOPCod;
                edtCFOPDesc.Text = apps.CFOPDesc;
                // Only the edit box is shortened. A 70-character description shows its first 58
                // characters plus "...", 61 in all, while a 58-character one is shown whole;
                // txtcfop always gets the full text.
                if (apps.CFOPDesc.Length > 58)
                    edtCFOPDesc.Text = apps.CFOPDesc.Substring(0, 58) + "...";
                else
                    edtCFOPDesc.Text = apps.CFOPDesc;
                txtcfop.Text = apps.CFOPDesc;
                apps.CFOP_fora_estado = "";
                apps.CFOP_ent_saida = "";
            }
            else
            {
                apps.CFOP_fora_estado = "";
                apps.CFOP_ent_saida = "";
            }
        }

        /// <summary>
        /// Hands the web address to Process.Start as typed. Only a text that is blank after
        /// trimming is skipped.
        /// </summary>
        private void btnSite_Click(object sender, RoutedEventArgs e)
        {
            if (!edtWWW.Text.Trim().Equals("")) System.Diagnostics.Process.Start(edtWWW.Text);
        }

        /// <summary>
        /// Passes the current id_cnae to the CNAE search through apps and takes back the id and
        /// description only when a choice is confirmed.
        /// </summary>
        private void btnBuscaCNAE_Click(object sender, RoutedEventArgs e)
        {
            apps.id_cnae = id_cnae;
            var w = new BuscaCNAE { Owner = Owner };
            if ((bool)w.ShowDialog())
            {
                id_cnae = apps.id_cnae;
                edtDescCNAE.Text = apps.DescCNAE;
            }
        }

        /// <summary>
        /// Reloads the discount combo after the discount dialog returns true, so entries created
        /// there can be selected.
        /// </summary>
        private async void btnDesconto_Click(object sender, RoutedEventArgs e)
        {
            var Cad_Desconto = new cad_Desconto { Owner = Owner };
            if ((bool)Cad_Desconto.ShowDialog())
                cbxDesconto.ItemsSource = await s_Desconto.ListaDesconto(apps.StrConn);
        }

        /// <summary>
        /// Same pattern for payment terms: a true result from the dialog reloads cbxFormaPg from
        /// the database.
        /// </summary>
        private async void btnPagamento_Click(object sender, RoutedEventArgs e)
        {
            var CadPrazoPagamento = new cadPrazoPagamento { Owner = Owner };
            if ((bool)CadPrazoPagamento.ShowDialog())
                cbxFormaPg.ItemsSource = await s_Prazo.ListaPrazo(apps.StrConn);
        }

        private void cbxUF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Copies the id of the selected payment term into id_Prazo.
        /// </summary>
        private void cbxFormaPg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The one-item list holds only the current SelectedItem, so the loop runs exactly
            // once.
            var selectedItems = new List<object>
            {
                cbxFormaPg.SelectedItem
            };
            foreach (var selecionado in selectedItems)
            {
                var x = (classPrazoPagamento)selecionado;
                // A cleared selection casts to null and leaves id_Prazo at its previous value.
                if (x != null) id_Prazo = x.id;
            }
        }

        /// <summary>
        /// Builds five context-menu entries from TipoDeCadastro, one of "C", "F", "T", "R" or "E".
        /// Entries 1–4 add another role to the selected row, and entry 5 keeps only the current
        /// role. Each imgnMenu Tag gets the role letter its click handler reads. For example, with
        /// "T" the first entry gets "C", and mnMenu1_Click then sets cad_cliente. Any other value
        /// leaves the headers and tags as they were last set.
        /// </summary>
        private void GridClifor_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (TipoDeCadastro.Equals("C"))
            {
                imgnMenu1.Tag = "F";
                mnMenu1.Header = "Duplicar esse cliente como fornecedor";
                imgnMenu2.Tag = "T";
                mnMenu2.Header = "Duplicar esse cliente como transportador";
                imgnMenu3.Tag = "R";
                mnMenu3.Header = "Duplicar esse cliente como representante";
                imgnMenu4.Tag = "E";
                mnMenu4.Header = "Duplicar esse cliente como funcionário";
                imgnMenu5.Tag = "C";
                mnMenu5.Header = "Definir apenas como cliente";
            }
            else if (TipoDeCadastro.Equals("F"))
            {
                imgnMenu1.Tag = "C";
                mnMenu1.Header = "Duplicar esse fornecedor como cliente";
                imgnMenu2.Tag = "T";
                mnMenu2.Header = "Duplicar esse fornecedor como transportador";
                imgnMenu3.Tag = "R";
                mnMenu3.Header = "Duplicar esse fornecedor como representante";
                imgnMenu4.Tag = "E";
                mnMenu4.Header = "Duplicar esse fornecedor como funcionário";
                imgnMenu5.Tag = "F";
                mnMenu5.Header = "Definir apenas como fornecedor";
            }
            else if (TipoDeCadastro.Equals("T"))
            {
                imgnMenu1.Tag = "C";
                mnMenu1.Header = "Duplicar esse transportador como cliente";
                imgnMenu2.Tag = "F";
                mnMenu2.Header = "Duplicar esse transportador como fornecedor";
                imgnMenu3.Tag = "R";
                mnMenu3.Header = "Duplicar esse transportador como representante";
                imgnMenu4.Tag = "E";
                mnMenu4.Header = "Duplicar esse transportador como funcionário";
                imgnMenu5.Tag = "T";
                mnMenu5.Header = "Definir apenas como transportador";
            }
            else if (TipoDeCadastro.Equals("R"))
            {
                imgnMenu1.Tag = "C";
                mnMenu1.Header = "Duplicar esse representante como cliente";
                imgnMenu2.Tag = "F";
                mnMenu2.Header = "Duplicar esse representante como fornecedor";
                imgnMenu3.Tag = "T";
                mnMenu3.Header = "Duplicar esse representante como transportador";
                imgnMenu4.Tag = "E";
                mnMenu4.Header = "Duplicar esse representante como funcionário";
                imgnMenu5.Tag = "R";
                mnMenu5.Header = "Definir apenas como representante";
            }
            else if (TipoDeCadastro.Equals("E"))
            {
                imgnMenu1.Tag = "C";
                mnMenu1.Header = "Duplicar esse funcionário como cliente";
                imgnMenu2.Tag = "F";
                mnMenu2.Header = "Duplicar esse funcionário como fornecedor";
                imgnMenu3.Tag = "T";
                mnMenu3.Header = "Duplicar esse funcionário como transportador";
                imgnMenu4.Tag = "R";
                mnMenu4.Header = "Duplicar esse funcionário como representante";
                imgnMenu5.Tag = "E";
                mnMenu5.Header = "Definir apenas como funcionário";
            }

            // The pet entry is shown only when apps.TipoComercio equals the Pet_Shop value,
            // whatever TipoDeCadastro is.
            mnCadPet.Visibility = apps.TipoComercio == (int)Enumeradores.ClassEnum.tipo_comercio.Pet_Shop ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Adds the role stored in imgnMenu1.Tag to the selected row: "C" sets cad_cliente and "F"
        /// sets cad_fornecedor to 'T'. The other role columns keep their values, and nothing
        /// happens without a selection.
        /// </summary>
        private async void mnMenu1_Click(object sender, RoutedEventArgs e)
        {
            var x = GridClifor.SelectedItem as classListClifor;
            if (x == null) return;
            if (imgnMenu1.Tag.Equals("C"))
                await Update.ExcSql(apps.StrConn, "update clifor set cad_cliente = 'T' where id_clifor ='" +
                                                  x.id_clifor + "'");
            if (imgnMenu1.Tag.Equals("F"))
                await Update.ExcSql(apps.StrConn, "update clifor set cad_fornecedor = 'T' where id_clifor ='" +
                                                  x.id_clifor + "'");
        }

        /// <summary>
        /// Entry 2 reads "T" (cad_transportador) or "F" (cad_fornecedor), the two letters the
        /// context menu can place in imgnMenu2.Tag.
        /// </summary>
        private async void mnMenu2_Click(object sender, RoutedEventArgs e)
        {
            var x = GridClifor.SelectedItem as classListClifor;
            if (x == null) return;
            if (imgnMenu2.Tag.Equals("T"))
                await Update.ExcSql(apps.StrConn,
                    "update clifor set cad_transportador = 'T' where id_clifor ='" + x.id_clifor + "'");
            if (imgnMenu2.Tag.Equals("F"))
                await Update.ExcSql(apps.StrConn, "update clifor set cad_fornecedor = 'T' where id_clifor ='" +
                                                  x.id_clifor + "'");
        }

        /// <summary>
        /// Entry 3 reads "T" (cad_transportador) or "R" (cad_representante), matching the letters
        /// set for imgnMenu3.Tag.
        /// </summary>
        private async void mnMenu3_Click(object sender, RoutedEventArgs e)
        {
            var x = GridClifor.SelectedItem as classListClifor;
            if (x == null) return;
            if (imgnMenu3.Tag.Equals("T"))
                await Update.ExcSql(apps.StrConn,
                    "update clifor set cad_transportador = 'T' where id_clifor ='" + x.id_clifor +
                    "'");
            if (imgnMenu3.Tag.Equals("R"))
                await Update.ExcSql(apps.StrConn,
                    "update clifor set cad_representante = 'T' where id_clifor ='" + x.id_clifor +
                    "'");
        }

        /// <summary>
        /// Entry 4 reads "E" (cad_funcionario) or "R" (cad_representante); "R" appears only when
        /// the record type is "E".
        /// </summary>
        private async void mnMenu4_Click(object sender, RoutedEventArgs e)
        {
            var x = GridClifor.SelectedItem as classListClifor;
            if (x == null) return;
            if (imgnMenu4.Tag.Equals("E"))
                await Update.ExcSql(apps.StrConn,
                    "update clifor set cad_funcionario = 'T' where id_clifor ='" + x.id_clifor +
                    "'");
            if (imgnMenu4.Tag.Equals("R"))
                await Update.ExcSql(apps.StrConn,
                    "update clifor set cad_representante = 'T' where id_clifor ='" + x.id_clifor +
                    "'");
        }

        /// <summary>
        /// Makes the tag's role the row's only role: that column becomes 'T' and the other four
        /// become 'F'. The letters map C→cliente, F→fornecedor, T→transportador, R→representante,
        /// E→funcionario.
        /// </summary>
        private async void mnMenu5_Click(object sender, RoutedEventArgs e)
        {
            var x = GridClifor.SelectedItem as classListClifor;
            if (x == null) return;
            // Each update writes all five flags at once, so the row ends with exactly one role
            // column set to 'T'.
            if (imgnMenu5.Tag.Equals("C"))
                await Update.ExcSql(apps.StrConn,
                    "update clifor set cad_cliente = 'T', cad_fornecedor = 'F', cad_transportador = 'F', cad_representante = 'F', cad_funcionario ='F' where id_clifor ='" +
                    x.id_clifor + "'");
            if (imgnMenu5.Tag.Equals("F"))
                await Update.ExcSql(apps.StrConn,
                    "update clifor set cad_cliente = 'F', cad_fornecedor = 'T', cad_transportador = 'F', cad_representante = 'F', cad_funcionario ='F' where id_clifor ='" +
                    x.id_clifor + "'");
            if (imgnMenu5.Tag.Equals("T"))
                await Update.ExcSql(apps.StrConn,
                    "update clifor set cad_cliente = 'F', cad_fornecedor = 'F', cad_transportador = 'T', cad_representante = 'F', cad_funcionario ='F' where id_clifor ='" +
                    x.id_clifor + "'");
            if (imgnMenu5.Tag.Equals("R"))
                await Update.ExcSql(apps.StrConn,
                    "update clifor set cad_cliente = 'F', cad_fornecedor = 'F', cad_transportador = 'F', cad_representante = 'T', cad_funcionario ='F' where id_clifor ='" +
                    x.id_clifor + "'");
            if (imgnMenu5.Tag.Equals("E"))
                await Update.ExcSql(apps.StrConn,
                    "update clifor set cad_cliente = 'F', cad_fornecedor = 'F', cad_transportador = 'F', cad_representante = 'F', cad_funcionario ='T' where id_clifor ='" +
                    x.id_clifor + "'");
        }

        private void edtRazao_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void edtFantasia_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Replaces every typed apostrophe in the complement field with the prime-like character ʹ,
        /// so the field never keeps an apostrophe.
        /// </summary>
        private void edtComp_KeyUp(object sender, KeyEventArgs e)
        {
            if (edtComp.Text.Contains("'"))
            {
                // Assigning Text resets the caret, so the next line puts it back at the end of the
                // text.
                edtComp.Text = edtComp.Text.Replace("'", "ʹ");
                // A zero-length selection at Text.Length moves the caret there without selecting
                // anything.
                edtComp.Select(edtComp.Text.Length, 0);
                e.Handled = true;
            }
        }

        private void edtBairro_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Picks a service for the record and fills the service edit fields, after first storing
        /// any service still pending from the previous pick.
        /// </summary>
        private async void BtnBuscaServico_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddServ.Tag.Equals("D")) return;
            // "I" in InsertOuEdite means the record is still unsaved and has no id_clifor to link
            // services to.
            if (InsertOuEdite.Equals("I"))
            {
                MessageBox.Show("Para adicionar serviços antes salve seu trabalho!", "SSL - Info", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // "I" here marks the fields as holding a picked but unstored service. If storing it
            // fails, the handler stops and nothing new is picked.
            if (InsertOuEditeServico.Equals("I"))
                if (!await InsertServisoCliente())
                    return;
            // The flag is set before the picker opens and cleared again only on cancel.
            InsertOuEditeServico = "I";
            var windows = new Tabela_Produto { Owner = Owner };
            // The product table is limited to services and shows its OK button, so it can return a
            // choice.
            windows.ApenasServisos();
            windows.btnOk.Visibility = Visibility.Visible;
            windows.ResizeMode = ResizeMode.NoResize;
            // On OK, each product in app.Produto overwrites the same fields, so when several are
            // chosen the last product and its last code win.
            if ((bool)windows.ShowDialog())
            {
                foreach (var p in app.Produto)
                {
                    apps.id_servico = p.id_tipo_servico;
                    // Loads the municipal codes for the product's service type; the loop below
                    // then reads s_CodigosServ.ListCodigosServicos.
                    await s_CodigosServ.ListaCodigosServicos(apps.StrConn, "", p.id_tipo_servico);
                    foreach (var c in s_CodigosServ.ListCodigosServicos)
                    {
                        edtCodServico.Text = c.cod_atv_municipio.ToString();
                        edtDescSevico.Text = p.descricao;
                        edtAlicota.Text = c.alicota.ToString();
                        edtVlrServico.Value = 0;
                        edtVlrDesconto.Value = 0;
                        // Selects the unit whose sigla equals the product's unid_uso; with no
                        // match the combo keeps its current selection.
                        foreach (var u in s_unidU.ListUnidades.Where(x => x.sigla.Equals(p.unid_uso)))
                            cbxUniUso.SelectedItem = u;
                    }
                }
            }
            else
            {
                // On cancel, the pending flag and apps.id_servico are cleared, so the next pick
                // does not try to insert.
                InsertOuEditeServico = "";
                apps.id_servico = 0;
            }
        }


        /// <summary>
        /// Opens the calculator popup of the service value editor.
        /// </summary>
        private void BtnCalcVlrServico_Click(object sender, RoutedEventArgs e)
        {
            edtVlrServico.IsOpen = true;
        }

        /// <summary>
        /// Opens the calculator popup of the discount value editor.
        /// </summary>
        private void BtnCalcVlrDesconto_Click(object sender, RoutedEventArgs e)
        {
            edtVlrDesconto.IsOpen = true;
        }

        /// <summary>
        /// Passes the grid's wheel events to mouse.PreviewMouseWheel together with the grid.
        /// </summary>
        private void GridServico_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridServico, e);
        }

        /// <summary>
        /// Loads the selected service row into the edit fields. A null selection, for example after
        /// the row is removed, leaves the fields unchanged.
        /// </summary>
        private void GridServico_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var a = GridServico.SelectedItem as classServicosCliente;
            if (a == null) return;
            edtCodServico.Text = a.cod_servico.ToString();
            edtDescSevico.Text = a.descricao;
            edtAlicota.Text = a.alicota_iss.ToString();
            edtVlrServico.Value = a.valor_servico;
            edtVlrDesconto.Value = a.valor_desconto;
            // The unit is matched through the combo's Text rather than by selecting a classUnidade
            // item.
            cbxUniUso.Text = a.unidade;
        }

        /// <summary>
        /// Deletes the selected service after a confirmation that shows its code and description.
        /// It removes the row from the in-memory list only when the delete did not fail.
        /// </summary>
        private async void MnExcluirServico_Click(object sender, RoutedEventArgs e)
        {
            if (imgnExcluirServico.Tag.Equals("D")) return;
            var item = GridServico.SelectedItem as classServicosCliente;
            if (item == null) return;
            var result = MessageBox.Show("Deseja apagar este Serviço? \r\n" + item.cod_servico + " - " + item.descricao,
                "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (apps.VersaoWeb)
                    {
                        // In web mode a false result from DeleteServicoCliente returns at once, so
                        // the list and the fields stay unchanged.
                        if (!await wServCliente.DeleteServicoCliente(item.id.ToString())) return;
                    }
                    else
                    {
                        // Locally the row is deleted by its id through a parameter.
                        using (var Conex1 = new NpgsqlConnection(apps.StrConn))
                        {
                            try
                            {
                                Conex1.Open();
                                var DELETE = "delete from clifor_servico where id = @id";
                                using (var pgCom = new NpgsqlCommand(DELETE, Conex1))
                                {
                                    pgCom.Parameters.AddWithValue("id", item.id);
                                    pgCom.ExecuteNonQuery();
                                }
                            }
                            catch (Exception ex)
                            {
                                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                {
                                    email.EnviaErro("cad_clifor btnExcluirEmail_Click()", ex.ToString());
                                    MessageBox.Show(ex.ToString());
                                }

                                // This break leaves the switch case from inside the catch,
                                // skipping the list removal and field clearing below. The using
                                // block still disposes the connection.
                                break;
                            }
                        }
                    }

                    // Only this in-memory list is changed, and Items.Refresh redraws the grid from
                    // it without a database reload.
                    s_ServCLiente.ListServicosCliente.Remove(item);
                    GridServico.Items.Refresh();
                    edtCodServico.Text = "";
                    edtDescSevico.Text = "";
                    edtAlicota.Text = "0";
                    edtVlrServico.Value = 0;
                    edtVlrDesconto.Value = 0;
                    cbxUniUso.SelectedIndex = -1;
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Checks the state, city and unit selections, stores the service on the web or in
        /// PostgreSQL, and then appends a matching row to the in-memory service list. Returns true
        /// only when that whole path completes.
        /// </summary>
        private async Task<bool> InsertServisoCliente()
        {
            var UF = "";
            var UnidUso = "";
            var cod_ibge = 0;
            // Each one-item list wraps a single SelectedItem. An empty selection casts to null and
            // triggers the required-field message.
            var Lista1 = new List<object> { cbxEstado.SelectedItem };
            foreach (var selecionado in Lista1)
            {
                var x = (classAuxEstado)selecionado;
                if (x == null)
                {
                    MessageBox.Show("O Campo Estado é de preenchimento Obrigatório!",
                        "SSL - Campo Obrigatório", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    // On a missing field, the method switches to the tab holding it (0 for state
                    // and city, 2 for unit), opens the drop-down, focuses it and returns false.
                    TabCadastros.SelectedIndex = 0;
                    cbxEstado.IsDropDownOpen = true;
                    cbxEstado.Focus();
                    return false;
                }

                UF = x.sigla;
            }

            Lista1.Clear();

            Lista1.Add(cbxCidades.SelectedItem);
            foreach (var selecionado in Lista1)
            {
                var x = (classCidades)selecionado;
                if (x == null)
                {
                    MessageBox.Show("O Campo Cidade é de preenchimento Obrigatório!",
                        "SSL - Campo Obrigatório", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    TabCadastros.SelectedIndex = 0;
                    cbxCidades.IsDropDownOpen = true;
                    cbxCidades.Focus();
                    return false;
                }

                cod_ibge = x.cod_ibge;
            }

            Lista1.Clear();

            Lista1.Add(cbxUniUso.SelectedItem);
            foreach (var selecionado in Lista1)
            {
                var x = (classUnidade)selecionado;
                if (x == null)
                {
                    MessageBox.Show("A Unidade do Serviço é de preenchimento Obrigatório!",
                        "SSL - Campo Obrigatório", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    TabCadastros.SelectedIndex = 2;
                    cbxUniUso.IsDropDownOpen = true;
                    cbxUniUso.Focus();
                    return false;
                }

                UnidUso = x.sigla;
            }

            // Stays null on the web path, so the id is then looked up afterwards.
            object insertedId = null;
            if (apps.VersaoWeb)
            {
                // The web call receives JSON built by StringJsonServico with "0" as the first
                // argument; a false result aborts before the list is touched.
                if (!await wServCliente.CrudServicoCliente("iServCliente",
                    StringJsonServico("0", UF, cod_ibge.ToString(), UnidUso))) return false;
            }
            else
            {
                // RETURNING id makes ExecuteScalar yield the new row's id.
                var INSERT =
                    "insert into clifor_servico (id_servico, uf, codcidade, alicota_iss, valor_servico, valor_desconto, unidade, id_clifor) values (@id_servico, @uf, @codcidade, @alicota_iss, @valor_servico, @valor_desconto, @unidade, @id_clifor) returning id;";
                using (var Conex1 = new NpgsqlConnection(apps.StrConn))
                {
                    Conex1.Open();
                    using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                        pgCom.Parameters.AddWithValue("id_servico", apps.id_servico);
                        pgCom.Parameters.AddWithValue("uf", UF);
                        pgCom.Parameters.AddWithValue("codcidade", cod_ibge);
                        pgCom.Parameters.AddWithValue("alicota_iss",
                            AuxTelas.ConverterParaDecimal(edtAlicota.Text.Trim()));
                        pgCom.Parameters.AddWithValue("valor_servico",
                            AuxTelas.ConverterParaDecimal(edtVlrServico.Value.ToString()));
                        pgCom.Parameters.AddWithValue("valor_desconto",
                            AuxTelas.ConverterParaDecimal(edtVlrDesconto.Value.ToString()));
                        pgCom.Parameters.AddWithValue("unidade", UnidUso);
                        try
                        {
                            // Any exception from the insert is shown as text and returns false, so
                            // no list row is added.
                            insertedId = pgCom.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                            return false;
                        }
                    }
                }
            }

            // Null editor values become 0 before being read again for the in-memory row, so
            // ConverterParaDecimal receives "0" instead of an empty string.
            if (!edtVlrServico.Value.HasValue) edtVlrServico.Value = 0;
            if (!edtVlrDesconto.Value.HasValue) edtVlrDesconto.Value = 0;
            // The local insert returns the new row's id. On the web path the id is read back as the
            // current maximum id, on the assumption that this row is the latest one inserted.
            var IdServ = insertedId != null && insertedId != DBNull.Value
                ? Convert.ToInt32(insertedId)
                : await s_ServCLiente.SelectMaxID(apps.StrConn);

            // The new row mirrors the stored values. The code comes from edtCodServico through
            // Convert.ToInt32, so an empty or non-numeric code text throws here.
            s_ServCLiente.ListServicosCliente.Add(new classServicosCliente(
                IdServ,
                id_clifor,
                apps.id_servico,
                Convert.ToInt32(edtCodServico.Text.Trim()),
                0,
                edtDescSevico.Text.Trim(),
                cod_ibge,
                UF,
                AuxTelas.ConverterParaDecimal(edtAlicota.Text.Trim()),
                AuxTelas.ConverterParaDecimal(edtVlrServico.Value.ToString()),
                AuxTelas.ConverterParaDecimal(edtVlrDesconto.Value.ToString()),
                UnidUso
            ));
            // Items.Refresh makes the grid show the appended row.
            GridServico.Items.Refresh();
            return true;
        }
    }
}
