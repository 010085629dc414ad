/*
 * Validates the product registration form and saves it. VerificaErros collects NFe-related
 * problems into Erros. btnOk_Click runs a chain of checks that stops at the first failure, shows
 * that panel when Erros is not empty, saves pending client and supplier links, inserts or edits
 * the product, and reloads the form. ListErros_MouseUp reads each listed error's tag and moves the
 * user to the tab and control that fixes it. The tag strings written in VerificaErros must match
 * those tested in ListErros_MouseUp, and the panel width is opened at 450 and closed at 0 by these
 * two methods.
 */
using ClosedXML.Excel;
using EvreVik.ViewModel;
using Microsoft.Win32;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ViewModel;
using System.Linq;
using BarcodeLib;
using System.Drawing.Imaging;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using System.Drawing.Printing;

namespace EvreVik
{
    public partial class cad_produto : Window
    {
        /// <summary>
        /// Método que verifica se os erros existentes no produto que esta sendo cadastrado.
        /// </summary>
        private void VerificaErros()
        {
            string Erro = "";
            // Erros is given a new collection instead of being cleared, so any earlier binding
            // still points at the old list. btnOk_Click therefore reassigns ListErros.ItemsSource
            // before showing it. Each entry carries an icon path, a title, the message, the tag
            // used for navigation, and 0.
            Erros = new ObservableCollection<EvreVik.ViewModel.classListaErroNFe>();
            if (edtMarkap.Value == 0)
            {
                Erro = "Este produto não tem uma margem de lucro definida. Produtos que não tem uma margem de lucro não pode ser vendido no Frente de Caixa!";
                Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "Margem de Lucro", Erro, "margem_venda", 0));
            }

