/*
 * Switches a form over rows of the clifor table in and out of edit mode, clears it, and saves an
 * edited record. Habilitado sets read-only state, colours and the Tag strings of the toolbar
 * images. When it leaves edit mode it also empties InsertOuEdite and InsertOuEditeServico, so code
 * that still needs the active mode must run before it. LimpaCampos empties the inputs and
 * preselects an accounting account by TipoDeCadastro. Editar validates the combos and the phone
 * and e-mail lists, then either sends a JSON string through w_clifor.CRUD in the web version or
 * runs one PostgreSQL UPDATE keyed by id_clifor, with values bound by AdicionaParametro.
 * Window_Closing hands the save result back for TipoDeCadastro "M".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using Selects;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cad_clifor.xaml
    /// </summary>
    public partial class cad_clifor : Window
    {
        #region Metodos
        /// <summary>
        /// With SimNao true, every listed input gets the colour Util.TrocaCor gives for that state
        /// and stops being read-only, while GridClifor and GridServico go the opposite way:
        /// disabled while editing and enabled otherwise. False reverses all of it. edtDiaVcto and
        /// edtDiaFecha are switched through IsEnabled rather than IsReadOnly.
        /// </summary>
        private void Habilitado(Boolean SimNao)
        {
            Util.TrocaCor(edtCNPJ, SimNao);
            Util.TrocaCor(edtRazao, SimNao);
            Util.TrocaCor(edtFantasia, SimNao);
            Util.TrocaCor(edtInsMunicipal, SimNao);
            Util.TrocaCor(edtCRC_Contador, SimNao);
            Util.TrocaCor(edtEndereco, SimNao);
            Util.TrocaCor(edtNumero, SimNao);
            Util.TrocaCor(edtComp, SimNao);
            Util.TrocaCor(edtBairro, SimNao);
            Util.TrocaCor(edtCep, SimNao);
            Util.TrocaCor(cbxEstado, SimNao);
            Util.TrocaCor(cbxCidades, SimNao);
            Util.TrocaCor(edtInsEstad, SimNao);
            Util.TrocaCor(edtRG, SimNao);
            Util.TrocaCor(edtCFOPDesc, SimNao);
            Util.TrocaCor(edtCFOPCod, SimNao);
            Util.TrocaCor(edtWWW, SimNao);
            Util.TrocaCor(edtMae, SimNao);
            Util.TrocaCor(edtPai, SimNao);
            Util.TrocaCor(edtNatOperacao, SimNao);
            Util.TrocaCor(edtLimit, SimNao);
            Util.TrocaCor(cbxFormaPg, SimNao);
            Util.TrocaCor(cbxDesconto, SimNao);
            Util.TrocaCor(cbxTrans, SimNao);
            Util.TrocaCor(cbxTipFrete, SimNao);
            Util.TrocaCor(edtPlaca, SimNao);
            Util.TrocaCor(cbxUF, SimNao);
            Util.TrocaCor(edtDescCNAE, SimNao);
            Util.TrocaCor(edtRNTRC, SimNao);
            Util.TrocaCor(cbxContaContabil, SimNao);
            Util.TrocaCor(cbxIndFinal, SimNao);
            Util.TrocaCor(cbxIndICMS, SimNao);
            Util.TrocaCor(edtVlrDesconto, SimNao);
            Util.TrocaCor(btnCalcVlrDesconto, SimNao);
            Util.TrocaCor(cbxUniUso, SimNao);
            Util.TrocaCor(edtCodServico, SimNao);
            Util.TrocaCor(edtDescSevico, SimNao);
            Util.TrocaCor(edtAlicota, SimNao);
            Util.TrocaCor(edtVlrServico, SimNao);
            Util.TrocaCor(btnCalcVlrServico, SimNao);
            Util.TrocaCor(edtDiaVcto, SimNao);
            Util.TrocaCor(edtDiaFecha, SimNao);
            Util.TrocaCor(edtComissao, SimNao);
            Util.TrocaCor(edtNomeCliente, SimNao);
            edtCNPJ.IsReadOnly = !SimNao;
            edtRazao.IsReadOnly = !SimNao;
            edtFantasia.IsReadOnly = !SimNao;
            edtInsMunicipal.IsReadOnly = !SimNao;

            edtCRC_Contador.IsReadOnly = !SimNao;
            edtEndereco.IsReadOnly = !SimNao;
            edtNumero.IsReadOnly = !SimNao;
            edtComp.IsReadOnly = !SimNao;
            edtBairro.IsReadOnly = !SimNao;
            edtCep.IsReadOnly = !SimNao;
            cbxEstado.IsReadOnly = !SimNao;
            cbxCidades.IsReadOnly = !SimNao;
            cbxContaContabil.IsReadOnly = !SimNao;
            edtInsEstad.IsReadOnly = !SimNao;
            edtRG.IsReadOnly = !SimNao;
            edtWWW.IsReadOnly = !SimNao;
            edtMae.IsReadOnly = !SimNao;
            edtPai.IsReadOnly = !SimNao;
            edtNatOperacao.IsReadOnly = !SimNao;
            edtLimit.IsReadOnly = !SimNao;
            cbxFormaPg.IsReadOnly = !SimNao;
            cbxDesconto.IsReadOnly = !SimNao;
            cbxTrans.IsReadOnly = !SimNao;
            cbxTipFrete.IsReadOnly = !SimNao;
            edtPlaca.IsReadOnly = !SimNao;
            cbxUF.IsReadOnly = !SimNao;
            edtDescCNAE.IsReadOnly = !SimNao;
            edtRNTRC.IsReadOnly = !SimNao;
            cbxIndFinal.IsReadOnly = !SimNao;
            cbxIndICMS.IsReadOnly = !SimNao;
            edtCodServico.IsReadOnly = !SimNao;
            edtDescSevico.IsReadOnly = !SimNao;
            edtAlicota.IsReadOnly = !SimNao;
            edtVlrServico.IsReadOnly = !SimNao;
            edtVlrDesconto.IsReadOnly = !SimNao;
            cbxUniUso.IsReadOnly = !SimNao;
            edtDiaVcto.IsEnabled = SimNao;
            edtDiaFecha.IsEnabled = SimNao;
            GridServico.IsEnabled = !SimNao;
            edtComissao.IsReadOnly = !SimNao;

            GridClifor.IsEnabled = !SimNao;
            // Only leaving edit mode touches these controls: imgAddCliente gets "D",
            // GridClienteAutorizado is enabled and edtCNPJAutorizado is locked. Entering edit mode
            // leaves them as they were.
            if (!SimNao)
            {
                imgAddCliente.Tag = "D";
                GridClienteAutorizado.IsEnabled = true;
                edtCNPJAutorizado.IsReadOnly = true;
                Util.TrocaCor(edtCNPJAutorizado, false);
            }

            // InsertOuEdite is read here, before the reset at the end of the method, so on leaving
            // edit mode it still holds the mode being closed. "E" gives imgBuscaAutorizado the Tag
            // "A" and any other value gives "D".
            if (InsertOuEdite.Equals("E"))
                imgBuscaAutorizado.Tag = "A";
            else
                imgBuscaAutorizado.Tag = "D";


            // Each toolbar image gets a fixed Tag string per mode. imgAddAutorizado gets "A" only
            // when InsertOuEdite is "E"; otherwise, in edit mode, it keeps whatever Tag it had
            // before.
            if (SimNao)
            {
                imgAdd.Tag = "D"; imgEditar.Tag = "D"; imgBtnCorreios.Tag = "A";
                imgOk.Tag = "A"; imgCancelar.Tag = "ED"; imgAtualizar.Tag = "D";
                imgAddServ.Tag = "A";
                if (InsertOuEdite.Equals("E"))
                    imgAddAutorizado.Tag = "A";
            }
            else
            {
                imgBtnCorreios.Tag = "D";
                imgAdd.Tag = "A"; imgOk.Tag = "D"; imgCancelar.Tag = "EA"; imgAtualizar.Tag = "A";
                imgAddServ.Tag = "D";
                imgAddAutorizado.Tag = "D";
                // After leaving edit mode, imgEditar depends on sClifor.ListClifor: an empty list
                // gives "D" and one or more rows give "A".
                if (sClifor.ListClifor.Count == 0)
                    imgEditar.Tag = "D";
                else
                    imgEditar.Tag = "A";
            }



            // Runs last so the InsertOuEdite checks above still see the mode that was active.
            if (!SimNao) { InsertOuEdite = ""; InsertOuEditeServico = ""; }


        }

        /// <summary>
        /// Resets the form: id_clifor goes to 0, text boxes to empty strings, combos to
        /// SelectedIndex -1 (no selection) and the two day pickers to 0.
        /// </summary>
        private void LimpaCampos()
        {
            id_clifor = 0;
            edtCNPJ.Text = "";
            edtInsEstad.Text = "";
            edtRG.Text = "";
            edtRazao.Text = "";
            edtFantasia.Text = "";
            edtEndereco.Text = "";
            edtNumero.Text = "";
            edtComp.Text = "";
            edtBairro.Text = "";
            edtCep.Text = "";

            cbxEstado.SelectedIndex = -1;
            cbxCidades.SelectedIndex = -1;

            edtCFOPDesc.Text = "";
            edtCFOPCod.Text = "";

            edtInsMunicipal.Text = "";
            edtWWW.Text = "";
            edtMae.Text = "";
            edtPai.Text = "";
            edtNatOperacao.Text = "";
            edtLimit.Text = "";

            cbxFormaPg.SelectedIndex = -1;
            cbxDesconto.SelectedIndex = -1;
            cbxTrans.SelectedIndex = -1;
            cbxTipFrete.SelectedIndex = -1;
            cbxIndICMS.SelectedIndex = -1;
            cbxIndFinal.SelectedIndex = -1;
            cbxIndPresenca.SelectedIndex = -1;

            edtPlaca.Text = "";
            cbxUF.SelectedIndex = -1;
            edtDescCNAE.Text = "";
            edtRNTRC.Text = "";

            edtNomeCliente.Text = "";
            edtComissao.Text = "";
            edtDiaVcto.Value = 0;
            edtDiaFecha.Value = 0;
            // cbxContaContabil is not cleared above, so these rules set its value. Each loop
            // selects the account whose id matches, and if no list entry has that id the previous
            // selection stays. For "R" the combo is also disabled, and nothing here enables it
            // again. The C, F and T rules apply only when SharedVariables.apps.TipoVersao is "L";
            // "R" and "E" apply in any version.
            if (TipoDeCadastro.Equals("R"))
            {
                foreach (classContaContabil c in s_ContaContabil.ListContaContabil.Where(x => x.id == 158))
                {
                    cbxContaContabil.SelectedItem = c;
                    cbxContaContabil.IsEnabled = false;
                }
            }
            if (TipoDeCadastro.Equals("E"))
            {
                foreach (classContaContabil c in s_ContaContabil.ListContaContabil.Where(x => x.id == 147))
                {
                    cbxContaContabil.SelectedItem = c;
                }
            }
            if (SharedVariables.apps.TipoVersao.Equals("L") && TipoDeCadastro.Equals("C"))
            {
                foreach (classContaContabil c in s_ContaContabil.ListContaContabil.Where(x => x.id == 169))
                {
                    cbxContaContabil.SelectedItem = c;
                }
            }
            if (SharedVariables.apps.TipoVersao.Equals("L") && TipoDeCadastro.Equals("F"))
            {
                foreach (classContaContabil c in s_ContaContabil.ListContaContabil.Where(x => x.id == 205))
                {
                    cbxContaContabil.SelectedItem = c;
                }
            }
            if (SharedVariables.apps.TipoVersao.Equals("L") && TipoDeCadastro.Equals("T"))
            {
                foreach (classContaContabil c in s_ContaContabil.ListContaContabil.Where(x => x.id == 160))
                {
                    cbxContaContabil.SelectedItem = c;
                }
            }
            #region telefones/EMAILS
            // Clearing the shared phone and e-mail lists and detaching them from the grids empties
            // both tables. A failure is only written to the debug output, and the Refresh calls
            // after the block still run.
            try
            {
                if (sFone.ListFone != null)
                    sFone.ListFone.Clear();
                GridFone.ItemsSource = null;

                if (s_Email.ListEmail != null)
                    s_Email.ListEmail.Clear();
                GridEmail.ItemsSource = null;
            }
            catch(Exception ex) { Debug.WriteLine(ex); }

            GridFone.Items.Refresh();
            GridEmail.Items.Refresh();
            #endregion

        }

        /// <summary>
        /// Adds a named parameter whose type is left as NpgsqlDbType.Unknown for PostgreSQL to
        /// resolve. A null value is sent as DBNull.Value, so the column is set to SQL NULL.
        /// </summary>
        private static void AdicionaParametro(NpgsqlCommand pgCom, string nome, object valor)
        {
            pgCom.Parameters.Add(new NpgsqlParameter(nome, NpgsqlDbType.Unknown) { Value = valor ?? DBNull.Value });
        }
        #endregion

        #region ==============================================================================AO FECHAR O FORMS
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only for TipoDeCadastro "M" is the outcome of the last save, dialogResul, copied to
            // DialogResult, which is what the caller's ShowDialog returns.
            if (TipoDeCadastro.Equals("M")) DialogResult = dialogResul;
        }
        private void Window_Closed(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>/// ========================= ///
        /// EDITAR O CADASTRO (SALVA A EDIÇÃO) 
        /// /// ========================= ///
        /// </summary>
        private async Task<Boolean> Editar()
        {
            // The type is decided by the document without its mask: a CPF such as
            // "123.456.789-09" has 11 digits and gives "F", and a CNPJ has 14 digits and gives
            // "J", masked or unmasked.
            String Juridico = (Aux.SemFormatacao(edtCNPJ.Text).Length > 11 ? "J" : "F");
            string estadocivil = "";
            string strDataNasc = "";
            //Pegar qual é o tipo de cadastro
            Boolean cad_transportador = (TipoDeCadastro.Equals("T") ? true : false);
            Boolean cad_fornecedor = (TipoDeCadastro.Equals("F") ? true : false);
            Boolean cad_representante = (TipoDeCadastro.Equals("R") ? true : false);
            Boolean cad_client = (TipoDeCadastro.Equals("C") ? true : false);

            //Pegar o combobox ESTADO
            string UF = "";
            // Defaults kept when the matching combo is empty: "-1" for IndPresenca and CRT, and
            // null for ind_ie_dest and nat_operacao. The IBGE codes stay "" and 0 until the state
            // and city are read below.
            string IndPresenca = "-1";
            string CRT = "-1";
            string ind_ie_dest = null;
            string nat_operacao = null;
            string uf_ibge = "";
            Int32 cod_ibge = 0;
            // Wrapping SelectedItem in a one-element list makes the foreach run exactly once, with
            // c set to the selected classAuxEstado or to null when nothing is selected, so the
            // null check is the required-field test.
            List<Object> Lista1 = new List<Object>();
            Lista1.Add(cbxEstado.SelectedItem);
            foreach (classAuxEstado c in Lista1)
            {
                if (c == null)
                {
                    MessageBox.Show("O Campo Estado é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    cbxEstado.IsDropDownOpen = true;
                    return false;
                }

                UF = c.sigla;
                uf_ibge = c.cod_ibge.ToString();
                // For "M" the chosen sigla is also stored in SharedVariables.apps.MeuEstado before
                // the remaining checks, so it is kept even if a later check aborts the save.
                if (TipoDeCadastro.Equals("M"))
                {
                    SharedVariables.apps.MeuEstado = UF;
                }
            }
            //Pegar o Combobox CIDADE
            List<Object> Lista2 = new List<Object>();
            // Same one-element pattern for the city. When no city is selected, the first tab is
            // shown and the combo text is preset to SharedVariables.apps.MinhaCidade before the
            // drop-down opens.
            Lista2.Add(cbxCidades.SelectedItem);
            foreach (classCidades c in Lista2)
            {
                if (c == null)
                {
                    MessageBox.Show("O Campo Cidade é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TabCadastros.SelectedIndex = 0;
                    cbxCidades.Text = SharedVariables.apps.MinhaCidade;
                    cbxCidades.IsDropDownOpen = true;
                    cbxCidades.Focus();
                    return false;
                }
                // cod_ibge is later written into codcidade in the UPDATE and also passed to
                // CriaStringJson.
                cod_ibge = c.cod_ibge;
            }

            //Pegar o Combobox Contas Contabeis
            List<Object> Lista3 = new List<object>();
            Lista3.Add(cbxContaContabil.SelectedItem);
            foreach (classContaContabil c in Lista3)
            {
                if (c == null)
                {
                    // For "M" an empty account is not an error. The selection is read again after
                    // the combo text is set to "RECEITA"; if an item is now selected its id
                    // becomes cont_contab, otherwise cont_contab keeps its previous value.
                    if (TipoDeCadastro.Equals("M"))
                    {
                        cbxContaContabil.Text = "RECEITA";
                        Lista3 = new List<object>();
                        Lista3.Add(cbxContaContabil.SelectedItem);
                        foreach (classContaContabil x in Lista3)
                        {
                            if (x != null)
                            {
                                cont_contab = x.id;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("O Campo Conta Contábil é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabCadastros.SelectedIndex = 0;
                        TabAuxiliares.SelectedIndex = 2;
                        cbxContaContabil.IsDropDownOpen = true;
                        cbxContaContabil.Focus();
                        return false;
                    }
                }
                if (c != null) cont_contab = c.id;
            }
            //Checar o Desconto
            Boolean Achei = false;
            // A typed discount must equal the valor of some classDesconto in
            // s_Desconto.ListDesconto after decimal conversion. A value that converts to 0 is
            // accepted even if unlisted, and a null list skips the check. Example: the text "10"
            // passes only if an entry has valor 10.
            if (!cbxDesconto.Text.Equals(""))
            {
                if (s_Desconto.ListDesconto != null)
                {
                    foreach (classDesconto c in s_Desconto.ListDesconto)
                    {
                        if (c.valor == Aux.ConverterParaDecimal(cbxDesconto.Text))
                        {
                            Achei = true;
                            break;
                        }
                    }
                    if (Achei == false && Aux.ConverterParaDecimal(cbxDesconto.Text) != 0)
                    {
                        MessageBox.Show("O Desconto informado não está cadastrado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabCadastros.SelectedIndex = 1;
                        cbxDesconto.IsDropDownOpen = true;
                        return false;
                    }
                }
                // Achei is reset after each check so the prazo search below starts from false.
                Achei = false;
            }
            else
            {
                // An empty discount is written back as "0", which later becomes the
                // tabela_desconto parameter.
                cbxDesconto.Text = "0";
            }
            //Checar o Prazo
            if (!cbxFormaPg.Text.Equals(""))
            {
                // The payment term must match a desc_prazo exactly, case and spacing included.
                // This only validates the text; the UPDATE writes the id_Prazo field.
                foreach (classPrazoPagamento c in s_Prazo.ListPrazo)
                {
                    if (c.desc_prazo == cbxFormaPg.Text)
                    {
                        Achei = true;
                        break;
                    }
                }
                if (Achei == false)
                {
                    MessageBox.Show("O Prazo informado não está cadastrado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                Achei = false;
            }
            //Checar o Limite de Credito caso esteja em branco é adiconado 0
            string LimiteCredito;
            // A blank limit becomes "0". Otherwise the text is converted to decimal and its string
            // passed through Aux.ReplaceVirgula; the result is placed in the UPDATE text between
            // quotes rather than bound as a parameter.
            if (edtLimit.Text.Equals(""))
            {
                LimiteCredito = "0";
            }
            else
                LimiteCredito = Aux.ReplaceVirgula(Aux.ConverterParaDecimal(edtLimit.Text).ToString());

            //Checar CFOP - Caso não preenchido grava zero.
            string strCFOP;
            if (edtCFOPCod.Text.Equals(""))
            {
                strCFOP = "0";
            }
            else
            {
                strCFOP = edtCFOPCod.Text;
            }
            //Colocar por padrão no modo do Frete FOB
            if (cbxTipFrete.SelectedIndex == -1)
            {
                // Gives cbxTipFrete a selection, so the Substring(0, 1) taken from its text for
                // default_pagtofrete has text to read.
                cbxTipFrete.SelectedIndex = 1;
            }
            // Only when id_clifor is -1 is the first character of the chosen CRT also stored in
            // SharedVariables.apps.CRT as an integer, before the save runs.
            if (id_clifor == -1 && cbxCRT.Text.Equals("") == false)
            {
                SharedVariables.apps.CRT = Aux.StringToInt(cbxCRT.Text.Substring(0, 1));
            }
            //SIM-1;//NÃO 2/NÃO SE APLICA 0/SE NÃO INFORMADO
            if (cbxIndPresenca.Text.Equals("") == false)
            {
                // These combos keep only the first character of their text: a text starting with
                // "1" sends "1". An empty combo keeps the default set at the top.
                IndPresenca = cbxIndPresenca.Text.Substring(0, 1);
            }
            if (cbxCRT.Text.Equals("") == false)
            {
                CRT = cbxCRT.Text.Substring(0, 1);
            }
            if (cbxIndICMS.Text.Equals("") == false)
            {
                ind_ie_dest = cbxIndICMS.Text.Substring(0, 1);
            }
            // transp_rntc becomes a quoted SQL literal with single quotes doubled, so AB'12
            // becomes 'AB''12', or the bare word null. The UPDATE below binds RNTRC from edtRNTRC
            // directly instead.
            if (!edtRNTRC.Text.Equals(""))
            {
                transp_rntc = transp_rntc.Replace("'", "");
                transp_rntc = "'" + edtRNTRC.Text.Trim().Replace("'", "''") + "'";
            }
            else
            {
                transp_rntc = "null";
            }
            // Only the first character of the marital-status text is stored. With no selection
            // estadocivil is null, which binds as SQL NULL.
            if (cbxEstCivil.SelectedIndex == -1)
            {
                estadocivil = null;
            }
            else
            {
                estadocivil = cbxEstCivil.Text.Substring(0, 1);
            }
            //Tratar DATA DE ANIVERSÁRIO
            if (cbxDataAniver.SelectedDate == null)
            {
                strDataNasc = null;
            }
            else
            {
                // DataEm_MDA selects Aux.FormatTO_MMddyyyy. Otherwise the current culture's short
                // date pattern is used with slashes turned into dots: under a dd/MM/yyyy culture,
                // 5 March 1990 gives "05.03.1990".
                if (DataEm_MDA)
                    strDataNasc = Aux.FormatTO_MMddyyyy(cbxDataAniver.SelectedDate.Value);
                else
                    strDataNasc = cbxDataAniver.SelectedDate.Value.ToShortDateString().Replace("/", ".");

            }
            //Tratar Natureza de Operacão
            if (edtNatOperacao.Text.Trim().Equals("")) nat_operacao = null; else nat_operacao = edtNatOperacao.Text.Trim();

            // For "M", or when id_clifor is -1, at least one phone must exist. The list is
            // reloaded from the database for id_clifor; if it is empty, the id is placed in
            // SharedVariables.apps.id_clifor and cad_Fone opens modally. Accepting the dialog
            // reloads the grid and continues without counting again, and cancelling aborts the
            // save.
            if (TipoDeCadastro.Equals("M") || id_clifor == -1)
            {
                await sFone.ListaFone(SharedVariables.apps.StrConn, id_clifor, -1);
                if (sFone.ListFone.Count == 0)
                {
                    MessageBox.Show("É obrigatório o preenchimento de pelo menos um telefone para o seu cadastro!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    SharedVariables.apps.id_clifor = id_clifor;
                    cad_Fone CadFone = new cad_Fone();
                    CadFone.Owner = Owner;
                    bool? result = CadFone.ShowDialog();
                    if (result==true)
                    {
                        GridFone.ItemsSource = await sFone.ListaFone(SharedVariables.apps.StrConn, id_clifor,-1);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // E-mail is required only for "M". Here the shared id is set to -1 and
            // SharedList.appl.appclassEmail is cleared before cad_email opens. As with phones, a
            // cancelled dialog aborts the save and an accepted one is not counted again.
            if (TipoDeCadastro.Equals("M") )
            {
                await s_Email.ListaEmail(SharedVariables.apps.StrConn, id_clifor);
                if (s_Email.ListEmail == null || s_Email.ListEmail.Count == 0)
                {
                    MessageBox.Show("O Cadastro do seu e-mail é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    SharedVariables.apps.id_clifor = -1;
                    if (SharedList.appl.appclassEmail != null)
                        SharedList.appl.appclassEmail.Clear();
                    cad_email CadEmail = new cad_email();
                    CadEmail.Owner = Owner;
                    bool? result = CadEmail.ShowDialog();
                    if (result==true)
                    {
                        GridEmail.ItemsSource = await s_Email.ListaEmail(SharedVariables.apps.StrConn, id_clifor);
                    }
                    else
                    {
                        return false;
                    }

                }
            }

            // Web version: the values go into the JSON string built by CriaStringJson, and the "U"
            // call to w_clifor.CRUD decides the result, which is also kept in dialogResul for
            // Window_Closing. An empty JSON string or any exception ends with false, and the SQL
            // branch does not run.
            if (SharedVariables.apps.VersaoWeb)
            {
                string StringJson = CriaStringJson(UF, cod_ibge.ToString(), id_Trans_Padrao.ToString(), uf_ibge, IndPresenca, CRT);
                try
                {
                    if (String.IsNullOrEmpty(StringJson)) return false;
                    dialogResul = await w_clifor.CRUD("U", StringJson);

                    return dialogResul;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return false;
                }
               

            }
            else
            {
                // Desktop version: one UPDATE on the row with this id_clifor. Values computed in
                // this method, such as UF, LimiteCredito, cont_contab and the day pickers, are
                // concatenated into the text, while the typed fields are bound as parameters.
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    // id_Prazo 0 writes SQL null and any other value is quoted, so 7 gives
                    // id_prazopagamento ='7'. indfinal stores cbxIndFinal's SelectedIndex, so no
                    // selection gives '-1'.
                    string UPDATE =
                    "UPDATE clifor SET " +
                    "tipojuridico ='" + Juridico +
                    "', razaosocial =@razaosocial" +
                    ", nomefantasia =@nomefantasia" +
                    ", cnpj_cpf =@cnpj_cpf" +
                    ", inscricao_ci =@inscricao_ci" +
                    ", logradouro =@logradouro" +
                    ", numero =@numero" +
                    ", complemento =@complemento" +
                    ", bairro =@bairro" +
                    ", cep =@cep" +
                    ", uf ='" + UF +
                    "', codcidade ='" + cod_ibge.ToString() +

                    "', cidade =@cidade" +
                    ", ramoatividade ='" + id_cnae +
                    "', estadocivil =@estadocivil" +
                    ", limitedecredito ='" + LimiteCredito +
                    "',  transportadorpadrao ='" + id_Trans_Padrao.ToString() +
                    "', default_pagtofrete =@default_pagtofrete" +
                    ", data_nascto =@data_nascto" +
                    ", id_prazopagamento =" + (id_Prazo == 0 ? "null" : "'" + id_Prazo.ToString() + "'") +
                    ", tabela_desconto =@tabela_desconto" +
                    ", sitcadastro ='" + Situacao +
                    "', placa_transp =@placa_transp" +
                    ", placauf_transp =@placauf_transp" +
                    ", transp_rntc =@transp_rntc" +
                    ", inscricao_municipal =@inscricao_municipal" +
                    ", identidade =@identidade" +
                    ", filiacao_mae =@filiacao_mae" +
                    ", filiacao_pai =@filiacao_pai" +
                    ", nat_operacao =@nat_operacao" +
                    ", www =@www" +
                    ", cfop =@cfop" +
                    ", uf_ibge ='" + uf_ibge +
                    "', ind_pres =@ind_pres" +
                    ", crt =@crt" +
                    ", ind_ie_dest =@ind_ie_dest" +
                    ", cont_contab ='" + cont_contab.ToString() +
                    "', indfinal='" + cbxIndFinal.SelectedIndex.ToString() +
                    "', repre_dia_vcto ='" + edtDiaVcto.Value.ToString() +
                    "', repre_dia_fechamento='" + edtDiaFecha.Value.ToString() +
                    "', crc_contador=@crc_contador where id_clifor ='" + id_clifor.ToString() + "'";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        // Line feeds are removed from the company name before trimming.
                        AdicionaParametro(pgCom, "razaosocial", edtRazao.Text.Replace("\n", "").Replace(Environment.NewLine, "").Trim());
                        AdicionaParametro(pgCom, "nomefantasia", edtFantasia.Text.Trim());
                        AdicionaParametro(pgCom, "cnpj_cpf", edtCNPJ.Text.Trim());
                        AdicionaParametro(pgCom, "inscricao_ci", edtInsEstad.Text.Trim());
                        AdicionaParametro(pgCom, "logradouro", edtEndereco.Text.Trim());
                        AdicionaParametro(pgCom, "numero", edtNumero.Text.Trim());
                        AdicionaParametro(pgCom, "complemento", edtComp.Text.Trim());
                        AdicionaParametro(pgCom, "bairro", edtBairro.Text.Trim());
                        AdicionaParametro(pgCom, "cep", edtCep.Text.Trim());
                        AdicionaParametro(pgCom, "cidade", cbxCidades.Text.Trim());
                        AdicionaParametro(pgCom, "estadocivil", estadocivil);
                        AdicionaParametro(pgCom, "default_pagtofrete", cbxTipFrete.Text.Trim().Substring(0, 1));
                        AdicionaParametro(pgCom, "data_nascto", strDataNasc);
                        // Decimal commas become dots, so "5,5" is stored as "5.5". An empty
                        // discount was already turned into "0" above.
                        AdicionaParametro(pgCom, "tabela_desconto", cbxDesconto.Text.Replace(",", "."));
                        AdicionaParametro(pgCom, "placa_transp", edtPlaca.Text.Trim());
                        AdicionaParametro(pgCom, "placauf_transp", cbxUF.Text.Trim());
                        // Empty RNTRC and CRC texts are passed as null, so the columns get SQL
                        // NULL instead of an empty string.
                        AdicionaParametro(pgCom, "transp_rntc", edtRNTRC.Text.Equals("") ? null : edtRNTRC.Text.Trim());
                        AdicionaParametro(pgCom, "inscricao_municipal", edtInsMunicipal.Text.Trim());
                        AdicionaParametro(pgCom, "identidade", edtRG.Text.Trim());
                        AdicionaParametro(pgCom, "filiacao_mae", edtMae.Text.Trim());
                        AdicionaParametro(pgCom, "filiacao_pai", edtPai.Text.Trim());
                        AdicionaParametro(pgCom, "nat_operacao", nat_operacao);
                        AdicionaParametro(pgCom, "www", edtWWW.Text.Trim());
                        AdicionaParametro(pgCom, "cfop", strCFOP);
                        AdicionaParametro(pgCom, "ind_pres", IndPresenca);
                        AdicionaParametro(pgCom, "crt", CRT);
                        AdicionaParametro(pgCom, "ind_ie_dest", ind_ie_dest);
                        AdicionaParametro(pgCom, "crc_contador", edtCRC_Contador.Text.Trim().Equals("") ? null : edtCRC_Contador.Text.Trim());
                        try
                        {
                            // The UPDATE runs synchronously on the open connection. For "M" a
                            // second statement through Update.ExcSql then sets lgpd_aceite on the
                            // row with id_clifor -1. dialogResul becomes true only after both
                            // succeed.
                            pgCom.ExecuteNonQuery();
                            if (TipoDeCadastro.Equals("M"))
                            {
                                string SQL = "update clifor set lgpd_aceite = true where id_clifor ='-1';";
                                await Update.ExcSql(SharedVariables.apps.StrConn, SQL);
                            }
                            dialogResul = true;
                        }
                        catch (Exception x)
                        {
                            // A PostgreSQL date/time range error triggers an ALTER DATABASE that
                            // sets datestyle to ISO, DMY on SharedVariables.apps.DataBaseName. It
                            // then asks for a restart and fails this save without retrying it.
                            if(x.ToString().Contains("date/time field value out of"))
                            {
                                await Update.ExcSql(SharedVariables.apps.StrConn,"ALTER DATABASE \"" + SharedVariables.apps.DataBaseName + "\" SET datestyle TO 'ISO, DMY';");
                                MessageBox.Show("Seu computador precisa ser reiniciado para que possamos terminar as configurações do sistema! Por favor não utilize o sistema antes de reiniciar seu computador!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return false;
                            }
                            // Other errors go to Aux.MessagemErrosPostgres; when it returns false,
                            // the full exception is sent with email.EnviaErro and shown. Every
                            // error path here returns false.
                            if (!Aux.MessagemErrosPostgres(x.ToString()))
                            {
                                email.EnviaErro("cad_clifor Editar()", x.ToString()); // Envia o erro por email
                                MessageBox.Show(x.ToString()); //Mostra o erro na forma padrão.
                            }
                            return false;
                        }
                    }
                    // Reached only when the UPDATE, and for "M" the lgpd_aceite statement,
                    // succeeded.
                    return true;

                }
            }
        }
    }
}
