/*
 * Handles the note form's reference-note workflow, correction letters, cancellation, XML viewing
 * and the environment link. Picking a purpose in cbxTipoFinalidade sets nature, CFOP and freight
 * defaults. For several purposes it opens a search dialog, whose choice comes back through
 * SharedVariables.apps. That choice feeds AddClienteReferenciado (recipient),
 * AdicionaInfoDaNFeReferenciada (save the note, then copy products) and AddChaveReferenciada
 * (record the key), in that order. The menu handlers act on the GridNFe selection, build a
 * per-month folder under the user's Documents, then generate and send an event or open the stored
 * XML. Several handlers run only when an image's Tag holds a given marker.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Npgsql;
using Xceed.Wpf.Toolkit;
using MessageBox = System.Windows.MessageBox;
using ClosedXML.Excel;
using FastReport;
using FastReport.Export.PdfSimple;
namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cadNFe.xaml
    /// </summary>
    public partial class cadNFe : Window
    {
        #region Eventos dos controles
        private async void cbxTipoFinalidade_DropDownClosed(object sender, EventArgs e)
        {
            // Returns while imgAddChave is still null or Habilit is false, so nothing runs before
            // the form is ready or while it is not editable.
            if (imgAddChave == null || !Habilit) return;
            if (cbxTipoFinalidade.SelectedIndex == -1) return;

            // A recipient is required first, because the CFOP choices below depend on id_dest and
            // the reference search filters by id_destinatario.
            if (edtCliente.Text.Equals(""))
            {
                MessageBox.Show("Por Favor selecione um Cliente antes de continuar.", "SSL - Info", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                cbxTipoFinalidade.SelectedIndex = -1;
                edtCliente.Focus();
                return;
            }

            //Pega o Tipo de finalidade em Texto para fazer as comparações
            var TipoNota = cbxTipoFinalidade.Text.Split('-')[0].Trim();

            // The negated chain reduces to an OR, so this branch runs when TipoNota is 2, 4 or 1.1
            // to 1.6, or when the CFOP is 5902, 6902, 5903 or 6903. For example, purpose "3" with
            // CFOP 5902 enters here rather than the "3" branch.
            if (!(!TipoNota.Equals("2") && !TipoNota.Equals("4") && !TipoNota.Equals("1.1") && !TipoNota.Equals("1.2") &&
                !TipoNota.Equals("1.3") && !TipoNota.Equals("1.4") && !TipoNota.Equals("1.5") &&
                !TipoNota.Equals("1.6") && !edtCFOPCod.Text.Trim().Equals("5902") &&
                !edtCFOPCod.Text.Trim().Equals("6902")
                && !edtCFOPCod.Text.Trim().Equals("5903")) || edtCFOPCod.Text.Trim().Equals("6903"))
            {
                    if (Habilit)
                    {
                        string TipoNFe = "SAIDA";

                        // Marks the key-add image with "A" and makes edtPesqChave editable, so a
                        // reference key can be typed or chosen.
                        imgAddChave.Tag = "A";
                        global::ViewModel.Util.TrocaCor(edtPesqChave, true);
                        edtPesqChave.IsReadOnly = false;


                        if (TipoNota.Equals("2"))
                        {
                            cbxTipFrete.SelectedIndex = 5;
                            cbxTipFrete.IsEnabled = false;
                        }

                        // Stays empty unless one of the 1.3 to 1.6 blocks fills it. Only the SAIDA
                        // path of AdicionaInfoDaNFeReferenciada uses it when copying products.
                        string UsarCFOP = "";

                        if (TipoNota.Equals("1.3"))
                        {
                            if (!edtNatOper.Text.ToUpper().Equals("LANÇAMENTO EM DECORRÊNCIA DA EMISSÃO DE CUPOM FISCAL"))
                                edtNatOper.Text = "LANÇAMENTO EM DECORRÊNCIA DA EMISSÃO DE CUPOM FISCAL";
                            // id_dest is 1 when the recipient is in the issuer's state (compare
                            // the entry branch of AddClienteReferenciado), giving the 5xxx code;
                            // otherwise the 6xxx code is used. The same pattern repeats in each
                            // block below.
                            if (id_dest == 1)
                                edtCFOPCod.Text = "5929";
                            else
                                edtCFOPCod.Text = "6929";

                            UsarCFOP = edtCFOPCod.Text.Trim();
                            cbxIndFinal.SelectedIndex = 1;
                            cbxTipFrete.SelectedIndex = 5;
                            cbxTipFrete.IsEnabled = false;
                        }

                        if (TipoNota.Equals("1.4"))
                        {
                            if (!edtNatOper.Text.ToUpper().Equals("RETORNO DE MERC. UTIL. NA INDUSTRIALIZAÇÃO POR ENCOMENDA"))
                                edtNatOper.Text = "RETORNO DE MERC. UTIL. NA INDUSTRIALIZAÇÃO POR ENCOMENDA";
                            if (id_dest == 1)
                                edtCFOPCod.Text = "5902";
                            else
                                edtCFOPCod.Text = "6902";

                            UsarCFOP = edtCFOPCod.Text.Trim();
                            cbxIndFinal.SelectedIndex = 0;
                        }

                        if (TipoNota.Equals("1.5"))
                        {
                            if (!edtNatOper.Text.ToUpper().Equals("RET. DE MERC. NÃO UTIL. NA INDUS. POR ENCOMENDA"))
                                edtNatOper.Text = "RET. DE MERC. NÃO UTIL. NA INDUS. POR ENCOMENDA";
                            if (id_dest == 1)
                                edtCFOPCod.Text = "5903";
                            else
                                edtCFOPCod.Text = "6903";

                            UsarCFOP = edtCFOPCod.Text.Trim();
                            cbxIndFinal.SelectedIndex = 0;
                        }

                        if (TipoNota.Equals("1.6"))
                        {
                            if (!edtNatOper.Text.ToUpper().Equals("COBRANÇA INDUS. COM RET. DE MERC."))
                                edtNatOper.Text = "COBRANÇA INDUS. COM RET. DE MERC.";
                            if (id_dest == 1)
                                edtCFOPCod.Text = "5124";
                            else
                                edtCFOPCod.Text = "6124";

                            UsarCFOP = edtCFOPCod.Text.Trim();
                            cbxIndFinal.SelectedIndex = 0;
                        }


                        // Opens the reference flow only when no key is filled in yet and the
                        // purpose is 1.3 to 1.6. Purpose 1.6 takes the separate product-first path
                        // in the else branch.
                        if (edtPesqChave.Text.Trim().Equals("") && !TipoNota.Equals("1.2")
                            && (TipoNota.Equals("1.3") || TipoNota.Equals("1.4") || TipoNota.Equals("1.5") ||
                                TipoNota.Equals("1.6")))
                        {
                            if (!TipoNota.Equals("1.6"))
                            {
                                MessageBox.Show(
                                    "O tipo de nota fiscal escolhido requer que seja informado uma nota fiscal como referencia. Por favor escolha uma nota fiscal para prosseguir.",
                                    "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);

                                // The dialog reports its choice through SharedVariables.apps
                                // (ChaveNfe, strTipoNFe, id_nfe_referencia, id_clifor), not a
                                // return value. Those values are read after ShowDialog returns
                                // true.
                                var windows = new BuscaNotaFiscal { Owner = Owner };
                                windows.Title = "Busca de Nota Fiscal de Saída";
                                if (TipoNota.Equals("4") || TipoNota.Equals("1.1") ||
                                    TipoNota.Equals("1.4") ||
                                    TipoNota.Equals("1.5") ||
                                    TipoNota.Equals("1.6"))
                                {
                                    // Purposes 1.4 and 1.5 search incoming notes. TipoNFe is
                                    // passed to the dialog and to AddChaveReferenciada, where it
                                    // becomes "E" or "S".
                                    TipoNFe = "ENTRADA";
                                    windows.Title = "Busca de Nota Fiscal de Entrada";
                                }

                                if (TipoNota.Equals("1.3"))
                                {
                                    // For 1.3, 0 is passed in place of the recipient id. Every
                                    // other purpose passes id_destinatario.
                                    windows.TipoNota(TipoNFe, 0);
                                }
                                else
                                {
                                    windows.TipoNota(TipoNFe, id_destinatario);
                                }

                                if (windows.ShowDialog() == true)
                                {
                                    edtPesqChave.Text = SharedVariables.apps.ChaveNfe.Trim();
                                    // For 1.3 the current recipient is kept. The other purposes
                                    // overwrite it with the referenced note's party before the
                                    // products are copied.
                                    if (!TipoNota.Equals("1.3"))
                                        await AddClienteReferenciado(SharedVariables.apps.strTipoNFe);
                                    // AdicionaInfoDaNFeReferenciada saves the note first. If
                                    // saving fails the handler stops here, so no nfe_referenciada
                                    // row is written for an unsaved note.
                                    if (!await AdicionaInfoDaNFeReferenciada(SharedVariables.apps.id_nfe_referencia,
                                        SharedVariables.apps.strTipoNFe, UsarCFOP))
                                        return;
                                    // id_nfe is read after the save above, so a note that was new
                                    // now has its id for the reference row.
                                    await AddChaveReferenciada(id_nfe, SharedVariables.apps.ChaveNfe.Trim(),
                                        SharedVariables.apps.id_clifor, SharedVariables.apps.id_nfe_referencia, TipoNFe);
                                }
                            }
                            else
                            {
                                // For 1.6 the note must exist before products can be attached. A
                                // failed Gravar leaves the handler without touching the grid.
                                if (id_nfe == 0)
                                    if (!await Gravar())
                                        return;

                                // id_nfe is captured before the grid is reloaded and reselected,
                                // then restored before InsertPodutoNFE. That way products go to
                                // the note saved here, whatever the reload leaves in the field.
                                var bckId = id_nfe;
                                await s_NfeCab.ListaNFeCab(StrConn, "", "");
                                GridNFe.ItemsSource = s_NfeCab.ListNFeCab;
                                // Reselects and scrolls to the row with the saved id so the user
                                // sees the note being worked on. If no row matches, the selection
                                // is left as the reload set it.
                                foreach (var drv in s_NfeCab.ListNFeCab)
                                    if (drv.id == bckId)
                                    {
                                        GridNFe.SelectedItem = drv;
                                        GridNFe.ScrollIntoView(drv);
                                        GridNFe.Focus();
                                    }

                                GridNFe.Items.Refresh();

                                MessageBox.Show(
                                    "Escolha os produtos que serão cobrados como serviço, após escolher todos os produtos referencie a nota fiscal de entrada com as mercadorias que serão devolvidas.",
                                    "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                id_nfe = bckId;
                                InsertPodutoNFE();
                            }
                        }

                        // The 1.1 and 1.2 defaults are applied after the reference step and do not
                        // set UsarCFOP.
                        if (TipoNota.Equals("1.1"))
                        {
                            if (!edtNatOper.Text.ToUpper().Equals("GARANTIA"))
                                edtNatOper.Text = "REMESSA EM GARANTIA";
                            if (id_dest == 1)
                                edtCFOPCod.Text = "5949";
                            else
                                edtCFOPCod.Text = "6949";
                        }

                        if (TipoNota.Equals("1.2"))
                        {
                            if (!edtNatOper.Text.ToUpper().Equals("RETORNO DE LOCAÇÃO DE BENS")) edtNatOper.Text = "RETORNO DE LOCAÇÃO DE BENS";
                            if (id_dest == 1)
                                edtCFOPCod.Text = "5949";
                            else
                                edtCFOPCod.Text = "6949";
                        }
                    }
            }
            else if (TipoNota.Equals("3"))
            {
                // Purpose 3 fills the CFOP only when the field is empty, so a code the user typed
                // is kept. Freight is then fixed at index 5 and locked.
                if (edtCFOPCod.Text.Equals(""))
                    if (id_dest == 1)
                        edtCFOPCod.Text = "5949";
                    else
                        edtCFOPCod.Text = "6949";

                cbxTipFrete.SelectedIndex = 5;
                cbxTipFrete.IsEnabled = false;
            }
            else if (cbxTipoFinalidade.SelectedIndex != 1)
            {
                cbxTipFrete.IsEnabled = true;
            }

            // Purposes 4, 1.1 and 1.2 switch imgAddTitulo to the "AD" marker and relabel its
            // button.
            if (TipoNota.Equals("4") || TipoNota.Equals("1.1") || TipoNota.Equals("1.2"))
            {
                imgAddTitulo.Tag = "AD";
                txtBtnAdd.Text = "Add..";
            }
        }

        /// <summary>
        /// Writes one nfe_referenciada row linking the note to the chosen key, party and referenced
        /// note id. TipoNFe "ENTRADA" is stored as "E" and anything else as "S". Single quotes in
        /// the key are doubled and a null key becomes empty. The key list is reloaded only when the
        /// insert succeeds, but the method returns true in every case.
        /// </summary>
        private async Task<bool> AddChaveReferenciada(int id_nfe, string chave, int id_clifor, int id_nfe_ref, string TipoNFe)
        {
            if (TipoNFe.Equals("ENTRADA"))
                TipoNFe = "E";
            else
                TipoNFe = "S";
            if (await Update.ExcSql(SharedVariables.apps.StrConn, "INSERT INTO nfe_referenciada (id_nfe, chave_nfe, id_clifor, id_nfe_ref, tipo_nfe) VALUES ('" + id_nfe.ToString() + "','" + (chave ?? "").Replace("'", "''") + "','" + id_clifor.ToString() + "','" + id_nfe_ref.ToString() + "','" + TipoNFe + "')"))
            {
                myListChaves.ItemsSource =
                    await sAuxNFe.BuscaChavesReferenciadas(SharedVariables.apps.StrConn, id_nfe);
            }

            return true;
        }

        /// <summary>
        /// Copies the referenced note's party into the form's recipient fields and the matching
        /// fields of this class. "SAIDA" reads the outgoing header by id; any other value reads the
        /// incoming note's issuer. Both loops leave the form unchanged when no row is found, and
        /// the last row wins if there are several. The country is always set to Brazil.
        /// </summary>
        private async Task<bool> AddClienteReferenciado(string TipoNFe)
        {

            if (TipoNFe.Equals("SAIDA"))
            {
                await s_NfeRefCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", SharedVariables.apps.id_nfe_referencia.ToString());
                foreach (var c in s_NfeRefCab.ListNFeCab)
                {
                    // A document of 11 characters or fewer counts as an individual. For example,
                    // an 11-digit number gives true and a 14-digit one gives false.
                    SharedVariables.apps.PessoaFisica = (c.dest_cnpj_cpf.Length <= 11);
                    edtCliente.Text = c.dest_razao_social;
                    edtCPFCNPJ.Text = c.dest_cnpj_cpf;
                    edtCidade.Text = c.dest_cidade;
                    edtUF_dest.Text = c.dest_uf;
                    id_destinatario = c.id_destinatario;
                    dest_razao_social = c.dest_razao_social;
                    dest_nome_fantasia = c.dest_nome_fantasia;
                    dest_ie = c.dest_ie;
                    dest_im = c.dest_im;
                    dest_logradouro = c.dest_logradouro;
                    dest_numero = c.dest_numero;
                    dest_complemento = c.dest_complemento;
                    dest_bairro = c.dest_bairro;
                    dest_cep = c.dest_cep;
                    dest_uf = c.dest_uf;
                    dest_ibge = c.dest_ibge;
                    dest_cidade = c.dest_cidade;
                    dest_cpais = (int)sql_Insert.classCodPaisBacen.Pais.Brasil;
                    dest_xpais = "BRASIL";
                    ind_ie_dest = c.ind_ie_dest;
                    tipo_cadastro = c.tipo_cadastro;
                    id_dest = c.id_dest;
                    edtDestFone.Text = c.dest_fone;
                    edtEmailDest.Text = c.dest_email;

                    // The referenced CFOP is copied only when cbxTipoNf is not at index 0 and
                    // cbxTipoFinalidade is not at index 2. Otherwise the CFOP chosen by the
                    // purpose defaults is kept.
                    if (cbxTipoNf.SelectedIndex != 0 && cbxTipoFinalidade.SelectedIndex != 2) edtCFOPCod.Text = c.cfop_nf.ToString();

                    // Maps stored ind_pres values to list positions. 0 to 5 map to themselves, 9
                    // maps to index 6, and any other value clears the selection.
                    switch (c.ind_pres)
                    {
                        case 0:
                            cbxIndPresenca.SelectedIndex = 0;
                            break;
                        case 1:
                            cbxIndPresenca.SelectedIndex = 1;
                            break;
                        case 2:
                            cbxIndPresenca.SelectedIndex = 2;
                            break;
                        case 3:
                            cbxIndPresenca.SelectedIndex = 3;
                            break;
                        case 4:
                            cbxIndPresenca.SelectedIndex = 4;
                            break;
                        case 5:
                            cbxIndPresenca.SelectedIndex = 5;
                            break;
                        case 9:
                            cbxIndPresenca.SelectedIndex = 6;
                            break;
                        default:
                            cbxIndPresenca.SelectedIndex = -1;
                            break;
                    }

                    // ind_final 0 or 1 selects that index. Any other value clears the box.
                    switch (c.ind_final)
                    {
                        case 0:
                            cbxIndFinal.SelectedIndex = 0;
                            break;
                        case 1:
                            cbxIndFinal.SelectedIndex = 1;
                            break;
                        default:
                            cbxIndFinal.SelectedIndex = -1;
                            break;
                    }
                }
            }
            else
            {
                // For an incoming note, the issuer of that note becomes the recipient of this one.
                await s_NfeCab_E.ListaPorID_NFeEntrada(SharedVariables.apps.StrConn, SharedVariables.apps.id_nfe_referencia);
                foreach (var c in s_NfeCab_E.ListNFeEntradaDadosEmi)
                {
                    edtCliente.Text = c.razaosocial;
                    edtCPFCNPJ.Text = c.cnpj_cpf;
                    edtCidade.Text = c.cidade;
                    edtUF_dest.Text = c.uf;
                    id_destinatario = c.id_clifor;
                    dest_razao_social = c.razaosocial;
                    dest_nome_fantasia = c.nome_fantasia;
                    dest_ie = c.inscricao_ci;
                    dest_im = c.inscricao_municipal;
                    dest_logradouro = c.logradouro;
                    dest_numero = c.numero;
                    dest_complemento = c.complemento;
                    dest_bairro = c.bairro;
                    dest_cep = c.cep;
                    dest_uf = c.uf;
                    dest_ibge = c.codcidade;
                    dest_cidade = c.cidade;
                    dest_cpais = (int)sql_Insert.classCodPaisBacen.Pais.Brasil;
                    dest_xpais = "BRASIL";
                    ind_ie_dest = c.ind_ie_dest;
                    tipo_cadastro = c.tipo_cadastro;
                    // The entry header carries no id_dest, so it is derived. It is 2 by default
                    // and 1 when the party's UF equals SharedVariables.apps.MeuEstado.
                    id_dest = 2;
                    if (SharedVariables.apps.MeuEstado.Equals(dest_uf)) id_dest = 1;
                    SharedVariables.apps.PessoaFisica = (c.cnpj_cpf.Length <= 11);
                    // An ind_ie_dest of "9" also marks the party as an individual, even with a
                    // longer document.
                    if (ind_ie_dest.Equals("9") || SharedVariables.apps.PessoaFisica)
                        SharedVariables.apps.PessoaFisica = true;

                    edtDestFone.Text = c.dest_fone;
                    edtEmailDest.Text = c.email;

                    // The entry data has no presence indicator, so the box is cleared for the user
                    // to choose.
                    cbxIndPresenca.SelectedIndex = -1;
                }
            }

            return true;
        }

        //Metodo usado em conjunto com o evento DropDown
        private async Task<bool> AdicionaInfoDaNFeReferenciada(int id_nf_referencia, string TipoNFe, string UsarCFOP)
        {
            if (TipoNFe.Equals("SAIDA"))
            {
                if (id_nfe == 0)
                {
                    if (!await Gravar())
                    {
                        return false;
                    }
                }
                else
                {
                    if (!await Editar())
                    {
                        return false;
                    }
                }

                // After saving, btnEditar's Click event is raised so its handler runs as if the
                // user pressed it before products are added.
                FinalizaInsertEdit();
                btnEditar.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

                // The current CFOP is published in SharedVariables.apps before the product copy
                // runs.
                SharedVariables.apps.CFOPCod = edtCFOPCod.Text;

                    i_prod.InsertProdutoNfeSaida(SharedVariables.apps.StrConn, SharedVariables.apps.CRT, id_nf_referencia,
                        id_nfe, UsarCFOP);

            }
            else
            {
                if (id_nfe == 0)
                {
                    if (!await Gravar()) return false;
                }
                else
                {
                    if (!await Editar()) return false;
                }

                FinalizaInsertEdit();
                btnEditar.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

                // Re-enables the key field after the save when a key is already shown, so more
                // references can be added.
                if (!edtPesqChave.Text.Equals(""))
                {
                    global::ViewModel.Util.TrocaCor(edtPesqChave, true);
                    edtPesqChave.IsEnabled = true;
                    imgAddChave.Tag = "A";
                }

                // Only the first character of the purpose text is parsed: "1.6 - ..." gives 1 and
                // "4 - ..." gives 4. TipoNFeCustom keeps the full code, such as "1.6".
                int tipoNfe = Aux.StringToInt(cbxTipoFinalidade.Text.Substring(0, 1));
                var TipoNFeCustom = cbxTipoFinalidade.Text.Split('-')[0].Trim();

                if (TipoNFeCustom.Equals("1.6"))
                {
                    var ApenasItensDaEstrutura = false;

                    // For 1.6, Yes copies each product in s_NfeProduto.ListProduto with its own id
                    // and quantity and the last flag set to true. No makes one call with id 0,
                    // zero quantity and the flag false. The flag starts false, so any other result
                    // behaves like No.
                    var result = MessageBox.Show(
                        "SIM para importar quantidade diretamente da estrutura de produto ou NÃO para utilizar o saldo em estoque?",
                        "NFe - Escolha", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            ApenasItensDaEstrutura = true;
                            break;
                        case MessageBoxResult.No:
                            ApenasItensDaEstrutura = false;
                            break;
                    }

                    if (ApenasItensDaEstrutura)
                    {
                        foreach (var c in s_NfeProduto.ListProduto)
                            i_prod.InsertProdutoNfeEntrada(SharedVariables.apps.StrConn, SharedVariables.apps.CRT,
                                id_nf_referencia, id_nfe, tipoNfe, TipoNFeCustom, c.id_prod, c.qtd, true);
                    }
                    else
                    {
                        i_prod.InsertProdutoNfeEntrada(SharedVariables.apps.StrConn, SharedVariables.apps.CRT,
                            id_nf_referencia, id_nfe, tipoNfe, TipoNFeCustom, 0, decimal.Zero, false);
                    }
                }
                else
                {
                    i_prod.InsertProdutoNfeEntrada(SharedVariables.apps.StrConn, SharedVariables.apps.CRT,
                        id_nf_referencia, id_nfe, tipoNfe, TipoNFeCustom, 0, decimal.Zero, false);
                }
            }

            // Totals are recomputed before the grid reload, so the product grid reflects the
            // copied items.
            await rTotais();
            GridProduto.ItemsSource = await s_NfeProduto.ListaNFeProduto(StrConn, id_nfe.ToString(), "ID_NFE", 0, "", "");
            return true;
        }

        /// <summary>
        /// Builds and sends a correction letter for the selected note. It runs only when imgMnCarta
        /// carries "A" and the user confirms. The reason comes from a dialog through
        /// SharedVariables.apps.Justificativa, and cancelling the dialog hides the progress bar and
        /// stops.
        /// </summary>
        private async void cartaCorrecao_Click(object sender, RoutedEventArgs e)
        {
            var c = GridNFe.SelectedItem;
            var cab = c as ViewModel.classNFeCabecalho;
            if (cab == null) return;

            if (imgMnCarta.Tag.Equals("A"))
            {
                var result = MessageBox.Show("Você tem certeza que deseja criar uma carta de correção para essa nota fiscal?", "Carta de Correção - NFe", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        break;
                    case MessageBoxResult.No:
                        return;
                }
                data_emissao = DateTime.Now;
                CarregaProgresBar.Visibility = Visibility.Visible;


                int carta_nseqevento = 0;
                int id_lote = 0;
                string xJust = "";
                var custo_dialog = new CustomInputDIalog() { Owner = Owner };
                custo_dialog.txtTextoInical.Text = "Insira um motivo para a Carta de Correção:";
                if (custo_dialog.ShowDialog() == true)
                {
                    xJust = SharedVariables.apps.Justificativa.Trim();
                    // Loads the note's event sequence and lot. If no rows are found both stay 0;
                    // with several rows the last one wins.
                    await s_NumerosNFE.SelectCartaNumEvento(StrConn, cab.id);
                    foreach (var i in s_NumerosNFE.ListNumCartaCorrecao)
                    {
                        carta_nseqevento = i.carta_nseqevento;
                        id_lote = i.id_lote;
                    }
                    // The reason has its single quotes doubled. The registration date is the
                    // current short date with '/' replaced by '.', so dd/MM/yyyy becomes
                    // dd.MM.yyyy.
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "INSERT INTO nfe_carta_correcao (id_nfe, xcorrecao, dhreg_evento) VALUES ('" + cab.id.ToString() + "','" + xJust.Replace("'", "''") + "','" + DateTime.Now.ToShortDateString().Replace("/", ".") + "')"))
                    {
                        // On a successful insert the grid row is flagged "S" and id_Carta takes
                        // the newest letter id for this note.
                        cab.carta_correcao = "S";
                        id_Carta = await sAuxNFe.MaxIdCartaCorrecao(SharedVariables.apps.StrConn, cab.id);
                        GridNFe.Items.Refresh();
                    }
                }
                else
                {
                    CarregaProgresBar.Visibility = Visibility.Hidden;
                    return;
                }
                cab.carta_nseqevento = carta_nseqevento;
                cab.id_lote = id_lote;
                // The month folder is the month number and its title-cased Portuguese name. A
                // March date gives "3 - Março", which is uppercased to "3 - MARÇO" when the path
                // is built.
                var Mes = $"{cab.data_emissao.Month} - {CultureInfo.CurrentCulture.TextInfo.ToTitleCase(cab.data_emissao.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")).ToString())}";

                // The path is built as Documents\ZALLENIX\CNPJ with '/' as '-', then XML_SAIDA for
                // model 55 or XML_NFC-e otherwise, then year, month and recipient with '&' as 'E'
                // and '/' as '-'. The XML viewer rebuilds the same folders to find files.
                string Caminho = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                Caminho = Caminho + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-");

                if (cab.modelo == 55)
                    Caminho =
                        $"{Caminho}\\XML_SAIDA\\{cab.data_emissao.Date.Year}\\{Mes.ToUpper()}\\{cab.dest_razao_social.Replace("&", "E").Replace("/", "-")}";
                else
                    Caminho =
                        $"{Caminho}\\XML_NFC-e\\{cab.data_emissao.Date.Year}\\{Mes.ToUpper()}\\{cab.dest_razao_social.Replace("&", "E").Replace("/", "-")}";

                // The event XML is written under a CARTA DE CORREÇÃO subfolder of the note's
                // folder. EnvioDeEventoNFe("Carta") then sends it.
                await c_XML.evento_cartaCorrecao(cab.id, cab.cuf, SharedVariables.apps.StrConn, Caminho + "\\CARTA DE CORREÇÃO\\",
                    SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado, xJust);

                await EnvioDeEventoNFe("Carta");

                return;
            }
        }

        /// <summary>
        /// Opens the selected note's XML in a browser window, unless imgMnXML carries "D". The file
        /// name is the access key. Model 55 notes sit in a folder per recipient, while other models
        /// sit directly in the month folder.
        /// </summary>
        private async void mnVisualizarXML_Click(object sender, RoutedEventArgs e)
        {
            if (imgMnXML.Tag.Equals("D")) return;
            var d = GridNFe.SelectedItem;
            var cab = d as ViewModel.classNFeCabecalho;
            if (cab == null) return;
            string Caminho = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Caminho = Caminho + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-");
            if (cab.modelo == 55)
            {
                var Mes = $"{cab.data_emissao.Month} - {CultureInfo.CurrentCulture.TextInfo.ToTitleCase(cab.data_emissao.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")).ToString())}";
                Caminho = $"{Caminho}\\XML_SAIDA\\{cab.data_emissao.Date.Year}\\{Mes.ToUpper()}\\{cab.dest_razao_social.Replace("&", "E").Replace("/", "-")}\\{cab.chave_nfe}.xml";
            }
            else
            {
                var Mes = $"{cab.data_emissao.Date.Month} - {CultureInfo.CurrentCulture.TextInfo.ToTitleCase(cab.data_emissao.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")).ToString())}";
                Caminho = $"{Caminho}\\XML_NFC-e\\{cab.data_emissao.Date.Year}\\{Mes.ToUpper()}\\{cab.chave_nfe}.xml";
            }

            // When the file is missing it is rebuilt from the bytes stored in the database. Only
            // if no bytes are stored is the user told that no XML exists.
            if (!File.Exists(Caminho))
                if (!await SalvarXMLSeNaoExiste(Caminho, cab.id))
                {
                    MessageBox.Show("O XML desta nota ainda não foi criado!", "SSL - Info", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

            var webBrowser = new SSL_WebBrowser { Owner = Owner };
            webBrowser.txtAjuda.Visibility = Visibility.Hidden;
            // A local absolute path becomes a file URI, so the browser control loads the XML from
            // disk.
            webBrowser.Browser.Source = new Uri(Caminho);
            if (webBrowser.ShowDialog() == true)
            {
            }
        }

        /// <summary>
        /// Writes the stored outgoing XML for note ID to Arquivo and returns true, or returns false
        /// when the database has none. The folder is created before the lookup, so it stays even
        /// when nothing is written.
        /// </summary>
        private async Task<bool> SalvarXMLSeNaoExiste(string Arquivo, int ID)
        {
            var folder = Path.GetDirectoryName(Arquivo);
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            var wAux = new Selects.SelectAuxNFe();
            var byteXML = await wAux.SelectByteXMLSaida(SharedVariables.apps.StrConn, ID);
            if (byteXML == null)
                return false;

            File.WriteAllBytes(Arquivo, byteXML);
            return true;
        }

        //Cancela a NFe cadastrada
        private async void Cancela_Nfe(object sender, RoutedEventArgs e)
        {
            var c = GridNFe.SelectedItem;
            var cab = c as ViewModel.classNFeCabecalho;
            if (cab == null) return;

            if (imgMnCancelaNfe.Tag.Equals("A"))
            {
                var result = MessageBox.Show("Você tem certeza que deseja cancelar essa nota fiscal?",
                    "Cancelamento de NFe", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        break;
                    case MessageBoxResult.No:
                        return;
                }

                data_emissao = DateTime.Now;
                CarregaProgresBar.Visibility = Visibility.Visible;
                string xJust = "";
                var custo_dialog = new CustomInputDIalog { Owner = Owner };
                custo_dialog.edtJust.Text = cab.xjust;
                if (custo_dialog.ShowDialog() == true)
                {
                    xJust = SharedVariables.apps.Justificativa;

                    if (await Update.ExcSql(SharedVariables.apps.StrConn,
                        "update nfe_cabecalho set xjust='" + (xJust ?? "").Replace("'", "''") + "' where id ='" + id_nfe.ToString() + "'"))
                    {
                        cab.xjust = xJust;
                        GridNFe.Items.Refresh();
                    }
                }
                else
                {
                    CarregaProgresBar.Visibility = Visibility.Hidden;
                    return;
                }

                var Mes = $"{cab.data_emissao.Month} - {CultureInfo.CurrentCulture.TextInfo.ToTitleCase(cab.data_emissao.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")).ToString())}";
                string Caminho = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                Caminho = Caminho + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-");
                if (cab.modelo == 55)
                    Caminho = $"{Caminho}\\XML_SAIDA\\{cab.data_emissao.Date.Year}\\{Mes.ToUpper()}\\{cab.dest_razao_social.Replace("&", "E").Replace("/", "-")}";
                else
                    Caminho = $"{Caminho}\\XML_NFC-e\\{cab.data_emissao.Date.Year}\\{Mes.ToUpper()}\\{cab.dest_razao_social.Replace("&", "E").Replace("/", "-")}";

                // When TipoVersao is not "L", a cancellation event is generated under the
                // CANCELAMENTO subfolder and sent. With "L", no event is sent: the row's status is
                // set to 'C' and EstornoModoLiteCancelamento runs instead.
                if (!SharedVariables.apps.TipoVersao.Equals("L"))
                {
                    await c_XML.evento_cancelamento(cab.id, cab.cuf, SharedVariables.apps.StrConn,
                        Caminho + "\\CANCELAMENTO\\", SharedVariables.apps.CaminhoCertificado,
                        SharedVariables.apps.SenhaCertificado, xJust);

                    await EnvioDeEventoNFe("Cancelar");
                }
                else
                {
                    await Update.ExcSql(SharedVariables.apps.StrConn,
                        "update nfe_cabecalho set status='C' where id ='" + id_nfe.ToString() + "'");

                    await EstornoModoLiteCancelamento();
                }

                return;
            }
        }

        /// <summary>
        /// Opens the settings window at list item 1. BuscaConfiguracao runs however the dialog
        /// closes, so any saved change is reloaded into the form.
        /// </summary>
        private void txtAmb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var windows = new ConfigSistema { Owner = Owner };
            windows.SelectItemNaLista(1);
            if (windows.ShowDialog() == true)
            {
            }

            BuscaConfiguracao();
        }

        #endregion
    }
}