            if (edtDescRed.Text.Equals(""))
            {
                Erro = "A descrição reduzida é utilida para ser impressa no Cupom Fiscal, sendo assim ela é obrigatória!";
                Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "Descricao Reduzida", Erro, "DescRed", 0));
            }

            // The fiscal checks below run only when TipoVersao is "C" or "F". For any other value,
            // only the margin and short-description checks can add errors.
            if (SharedVariables.apps.TipoVersao.Equals("C") || SharedVariables.apps.TipoVersao.Equals("F"))
            {
                if (edtNCMCod.Text.Equals(""))
                {
                    Erro = "A Nomenclatura Comum do Mercosul – NCM, deve ser informada";
                    Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "NCM Faltante", Erro, "ncm", 0));
                }

                if (edtCFOPCodSaida.Text.Equals(""))
                {
                    Erro = "O produto " + edtDesc.Text + " não tem uma CFOP cadastrada.";
                    Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "CFOP Faltante", Erro, "cfop_saida", 0));
                }

                // Tag holds the chosen CST/CSOSN code as an object. Both null and an empty string
                // count as missing.
                if (edtCSTDesc.Tag == null || edtCSTDesc.Tag.Equals(""))
                {
                    Erro = "O produto " + edtDesc.Text + " não tem um CST ou CSOSN cadastrado.";
                    Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "CST / CSOSN Faltante", Erro, "icms_cst", 0));
                }

                if (cbxOrigem.SelectedIndex == -1)
                {
                    Erro = "O produto " + edtDesc.Text + " não tem uma Origem cadastrada.";
                    Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "Origem Faltante", Erro, "origem", 0));
                }

                // CEST is optional, but when it is filled its trimmed text must have exactly 7
                // characters. For example, "123456" (6) adds the error, while a blank field adds
                // nothing.
                if (edtCestCod.Text.Trim().Length > 0)
                {
                    if (edtCestCod.Text.Trim().Length != 7)
                    {
                        Erro = "O Código Especificador da Substituição Tributária – CEST, deve possuir 7 caractéres!";
                        Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "Código CEST Faltante", Erro, "cest", 0));
                    }
                }

                if (cbxCST_IPI.SelectedIndex == -1)
                {
                    Erro = "O Código de Situação Tributária do IPI – CST IPI, deve ser informado.";
                    Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "Código CST do IPI Faltante", Erro, "cst_ipi", 0));
                }

                if (cbxCST_PIS.SelectedIndex == -1)
                {
                    Erro = "O Código de Situação Tributária do PIS – CST PIS, deve ser informado.";
                    Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "Código CST do PIS Faltante", Erro, "cst_pis", 0));
                }

                if (cbxCST_Cofins.SelectedIndex == -1)
                {
                    Erro = "O Código de Situação Tributária do COFINS – CST COFINS, deve ser informado.";
                    Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "Código CST do COFINS Faltante", Erro, "cst_cofins", 0));
                }

                // Obrigatorio becomes true only for the CST codes and CSOSN codes listed here. It
                // then makes the scale indicator and the manufacturer CNPJ required.
                bool Obrigatorio = false;
                if (edtCSTDesc.Tag != null && !edtCSTDesc.Tag.Equals(""))
                {
                    if (edtCSTDesc.Tag.Equals("10") || edtCSTDesc.Tag.Equals("30") || edtCSTDesc.Tag.Equals("60") || edtCSTDesc.Tag.Equals("70") || edtCSTDesc.Tag.Equals("90"))
                        Obrigatorio = true;
                    if (edtCSTDesc.Tag.Equals("201") || edtCSTDesc.Tag.Equals("202") || edtCSTDesc.Tag.Equals("203") || edtCSTDesc.Tag.Equals("500") || edtCSTDesc.Tag.Equals("900"))
                        Obrigatorio = true;
                }

                // ind_escala - Indicador de Escala Relevante 
                if ((cbxEscala.SelectedIndex == -1 && (Obrigatorio || !edtCestCod.Text.Equals(""))))
                {
                    Erro = "O campo Ind. Escala é de preenchimento obrigatório para emissão de uma NFe/NFCe";
                    Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "Indicador de escala relevante", Erro, "ind_escala", 0));
                }

                // cnpj_fab - CNPJ do Fabricante do Produto
                if (cbxEscala.SelectedIndex == 1 && edtCnpjFab.Text.Equals("") && Obrigatorio)
                {
                    Erro = "O CNPJ do Fabricante do Produto é obrigatório para escala de fabricação não relevante.\r\n" +
                           " O produto " + edtDesc.Text + " Está marcado como Escala Farbicação Não Relevante porem não possui um CNPJ de fabricante Cadastrado.";
                    Erros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\atencao.png", "Indicador de Escala Relevante", Erro, "cnpj_fab", 0));
                }
            }
        }

        /// <summary>
        /// Each check shows a message, points the user at the field, and returns, so only the first
        /// failing rule is reported. Records are saved only after every check passes.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The error-panel button is hidden at the start of every attempt. It is made visible
            // again only when the NFe check finds errors.
            ButtonOpenMenu.Visibility = Visibility.Hidden;
            #region validaçoes

            if (cbxGrupoProd.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Grupo de Produto é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                myTab.SelectedIndex = 0;
                cbxGrupoProd.IsDropDownOpen = true;
                return;
            }

            // Iterates once over the selected product type. The null test catches the case where
            // no type is selected.
            List<object> Lista5 = new List<object> { cbxTipoProd.SelectedItem };
            foreach (EvreVik.ViewModel.classClassificacaoProd item in Lista5)
            {
                if (item == null)
                {
                    MessageBox.Show("O Campo Tipo Produto é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    myTab.SelectedIndex = 0;
                    return;
                }
                TipoProduto = item.id;
                // These three switches run in order on the same id. Id 2 checks ckEstrutura and
                // any other id unchecks it. Id 6 then sets cod_pai and checks ckEstrutura again,
                // overriding the first switch.
                switch (item.id)
                {
                    case 2:
                        ckEstrutura.IsChecked = true;
                        break;
                    default:
                        ckEstrutura.IsChecked = false; break;
                }
                switch (item.id)
                {
                    case 6:
                        cod_pai = true;
                        ckEstrutura.IsChecked = true;
                        break;
                    default:
                        cod_pai = false;
                        break;
                }
                switch (item.id)
                {
                    // For id 7, ckPdv is unchecked unless TipoComercio is 1, which also skips the
                    // PDV error check below. A service must already be chosen; otherwise the
                    // service search opens and the save stops.
                    case 7:
                        if (SharedVariables.apps.TipoComercio != 1)
                            ckPdv.IsChecked = false;
                        if (id_serv == 0)
                        {
                            MessageBox.Show("Você deve escolher um tipo de serviço para poder cadastrar!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                            BuscaServico();
                            return;
                        }
                        break;
                }
            }

            // The NFe checks apply only to products sold at the PDV outside lite mode. Erros is
            // filled only when id_serv is 0, and any entries stop the save and open the panel.
            if (ckPdv.IsChecked == true && !ModoLite)
            {
                // Services (id_serv not 0) get an empty list, so errors left from an earlier
                // attempt cannot block the save.
                if (id_serv == 0)
                    VerificaErros();
                else
                    Erros = new ObservableCollection<EvreVik.ViewModel.classListaErroNFe>();
                if (Erros.Count > 0)
                {
                    ButtonOpenMenu.Visibility = Visibility.Visible;
                    ListErros.ItemsSource = Erros;
                    GridMenuAba.Width = 450;
                    ListErros.Focus();
                    return;
                }
            }

            // If either date is missing, both dates are set to yesterday, so the save never goes
            // ahead with a null date.
            if (cbxDtInicial.SelectedDate == null || cbxDatafinal.SelectedDate == null)
            {
                cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-1);
                cbxDatafinal.SelectedDate = DateTime.Now.AddDays(-1);
            }

            if (cbxGrupoProd.SelectedItem == null)
            {
                MessageBox.Show("O Campo Grupo de Produto é de preenchimento Obrigatório!. Se você não tiver nenhum grupo cadastrado cadastre e tente novamente!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxGrupoProd.IsDropDownOpen = true;
                return;

            }

            // The code field must no longer contain the placeholder text.
            if (edtCodigo.Text.Contains("SUBSTITUA ESSE CODIGO"))
            {
                MessageBox.Show("Você precisa criar um novo Código para este produto!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtCodigo.Focus();
                return;
            }

            if (edtDesc.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Descrição do Produto é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                myTab.SelectedIndex = 0;
                edtDesc.Focus();
                return;
            }

            // The barcode is limited to 20 characters after trimming.
            if (edtCEAN.Text.Trim().Length > 20)
            {
                MessageBox.Show("O valor informado para Código de Barra é muito grande!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                myTab.SelectedIndex = 2;
                edtCEAN.SelectAll();
                edtCEAN.Focus();
                return;
            }

            if (id_serv == 0)
            {
                // For products, the short description must not be longer than the full one. Both
                // lengths are compared untrimmed.
                if (edtDesc.Text.Length < edtDescRed.Text.Length)
                {
                    MessageBox.Show("A descrição reduzida deve ser menor que a descrição normal do produto!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    myTab.SelectedIndex = 0;
                    edtDescRed.Focus();
                    edtDescRed.SelectAll();
                    return;
                }
            }
            else
            {
                // Services skip the short-description rule. Their full text is limited to 255
                // characters and is copied, trimmed, into the short description, which also
                // satisfies the preferential check further down.
                if (edtDesc.Text.Length > 255)
                {
                    MessageBox.Show("A descrição do Serviço é muito grande!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    myTab.SelectedIndex = 0;
                    edtDesc.SelectAll();
                    return;
                }
                else
                    edtDescRed.Text = edtDesc.Text.Trim();
            }

            if (cbxEstoqPadrao.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Estoque Padrão é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The CNPJ rule is repeated here so it also applies when VerificaErros did not run,
            // for example outside PDV, in lite mode or for services. Here "not relevant" is
            // detected by the option text starting with "N", not by index 1.
            if (edtCSTDesc.Tag != null && !edtCSTDesc.Tag.Equals(""))
            {
                bool Obrigatorio = false;
                if (edtCSTDesc.Tag.Equals("10") || edtCSTDesc.Tag.Equals("30") || edtCSTDesc.Tag.Equals("60") || edtCSTDesc.Tag.Equals("70") || edtCSTDesc.Tag.Equals("90"))
                    Obrigatorio = true;
                if (edtCSTDesc.Tag.Equals("201") || edtCSTDesc.Tag.Equals("202") || edtCSTDesc.Tag.Equals("203") || edtCSTDesc.Tag.Equals("500") || edtCSTDesc.Tag.Equals("900"))
                    Obrigatorio = true;

                if (cbxEscala.SelectedIndex > -1 && Obrigatorio)
                {
                    // For example, with CST "60" and a scale option whose text starts with "N", an
                    // empty CNPJ stops the save.
                    if (cbxEscala.Text.Substring(0, 1).Equals("N") && edtCnpjFab.Text.Trim().Equals(""))
                    {
                        MessageBox.Show("O CNPJ do Fabricante do Produto é obrigatório para escala de fabricação não relevante", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                        edtCnpjFab.Focus();
                        return;
                    }
                }
            }

            #endregion

            #region Operações

            if (ckPreferencial.IsChecked == true && edtDescRed.Text.Equals(""))
            {
                MessageBox.Show("A descrição reduzida é de preenchimento obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                myTab.SelectedIndex = 0;
                edtDescRed.Focus();
                edtDescRed.SelectAll();
                return;
            }

            // "I" inserts the client link and continues only if that succeeds. "E" edits only when
            // the client grid has rows. Either path sets Habilit so the product itself is saved
            // afterwards.
            if (InsertOuEditeProdCliente.Equals("I"))
            {
                if (await GravarProdCliente())
                    Habilit = true;
                else
                    return;
            }
            else if (InsertOuEditeProdCliente.Equals("E"))
            {
                if (gridProdCliente.Items.Count > 0)
                {
                    if (!await EditarProdCliente())
                        return;
                }
                Habilit = true;
            }

            // The pending client action is cleared before the supplier step, so a later failure
            // does not repeat the client insert.
            InsertOuEditeProdCliente = "";
            if (InsertOuEditeProdForne.Equals("I"))
            {
                if (await GravarProdForn())
                    Habilit = true;
                else
                    return;
            }
            else if (InsertOuEditeProdForne.Equals("E"))
            {
                // A failed supplier edit stops the save only when a supplier row is selected. With
                // no row selected, the save continues and Habilit is still set.
                if (!await EditarProdForn())
                    if (GridFornecedor.SelectedIndex > -1)
                        return;
                Habilit = true;
            }
            InsertOuEditeProdForne = "";


            // If no step above set Habilit and it was not already true, nothing else is saved and
            // the form stays in edit mode.
            if (!Habilit)
                return;

            if (InsertOuEdite.Equals("I"))
            {
                // After a successful insert, the photo, QR code, dish description and recipe
                // buttons are enabled.
                if (await Gravar())
                {
                    btnFoto.IsEnabled = true;
                    btnQRCode.IsEnabled = true;
                    btnDescPrato.IsEnabled = true;
                    btnReceita.IsEnabled = true;
                }
                else
                    return;
            }
            else if (InsertOuEdite.Equals("E"))
            {
                if (!await Editar())
                    return;
            }
            // Stores the typed CEST on the ncm_cest row for this NCM after every save. A blank
            // CEST leaves the row's CEST alone, since the row is shared by every product with
            // this NCM. Single quotes are doubled so the text stays inside the SQL literal.
            if (edtCestCod.Text.Trim().Length > 0)
                await Update.ExcSql(SharedVariables.apps.StrConn, "update ncm_cest set cest ='" + edtCestCod.Text.Trim().Replace("'", "''") + "' where ncm ='" + edtNCMCod.Text.Trim().Replace("'", "''") + "'");
            #endregion

            // The mode flags are reset only after a fully successful save, so a failure above
            // leaves the form still editable and the user can retry.
            if (InsertOuEdite.Equals("I"))
                imgEstoq.Tag = "A";
            InsertOuEdite = "";
            Habilit = false;
            Habilitado(false);
            imgBuscaBarra.Tag = "A";

            int Id_prodForne = 0;
            // The selected supplier row's id is kept before Restaurar reloads the product. The row
            // with the same id is then reselected and scrolled into view, since reloading replaces
            // the grid's items.
            classProdForncedor ItemPF = GridFornecedor.SelectedItem as classProdForncedor;
            if (ItemPF != null) Id_prodForne = ItemPF.id;
            await Restaurar(Id_Produto);
            if (GridFornecedor.ItemsSource != null)
            {
                foreach (classProdForncedor drv in GridFornecedor.ItemsSource)
                {
                    if (drv.id == Id_prodForne)
                    {
                        GridFornecedor.SelectedItem = drv;
                        GridFornecedor.ScrollIntoView(drv);
                        GridFornecedor.Focus();
                    }
                }
            }

        }

        /// <summary>
        /// Each tag was set by VerificaErros. The code switches to the tab that holds the field,
        /// then opens the matching dropdown or lookup, or focuses the field. Tab index 2 with the
        /// inner tabs set to 0, 1 and so on selects the tax subtabs used below.
        /// </summary>
        private void ListErros_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            foreach (EvreVik.ViewModel.classListaErroNFe item in ListErros.SelectedItems)
            {
                if (item.tag.Equals("DescRed"))
                {
                    myTab.SelectedIndex = 0;
                    edtDescRed.Focus();
                }
                // This chain starts with a separate if, so the DescRed branch above is tested
                // independently of the others.
                if (item.tag.Equals("ncm"))
                {
                    myTab.SelectedIndex = 2;
                    btnNCM.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (item.tag.Equals("cfop_saida"))
                {
                    myTab.SelectedIndex = 2;
                    btnCFOP.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (item.tag.Equals("ind_escala"))
                {
                    myTab.SelectedIndex = 2;
                    myTabOutros.SelectedIndex = 1;
                    cbxEscala.IsDropDownOpen = true;
                }
                else if (item.tag.Equals("cnpj_fab"))
                {
                    myTab.SelectedIndex = 2;
                    edtCnpjFab.SelectAll();
                    edtCnpjFab.Focus();
                }
                else if (item.tag.Equals("icms_cst"))
                {
                    myTab.SelectedIndex = 2;
                    myTabOutros.SelectedIndex = 0;
                    myTabImpostos.SelectedIndex = 0;
                    // The CST lookup opens as a modal dialog. When it is confirmed, the chosen
                    // code and description are read from SharedVariables.apps, and the ICMS rules
                    // are reapplied for that code.
                    BuscaCST wi = new BuscaCST { Owner = this.Owner };
                    if (wi.ShowDialog() == true)
                    {
                        edtCSTDesc.Tag = SharedVariables.apps.CST_ICMS;
                        edtCSTDesc.Text = SharedVariables.apps.CST_DESC;
                        AplicaRegraICMS();
                    }
                }
                else if (item.tag.Equals("origem"))
                {
                    myTab.SelectedIndex = 2;
                    myTabOutros.SelectedIndex = 0;
                    myTabImpostos.SelectedIndex = 0;
                    cbxOrigem.IsDropDownOpen = true;
                }
                else if (item.tag.Equals("cest"))
                {
                    myTab.SelectedIndex = 2;
                    edtCestCod.SelectAll();
                    edtCestCod.Focus();
                }
                else if (item.tag.Equals("cst_ipi"))
                {
                    myTab.SelectedIndex = 2;
                    myTabOutros.SelectedIndex = 0;
                    myTabImpostos.SelectedIndex = 1;
                    cbxCST_IPI.IsDropDownOpen = true;
                }
                else if (item.tag.Equals("cst_pis"))
                {
                    myTab.SelectedIndex = 2;
                    myTabOutros.SelectedIndex = 0;
                    myTabImpostos.SelectedIndex = 2;
                    cbxCST_PIS.IsDropDownOpen = true;
                }
                else if (item.tag.Equals("cst_cofins"))
                {
                    myTab.SelectedIndex = 2;
                    myTabOutros.SelectedIndex = 0;
                    myTabImpostos.SelectedIndex = 3;
                    cbxCST_Cofins.IsDropDownOpen = true;
                }
                else if (item.tag.Equals("margem_venda"))
                {
                    myTab.SelectedIndex = 1;
                    // The markup field is made focusable before Focus is called, which lets it
                    // take the focus.
                    edtMarkap.Focusable = true;
                    edtMarkap.Focus();
                }
                // Setting the width to 0 closes the error panel that btnOk_Click opened at 450.
                // This runs once for each selected item.
                GridMenuAba.Width = 0;
            }
        }
    }
}
