/*
 * Drives a settings window in which a list of topics on the left picks a tab, and each tab edits
 * one group of system settings. Choosing a topic calls SelectItem, which fills that tab's controls
 * from several sources: ListConfig (rows loaded by BuscaConfigSitema), the preferential rows of
 * appr.ListConfigSQLite, the numbering lists in s_NumerosNFE or the TEF rows in sTef. btnOk_Click
 * saves only the tab shown in myTab, either through the web service client when apps.VersaoWeb is
 * set or through SQL run by CRUD, which reloads ListConfig after a successful update. The logo
 * path shares FileExt, CaminhoLogo and file between the drop, dialog and paste handlers and the
 * save, so a picture must be chosen before pressing OK on that tab. Resultado holds the last save
 * outcome and becomes the window's DialogResult when it closes.
 */
#region Usage
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Microsoft.Win32;
using Npgsql;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using EvreVik.Selects;
using SharedVariables;
using EvreVik.ViewModel;
using System.ServiceModel;

using ViewModel;
using EvreVik.Email;
using System.Threading.Tasks;
using Selects;
using EvreVik.Enumeradores;

#endregion

namespace EvreVik
{
    ///<summary>
    /// Interaction logic for ConfigSistema.xaml
    /// </summary>
    public partial class ConfigSistema : Window
    {
        /// <summary>
        /// Menu entries bound to myListConfig. The first constructor argument becomes id_myTab,
        /// which is the tab index the entry opens and the case number used by SelectItem and
        /// btnOk_Click. The list order is not the id order, so an entry's position in the list and
        /// its id usually differ.
        /// </summary>
        public ObservableCollection<TipoConfig> ItemsList { get; set; }
        /// <summary>
        /// Settings rows loaded by BuscaConfigSitema and replaced after every successful CRUD call.
        /// Most loops over it copy every row into the same controls, so with several rows the last
        /// one wins, and an empty list leaves the controls unchanged. A few loops break after the
        /// first row.
        /// </summary>
        public ObservableCollection<classConfigSistema> ListConfig { get; set; }

        /// <summary>
        /// Supplies ListDadosTef, which BuscaDadosTef fills for the TEF tab (case 14).
        /// </summary>
        SelectTef sTef = new SelectTef();
        classFoto auxFoto = new classFoto();
        Criptografia cp = new Criptografia();
        /// <summary>
        /// Source of SenhaSSLAdmin, the password that btnOKSenha_Click compares against to uncover
        /// the protected tabs.
        /// </summary>
        App app = Application.Current as App;
        /// <summary>
        /// Its ExcSql runs the plain SQL strings sent through CRUD and the margin update on tab 3.
        /// </summary>
        ClassUpdate update = new ClassUpdate();
        EnviaEmailSSL email = new EnviaEmailSSL();
        ConfigRegionais cr = new ConfigRegionais();
        ClassChamadaTEF sCTef = new ClassChamadaTEF();
        /// <summary>
        /// Holds ListNumeracaoValida, ListNumeracaoValidaNFSe and ListNumerosAtual, which its
        /// awaited queries fill before SelectItem reads them.
        /// </summary>
        SelectNumNFe s_NumerosNFE = new SelectNumNFe();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
        SelectConfigGerais sConfig = new SelectConfigGerais();
        /// <summary>
        /// Used instead of SQL whenever apps.VersaoWeb is set, for the tabs that have a web branch
        /// in btnOk_Click.
        /// </summary>
        global::ViewModel.ClassWebServiceRestFull.classWebConfigGerais wConfigGerais = new global::ViewModel.ClassWebServiceRestFull.classWebConfigGerais();

        BitmapImage imgsrc = null;
        /// <summary>
        /// Outcome of the last save in btnOk_Click. Window_Closing hands it to DialogResult, so the
        /// caller sees the result of the most recent assignment.
        /// </summary>
        bool Resultado = false;

        /// <summary>
        /// Logo extension. AddArquivo first stores it with the dot (".png") and then turns it into
        /// upper case without the dot ("PNG"). A clipboard paste sets "PNG" directly. btnOk_Click
        /// reads it to pick the encoder and to fill the formato column.
        /// </summary>
        string FileExt = "";
        /// <summary>
        /// Full path of the image the user chose, which AddArquivo copies and previews.
        /// </summary>
        string CaminhoLogo = "";
        /// <summary>
        /// Encoded logo bytes to store. A paste fills them at once, and otherwise btnOk_Click
        /// encodes them from the copied file. A null value stops the logo save with a message.
        /// </summary>
        byte[] file = null;

        /// <summary>
        /// Clipboard image after resizing to 250 by 150, kept so it can be shown and encoded as
        /// PNG.
        /// </summary>
        BitmapFrame FotoParaSalvar = null;

        /// <summary>
        /// Builds the topic list before Inicializar binds it, because Inicializar assigns ItemsList
        /// as the list's ItemsSource.
        /// </summary>
        public ConfigSistema()
        {
            InitializeComponent();

            // Each TipoConfig gets an id, a title, an icon resource path and the help text that
            // myListConfig_SelectionChanged shows. Adding an entry needs a matching tab and a
            // matching case in both SelectItem and btnOk_Click.
            ItemsList = new ObservableCollection<TipoConfig>
            {
                new TipoConfig(0, "Precisão Decimal",
                                 @"/Icons;component/Imagens_32x32/precisao_32x32.png",
                                 "Ajusta a precisão das casas decimais, esta função apenas altera a visualização de como a informação é mostrada. "+
                                             "Esta função não faz o arredondamento da informação que esta salva no sistema apenas altera como ela é visualizada."),
                new TipoConfig(2, "Logo Marca",
                                 @"/Icons;component/Imagens_32x32/foto_32x32.png",
                                 "Copie e cole usa Logo marga usando as teclas CTRL + V ou simplesmente arraste "+
                                             "e solte sua logo marca aqui. Ela será usada para decorar seus documentos e relatórios"),

                new TipoConfig(3, "Custo Médio",
                                 @"/Icons;component/Imagens_32x32/money-bag32x32.png",
                                 "O custo médio é feito considerando o valor de compra das últimas notas de entrada. " +
                                             "Aqui você pode determinar quantas notas de entrada serão consideradas para fazer o custo médio."),

                new TipoConfig(6, "Ramo de Atividade",
                                 @"/Icons;component/Imagens_32x32/industry_32x32.png",
                                 "Aqui você deve informar qual é o seu ramo de atividade, podendo optar por uma das duas opções... " +
                                             "Se você optar por Comercio os módulos referente a indústria serão ocultados de modo a " +
                                             "aprimorar o seu uso com base nos módulos que você realmente precisará."),

                new TipoConfig(13, "Tipo de Código de Produto",
                                @"/Icons;component/Imagens_32x32/NumbersSeq_32x32.png",
                                "No Falcon você pode trabalhar com código sequencial e estruturado. Código estruturado é opcional "+ 
                                            "é usado para que você possa padronizar a codificação dos seus produtos com base em critérios como "+
                                            "tipo de produto, família de produto, grupo de produto, atributos de produto, grade, entre outros"),

                new TipoConfig(10, "Quebra de Produção",
                                 @"/Icons;component/Imagens_32x32/palet-04-32X32.png",
                                 "Essa configuração permite que uma ordem de produção seja finalizada com quebra de produção."),

                new TipoConfig(1, "Identificação de Ambiente NFe",
                                 @"/Icons;component/Imagens_32x32/configure_32x32.png",
                                 "Ambiente Podução é usado para fazer uma nota fiscal real verdadeira, "+
                                             "enquanto o Ambiente Homologação é usada para realização de testes."),

                new TipoConfig(4, "Numeração da NFe",
                                 @"/Icons;component/Imagens_32x32/numeric_32x32.png",
                                 "Aqui você deve informar qual foi o último número utilizado nas suas NFe. " +
                                             "A próxima numeração será gerada apartir do número informado."),

                new TipoConfig(5, "Numeração da NFSe",
                                 @"/Icons;component/Imagens_32x32/numeric_32x32.png",
                                 "Aqui você deve informar qual foi o último número utilizado nas suas Nota Fiscal de Serviço. " +
                                             "A próxima numeração será gerada apartir do número informado."),

                new TipoConfig(8, "Informações Complementares",
                                 @"/Icons;component/Imagens_32x32/new_32x32.png",
                                 "Aqui você deve informar as Informações Complementares de interesse do Contribuinte. "+
                                             "Evite usar caracteres especiais neste campo tais como >  < & \" ' etc. "+
                                             "A Sefaz rejeitara a nota ao detectar caracteres especiais."),

                new TipoConfig(11, "Verificar CFOP Importação XML",
                                 @"/Icons;component/Imagens_32x32/document_arq32x32.png",
                                 "Verificar CFOP na importação do XML."),

                new TipoConfig(9, "Modulo Frente de Caixa",
                                 @"/Icons;component/Imagens_32x32/shop-cart_32x32.png",
                                 "O modulo frente de Caixa é destinado para vendas no balcão, onde existe "+
                                             "a necessidade de emissão de cupom para nota fiscal ao consumidor NFCe. "+
                                             "Para usar essa função é preciso antes configurar o CSC - Código de Segurança de Contribuinte."),

                new TipoConfig(7, "Tokens CSC e IBPT",
                                 @"/Icons;component/Imagens_32x32/certificate_32x32.png",
                                 "O CSC corresponde a um Código de Segurança do Contribuinte (entenda como uma senha), " +
                                             "alfanumérico, de conhecimento apenas da Secretaria de Fazenda do Estado do " +
                                             "emitente e do próprio contribuinte. Esse código é utilizado para garantir a " +
                                             "autoria e a autenticidade do DANFE NFC-e e do respectivo QR Code."),

                new TipoConfig(12, "Cashback",
                                 @"/Icons;component/Imagens_32x32/desconto_32x32.png",
                                 "Cashback é um programa de recompensa por reembolso é um programa de incentivo "+
                                             "operado por empresas e comércios, em que uma porcentagem do valor gasto é "+
                                             "devolvida ao comprador."),


                new TipoConfig(14, "TEF",
                                 @"/Icons;component/Imagens_32x32/operadora_cartao32x32.png",
                                 "TEF é a sigla para Transferência Eletrônica de Fundos. Esse sistema possibilita que " +
                                 "transações financeiras referentes a compras por cartão sejam feitas de maneira rápida e segura " +
                                 "nas operações de compra e venda.")
            };

            // Returns to the constructor at its first await, so the window can appear before the
            // settings arrive.
            Inicializar();
        }

        /// <summary>
        /// Runs from the constructor without being awaited. ListConfig stays empty until
        /// BuscaConfigSitema returns, while SelectItem and btnOk_Click iterate it.
        /// </summary>
        private async void Inicializar()
        {
            // These groups are shown again by other handlers: checkComercio_Checked shows
            // gbTipoComercio, and the tipo_comercio combo handlers show gbFotoPet.
            gbFotoPet.Visibility = Visibility.Hidden;
            gbTipoComercio.Visibility = Visibility.Hidden;
            tabHabilitaPDV.Visibility = Visibility.Hidden;
            TabCodEstruturado.Visibility = Visibility.Hidden;

            myListConfig.ItemsSource = ItemsList;

            ListConfig = new ObservableCollection<classConfigSistema>();
            ListConfig = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
            // Setting SelectedIndex raises myListConfig_SelectionChanged, which fills the title
            // and description for the first entry.
            myListConfig.SelectedIndex = 0;
            myTab.SelectedIndex = 0;

            foreach (var c in ListConfig)
            {
                // Pre-fills the decimal and average-cost spinners so that tabs 0 and 3 show stored
                // values even before SelectItem runs for them.
                edtUpDown.Value = c.casas_decimal;
                edtUpDownEntNota.Value = c.qtd_itens_custo;
                // Builds the format from the stored precision. With casas_decimal 3 the format is
                // "{0:F3}" and 1.0 prints as 1.000, using the current culture's decimal separator.
                txtExep.Text = string.Format("{0:F" + c.casas_decimal + "}", 1.0);
            }

            // Starts the NFe number at 0 until case 4 of SelectItem loads the real numbering.
            edtNumNF.Value = 0;
        }

        /// <summary>
        /// Lets other code open the window on a given topic. Setting SelectedIndex selects by
        /// position, and the loop then re-selects the entry whose id matches. For example,
        /// SelectItemNaLista(1) first highlights position 1 ("Logo Marca", id 2), then switches to
        /// the entry with id 1 and tab 1.
        /// </summary>
        public async void SelectItemNaLista(int idlista)
        {
            myListConfig.SelectedIndex = idlista;
            foreach (var c in ItemsList.Where(x => x.id_myTab == idlista))
            {
                myListConfig.SelectedItem = c;
                myTab.SelectedIndex = idlista;
            }
            await SelectItem(idlista);
        }

        /// <summary>
        /// Loading happens on mouse release. myListConfig_SelectionChanged only updates the title
        /// and description text.
        /// </summary>
        async private void myListConfig_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var item = myListConfig.SelectedItem as TipoConfig;

            if (item == null)
                return;

            myTab.SelectedIndex = item.id_myTab;

            await SelectItem(item.id_myTab);
        }

        /// <summary>
        /// Fills the controls of tab idlista from the current data. Ids without a case change
        /// nothing. It returns true whenever it finishes, so only an exception reports trouble to
        /// the awaiting caller.
        /// </summary>
        async private Task<bool> SelectItem(int idlista)
        {
            // Clears any typed password each time a topic is opened. Tabs 4, 5 and 14 then show
            // gridSenha again, so the password has to be entered again.
            edtSenha.Password = "";

            switch (idlista)
            {
                case 0:
                    foreach (var c in ListConfig)
                    {
                        edtUpDown.Value = c.casas_decimal;
                        txtExep.Text = string.Format("{0:F" + c.casas_decimal + "}", 1.0);
                    }
                    break;

                case 1:
                    foreach (var c in ListConfig)
                    {
                        // Stored 1 checks the first option and 2 checks the second. Any other
                        // value leaves both radio buttons as they were, and the same holds for
                        // tpamb_nfse below.
                        if (c.tpamb == 1)
                            checkProd.IsChecked = true;
                        else if (c.tpamb == 2)
                            checkHomo.IsChecked = true;

                        if (c.tpamb_nfse == 1)
                            checkProdNFSe.IsChecked = true;
                        else if (c.tpamb_nfse == 2)
                            checkHomoNFSe.IsChecked = true;
                    }
                    break;

                case 2:
                    // Loading runs through the dispatcher, so this case returns before the image
                    // appears.
                    CarregaLogo();
                    break;

                case 3:
                    foreach (var c in ListConfig)
                    {
                        edtUpDownEntNota.Value = c.qtd_itens_custo;

                        // Only the codes "CI" and "SI" check a box. Any other value leaves both
                        // check boxes unchanged.
                        if (c.margem_venda_tipo.Equals("CI"))
                            chkCI.IsChecked = true;
                        if (c.margem_venda_tipo.Equals("SI"))
                            chkSI.IsChecked = true;
                    }
                    break;

                case 4:
                    // Covers the numbering controls with the password grid until btnOKSenha_Click
                    // accepts the password.
                    gridSenha.Visibility = Visibility.Visible;
                    foreach (var c in appr.ListConfigSQLite.Where(x => x.preferencial.Equals("S")))
                    {
                        // Only "N" in the preferential SQLite row hides the NFCe numbering group.
                        // Any other value shows it.
                        if (c.habilit_pdv.Equals("N"))
                        {
                            groupNFCe.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            groupNFCe.Visibility = Visibility.Visible;
                        }
                    }
                    // The lowest valid numbers become the spinners' Minimum values. They are set
                    // before the current numbers are assigned below.
                    await s_NumerosNFE.MenorNumeracaoValida(SharedVariables.apps.StrConn);

                    foreach (classNumNFe x in s_NumerosNFE.ListNumeracaoValida)
                    {
                        edtNumNF.Minimum = x.nfe_num_seq;
                        edtNumSerie.Minimum = x.serie;
                        edtNumNFCe.Minimum = x.nfce_num_seq;
                        edtNumSerieNFCe.Minimum = x.serie_nfce;
                    }

                    await s_NumerosNFE.NFeNumAtual(SharedVariables.apps.StrConn);

                    foreach (classNumNFe x in s_NumerosNFE.ListNumerosAtual)
                    {
                        edtNumNF.Value = x.nfe_num_seq;
                        edtNumSerie.Value = x.serie;
                        edtNumNFCe.Value = x.nfce_num_seq;
                        edtNumSerieNFCe.Value = x.serie_nfce;

                        // Shows the number the next note will get. A current nfe_num_seq of 1500
                        // displays 1501, and the NFCe preview works the same way.
                        txtProximo.Text = (x.nfe_num_seq + 1).ToString();
                        txtProximoNFCe.Text = (x.nfce_num_seq + 1).ToString();
                    }
                    break;

                case 5:
                    gridSenha.Visibility = Visibility.Visible;
                    // Same order as case 4: lower bound first, then the current value. The series
                    // text is written by both loops, so the current-number query decides what is
                    // shown.
                    await s_NumerosNFE.MenorNumeracaoValidaNFSe(SharedVariables.apps.StrConn);
                    foreach (classNumNFe x in s_NumerosNFE.ListNumeracaoValidaNFSe)
                    {
                        edtNumNFSe.Minimum = x.nfse_num_seq;
                        edtNumSerieNFSe.Text = x.nfse_serie;
                    }

                    await s_NumerosNFE.NFeNumAtual(SharedVariables.apps.StrConn);

                    foreach (classNumNFe x in s_NumerosNFE.ListNumerosAtual)
                    {
                        edtNumNFSe.Value = x.nfse_num_seq;
                        edtNumSerieNFSe.Text = x.nfse_serie;
                        txtProximoNFSe.Text = (x.nfse_num_seq + 1).ToString();
                    }
                    foreach (var c in ListConfig)
                    {
                        // Reads the receipt-stub option from the first row only. The index is used
                        // directly as the combo's SelectedIndex.
                        cbxCanhotoNFs.SelectedIndex = c.nfs_canhoto;
                        break;
                    }
                    break;

                case 6:
                    foreach (var c in ListConfig)
                    {
                        if (c.ramo_atividade.Equals("I"))
                        {
                            // Checking checkComercio raises checkComercio_Checked, which refills
                            // cbxTipoComercio with its four items. Only after that can the Text
                            // assignment below match one of them. If the box was already checked,
                            // the event is not raised again and the existing items are used.
                            checkIndustria.IsChecked = true;
                        }
                        if (c.ramo_atividade.Equals("C"))
                        {
                            checkComercio.IsChecked = true;
                        }

                        // Maps the stored number to the combo item. Any value other than the three
                        // named kinds shows "99 - Outros".
                        if (c.tipo_comercio == (int)ClassEnum.tipo_comercio.Pet_Shop)
                            cbxTipoComercio.Text = "01 - Pet Shop";
                        else if (c.tipo_comercio == (int)ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete)
                            cbxTipoComercio.Text = "02 - Bares, Restaurante e Lanchonete";
                        else if (c.tipo_comercio == (int)ClassEnum.tipo_comercio.Pizzaria)
                            cbxTipoComercio.Text = "03 - Pizzaria";
                        else
                            cbxTipoComercio.Text = "99 - Outros";

                        edtCaminhoFotoPet.Text = c.caminho_foto_pet;
                    }
                    break;

                case 7:
                    foreach (var c in ListConfig)
                    {
                        edtId.Value = c.id_csc;
                        edtIdHomo.Value = c.id_csc_homo;

                        // A null or empty stored token shows an empty box. Otherwise the stored
                        // value goes through cp.Decrypt before display. The homologation token
                        // below follows the same rule.
                        if (!string.IsNullOrEmpty(c.csc_token))
                            edtCSC.Text = cp.Decrypt(c.csc_token);
                        else
                            edtCSC.Text = "";

                        if (!string.IsNullOrEmpty(c.csc_token_homo))
                            edtCSCHomo.Text = cp.Decrypt(c.csc_token_homo);
                        else
                            edtCSCHomo.Text = "";

                        edtTokenIBPT.Text = c.token_ibpt;
                    }
                    break;

                case 8:
                    foreach (var c in ListConfig)
                    {
                        edtInfCompl.Text = c.infcpl;
                    }

                    break;

                case 9:

                    // The PDV flag lives in the preferential SQLite row, not in ListConfig. Only
                    // "N" selects the NAO option.
                    foreach (var c in appr.ListConfigSQLite.Where(x => x.preferencial.Equals("S")))
                    {
                        if (c.habilit_pdv.Equals("N"))
                        {
                            checkHabilitSIM.IsChecked = false;
                            checkHabilitNAO.IsChecked = true;
                        }
                        else
                        {
                            checkHabilitSIM.IsChecked = true;
                            checkHabilitNAO.IsChecked = false;
                        }
                    }
                    foreach (var c in ListConfig)
                    {
                        edtCustomMsgCupom.Text = c.custom_msg_cupom;
                        cbxOpcaoImpCupom.SelectedIndex = c.opcao_impresao_cupom;
                        edtNFCeMinValor.Value = c.vrl_minimo_opcao_cupom;

                        // The minimum-value field is shown only for print option index 2, the same
                        // rule cbxOpcaoImpCupom_SelectionChanged applies when the user changes the
                        // option.
                        if (c.opcao_impresao_cupom == 2)
                            gridValorMinimoCupom.Visibility = Visibility.Visible;
                        else
                            gridValorMinimoCupom.Visibility = Visibility.Hidden;

                        edtAddTaxa.Value = c.prc_acrecimo_crediario;
                        edtMulta.Value = c.prc_multa_atraso;
                        edtJuros.Value = c.prc_juro_atraso;

                        // Refreshes the interest example from the juros value just loaded.
                        CalculaValorJuros();
                    }
                    break;

                case 10:
                    foreach (var c in ListConfig)
                    {
                        // Each yes/no pair of check boxes is set opposite to each other from one
                        // stored flag. Cases 11, 12 and 13 below use the same pattern.
                        if (c.aceita_quebra_produ)
                        {
                            chkPermiteQuebra.IsChecked = true;
                            chkNaoPermiteQuebra.IsChecked = false;
                        }
                        else
                        {
                            chkPermiteQuebra.IsChecked = false;
                            chkNaoPermiteQuebra.IsChecked = true;
                        }
                    }
                    break;

                case 11:
                    foreach (var c in ListConfig)
                    {
                        if (c.verificar_cfop_entrada)
                        {
                            chkVerifCFOP.IsChecked = true;
                            chkNaoVerifCFOP.IsChecked = false;
                        }
                        else
                        {
                            chkVerifCFOP.IsChecked = false;
                            chkNaoVerifCFOP.IsChecked = true;
                        }
                    }
                    break;

                case 12:
                    foreach (var c in ListConfig)
                    {
                        if (c.habilit_cashback)
                        {
                            chkCashbackSIM.IsChecked = true;
                            chkCashbackNAO.IsChecked = false;
                        }
                        else
                        {
                            chkCashbackSIM.IsChecked = false;
                            chkCashbackNAO.IsChecked = true;
                        }

                        edtPrcCashBack.Text = c.prc_cashback.ToString();
                    }
                    break;

                case 13:
                    foreach (var c in ListConfig)
                    {
                        if (c.prod_cod_estruturado)
                        {
                            chkCodEstru.IsChecked = true;
                            chkCodSeq.IsChecked = false;
                        }
                        else
                        {
                            chkCodEstru.IsChecked = false;
                            chkCodSeq.IsChecked = true;
                        }

                        edtUpDownQtdZeros.Value = c.qtd_zeros_num_seq;
                        // Refreshes the sample codes for the loaded zero count, alongside any
                        // update raised by the ValueChanged handler.
                        AjustaZerosDaReferencia();
                    }
                    break;

                case 14:
                    // Covers the TEF settings with the password grid, and then loads the rows from
                    // pdv_tef through sTef.
                    gridSenha.Visibility = Visibility.Visible;
                    await sTef.BuscaDadosTef(SharedVariables.apps.StrConn);

                    foreach (var c in sTef.ListDadosTef)
                    {
                        if (c.status)
                        {
                            chkTefSIM.IsChecked = true;
                            chkTefNAO.IsChecked = false;
                        }
                        else {
                            chkTefSIM.IsChecked = false;
                            chkTefNAO.IsChecked = true;
                        }

                        if (c.pode_parcelar)
                        {
                            chkPodeParcelarSIM.IsChecked = true;
                            chkPodeParcelarNAO.IsChecked = false;
                        }
                        else {
                            chkPodeParcelarSIM.IsChecked = false;
                            chkPodeParcelarNAO.IsChecked = true;
                        }

                        edtParcelas.Value = c.max_parcelas;

                        // Maps who pays the fee to the combo: "C" is index 0, "L" is 1 and "E" is
                        // 2. Any other code leaves the combo selection unchanged.
                        switch (c.quem_paga_taxa)
                        {
                            case "C":
                                cbxTaxa.SelectedIndex = 0;
                                break;

                            case "L":
                                cbxTaxa.SelectedIndex = 1;
                                break;

                            case "E":
                                cbxTaxa.SelectedIndex = 2;
                                break;
                        }
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Starts a background thread that only posts the work to the UI dispatcher. The image is
        /// assigned inside the posted lambda on the UI thread, which myLogo requires.
        /// </summary>
        private void CarregaLogo()
        {
            new System.Threading.Thread(delegate ()
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;

                Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal, new Action(async () =>
                {
                    myLogo.Source = auxFoto.DecodificarFoto(await auxFoto.SelectLogo(SharedVariables.apps.StrConn));

                    // If the stored logo decodes to nothing, the placeholder picture from the icon
                    // resources is shown instead.
                    if (myLogo.Source == null)
                    {
                        myLogo.Source = (ImageSource)new BitmapImage(new Uri(@"/Icons;component/ImagensComum/photo.png", UriKind.RelativeOrAbsolute));
                    }
                }));
            }).Start();
        }

        /// <summary>
        /// Saves the tab currently shown by myTab, whatever entry is highlighted in the list. The
        /// highlighted entry only supplies the name in the success message.
        /// </summary>
        async private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Value put into an empty minimum-value spinner on the receipt tab (case 9) before
            // saving.
            int vlrReturn = 5;

            // Must resolve to the file AddArquivo copied. FileExt is upper case without the dot by
            // now, so "PNG" gives ...\ZALLENIX\Logo.png; with nothing chosen it ends in "Logo.",
            // which does not exist.
            string Logo = SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\Logo." + FileExt.ToLower();
            var item = myListConfig.SelectedItem as TipoConfig;

            switch (myTab.SelectedIndex)
            {
                case 0:
                    if (apps.VersaoWeb)
                    {
                        Resultado = await wConfigGerais.UpdateCasaDecimal(((int)edtUpDown.Value.Value).ToString());
                    }
                    else {
                        // The desktop branch writes the spinner value into the SQL text, while the
                        // web branch sends it as an integer string.
                        Resultado = await CRUD("update config_gerais set casas_decimal = '" + edtUpDown.Value + "'");
                    }
                    break;

                case 1:
                    // Both values default to 2 when neither radio button of a pair is checked.
                    int tpamb = 2;
                    int vlrtpAmbNFSe = 2;

                    if (checkProd.IsChecked == true) tpamb = 1; else if (checkHomo.IsChecked == true) tpamb = 2;

                    if (checkProdNFSe.IsChecked == true) vlrtpAmbNFSe = 1; else if (checkHomoNFSe.IsChecked == true) vlrtpAmbNFSe = 2;

                    if (apps.VersaoWeb)
                        Resultado = await wConfigGerais.UpdateTipoAmbiente(tpamb.ToString(), vlrtpAmbNFSe.ToString());
                    else
                        Resultado = await CRUD("UPDATE config_gerais set tpamb ='" + tpamb + "', tpamb_nfse ='" + vlrtpAmbNFSe + "'");

                    // After a successful save, the homologation flag is true for any tpamb other
                    // than 1. For example, tpamb 2 sets it to true.
                    if (Resultado)
                        SharedVariables.apps.NFeHomolocacao = tpamb == 1 ? false : true;
                    break;

                case 2:
                    try
                    {
                        // A file chosen by drop or dialog was copied to Logo, so it is re-read and
                        // resized to 250 by 150 before encoding. After a paste no copy exists, and
                        // file already holds the PNG bytes.
                        if (File.Exists(Logo))
                        {
                            if (FileExt.Equals("JPG") || FileExt.Equals("JPEG"))
                                file = auxFoto.jpgCodificarFoto(auxFoto.CreateResizedImage(Logo, 250, 150, 0));
                            else if (FileExt.Equals("PNG"))
                                file = auxFoto.pngCodificarFoto(auxFoto.CreateResizedImage(Logo, 250, 150, 0));
                        }

                        // Returns before the messages and before the temporary logo is deleted at
                        // the end, and Resultado keeps its earlier value.
                        if (file == null)
                        {
                            MessageBox.Show("Selecione uma logo marca para salvar!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                        if (apps.VersaoWeb)
                        {
                            string myImagem = Convert.ToBase64String(file);
                            // The web service receives the bytes as Base64 together with the
                            // upper-case extension.
                            Resultado = await wConfigGerais.UpdateLogoMarca(myImagem, FileExt);
                        }
                        else {

                            try
                            {
                                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                                {
                                    Conex1.Open();
                                    using (NpgsqlCommand pgCom = new NpgsqlCommand("update config_gerais set logo = :logo;", Conex1))
                                    {
                                        // The logo goes in as a bytea parameter and is written to
                                        // every config_gerais row.
                                        pgCom.Parameters.Add(new NpgsqlParameter("logo", NpgsqlTypes.NpgsqlDbType.Bytea));

                                        pgCom.Parameters[0].Value = file;
                                        pgCom.ExecuteNonQuery();

                                        // Re-reads the logo just stored and passes it to
                                        // cr.updateLogo.
                                        cr.updateLogo(await auxFoto.SelectLogo(SharedVariables.apps.StrConn));
                                        Resultado = true;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A database failure here only writes to the console and leaves
                                // the handler without showing a message.
                                Console.WriteLine(ex.ToString());
                                return;
                            }
                        }

                        // The desktop branch also stores the extension ("JPG", "JPEG" or "PNG") in
                        // the formato column.
                        if (!apps.VersaoWeb)
                            Resultado = await CRUD("update config_gerais set formato ='" + FileExt + "'");
                        Resultado = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    break;

                case 3:

                    if (apps.VersaoWeb)
                    {
                        Resultado = await wConfigGerais.UpdateQtdItensCusto(((int)edtUpDownEntNota.Value.Value).ToString());
                    }
                    else
                    {
                        Resultado = await CRUD("update config_gerais set qtd_itens_custo = '" + edtUpDownEntNota.Value + "';");
                    }

                    // The margin choice goes straight through update.ExcSql instead of CRUD.
                    // ListConfig is therefore not reloaded after it, and only the qtd_itens_custo
                    // update sets Resultado.
                    if (chkCI.IsChecked == true)
                        await update.ExcSql(SharedVariables.apps.StrConn, "update config_gerais set margem_venda ='CI';");
                    else if (chkSI.IsChecked == true)
                        await update.ExcSql(SharedVariables.apps.StrConn, "update config_gerais set margem_venda ='SI';");
                    break;

                case 4:

                    if (apps.VersaoWeb)
                    {
                        Resultado = await wConfigGerais.UpdateNumNFe(((int)edtNumNF.Value.Value).ToString(), ((int)edtNumSerie.Value.Value).ToString(), ((int)edtNumNFCe.Value.Value).ToString(), ((int)edtNumSerieNFCe.Value.Value).ToString());
                    }
                    else {
                        // Writes all four numbers to every nfe_num row. SelectItem later shows
                        // them as the current values, and the next numbers are these plus one.
                        Resultado = await CRUD("update nfe_num set nfe_num_seq = '" + edtNumNF.Value
                                           + "', serie ='" + edtNumSerie.Value + "', nfce_num_seq='" +
                                            edtNumNFCe.Value + "', serie_nfce='" +
                                            edtNumSerieNFCe.Value + "'");
                    }
                    break;

                case 5:

                    if (apps.VersaoWeb)
                    {
                        Resultado = await wConfigGerais.UpdateNumNFCe(((int)edtNumNFSe.Value.Value).ToString(), edtNumSerieNFSe.Text.Trim(), cbxCanhotoNFs.SelectedIndex.ToString());
                    }
                    else {
                        // The series travels as a parameter while the number sits in the SQL text.
                        // The second update's result overwrites the first in Resultado.
                        Resultado = await CRUD("update nfe_num set nfse_num_seq = '" + edtNumNFSe.Value
                                           + "', nfse_serie = @nfse_serie;",
                                           new NpgsqlParameter("nfse_serie", edtNumSerieNFSe.Text.Trim()));

                       Resultado = await CRUD("update config_gerais set nfs_canhoto='" + cbxCanhotoNFs.SelectedIndex + "';");
                    }
                    break;

                case 6:
                    string ramo_atividade = "";

                    if (checkIndustria.IsChecked == true)
                    {
                        ramo_atividade = "I";
                    }
                    else if (checkComercio.IsChecked == true)
                    {
                        ramo_atividade = "C";
                    }

                    // The web branch sends only the activity code. The desktop branch also stores
                    // the commerce kind and the pet photo folder.
                    if (apps.VersaoWeb)
                        Resultado = await wConfigGerais.UpdateRamoAtividade(ramo_atividade);
                    else
                    {
                        // Takes the two-digit prefix of the combo text as the stored code. For
                        // example, "03 - Pizzaria" gives 3. With nothing selected the code stays
                        // Outros.
                        int tipoComercio = (int)ClassEnum.tipo_comercio.Outros;
                        if (cbxTipoComercio.SelectedIndex > -1)
                            tipoComercio = Convert.ToInt32(cbxTipoComercio.Text.Substring(0, 2));

                        // Industry always stores Outros, whatever the combo shows.
                        if (ramo_atividade.Equals("I"))
                            tipoComercio = (int)ClassEnum.tipo_comercio.Outros;

                        // btnAddPath_Click appends \FotosDoPet to the chosen folder. Picking a
                        // folder that already ends in FotosDoPet would give
                        // ...\FotosDoPet\FotosDoPet, and this collapses it back to a single level.
                        if (edtCaminhoFotoPet.Text.Contains("FotosDoPet"))
                            edtCaminhoFotoPet.Text = edtCaminhoFotoPet.Text.Replace("\\FotosDoPet\\FotosDoPet", "\\FotosDoPet");

                        Resultado = await CRUD("UPDATE config_gerais set ramo_atividade ='" + ramo_atividade + "', tipo_comercio='" + tipoComercio + "', caminho_foto_pet = @caminho_foto_pet",
                                               new NpgsqlParameter("caminho_foto_pet", edtCaminhoFotoPet.Text.Trim()));

                        // The folder is created only after the row was saved and only when a path
                        // was entered.
                        if (Resultado)
                        {
                            if (!edtCaminhoFotoPet.Text.Equals(""))
                            {
                                if (!Directory.Exists(edtCaminhoFotoPet.Text.Trim()))
                                {
                                    Directory.CreateDirectory(edtCaminhoFotoPet.Text.Trim());
                                }
                            }
                        }
                    }
                    break;

                case 7:
                    string csc_token = "";
                    string csc_token_homo = "";
                    String token_ibpt = edtTokenIBPT.Text.Trim();

                    // A blank token becomes DBNull so the column is stored as NULL. Otherwise the
                    // value from cp.Encrypt is stored. Both CSC fields and the IBPT token follow
                    // this rule.
                    if (edtCSC.Text.Trim().Equals(""))
                        csc_token = null;
                    else
                        csc_token = cp.Encrypt(edtCSC.Text.Trim());

                    if (edtCSCHomo.Text.Trim().Equals(""))
                        csc_token_homo = null;
                    else
                        csc_token_homo = cp.Encrypt(edtCSCHomo.Text.Trim());

                    if (string.IsNullOrEmpty(token_ibpt))
                        token_ibpt = null;

                    // Runs through ExecutaSqlParametrizado rather than CRUD, so ListConfig is not
                    // reloaded. Reopening this tab shows the previously loaded tokens until
                    // another CRUD refreshes the list.
                    Resultado = await ExecutaSqlParametrizado("UPDATE config_gerais set id_csc ='" + edtId.Value +
                                                                "', csc_token = @csc_token" +
                                                                ", id_csc_homo ='" + edtIdHomo.Value +
                                                                "', csc_token_homo = @csc_token_homo" +
                                                                ", token_ibpt = @token_ibpt;",
                                                                new NpgsqlParameter("csc_token", (object)csc_token ?? DBNull.Value),
                                                                new NpgsqlParameter("csc_token_homo", (object)csc_token_homo ?? DBNull.Value),
                                                                new NpgsqlParameter("token_ibpt", (object)token_ibpt ?? DBNull.Value));
                    break;

                case 8:
                    if (apps.VersaoWeb)
                        Resultado = await wConfigGerais.UpdateInfCpl(edtInfCompl.Text.Trim().Replace(Environment.NewLine, ""));
                    else
                        Resultado = await CRUD("UPDATE config_gerais set infcpl = @infcpl",
                                               new NpgsqlParameter("infcpl", edtInfCompl.Text.Trim().Replace(Environment.NewLine, "")));

                    break;

                case 9:

                    // Empty spinners become 0 so the values can be written into the SQL below and
                    // copied into ListConfig.
                    if (edtAddTaxa.Value == null)
                        edtAddTaxa.Value = 0;

                    if (edtJuros.Value == null)
                        edtJuros.Value = 0;

                    if (edtMulta.Value == null)
                        edtMulta.Value = 0;

                    // Stores the PDV flag in the local SQLite row and in the in-memory
                    // preferential entries, so cases 4 and 9 read the new value without reloading.
                    foreach (var c in appr.ListConfigSQLite.Where(x => x.preferencial.Equals("S")))
                    {
                        if (checkHabilitSIM.IsChecked == true)
                            c.habilit_pdv = "S";
                        else
                            c.habilit_pdv = "N";

                        Resultado = cr.Exec_SQLite("update ConfigGerais set habilit_pdv ='" + c.habilit_pdv + "' where preferencial = 'S'");
                    }

                    if (edtNFCeMinValor.Value == null)
                        edtNFCeMinValor.Value = vlrReturn;

                    // Each decimal is passed through Aux.ReplaceVirgula before it is placed in the
                    // SQL text. Only the receipt message travels as a parameter.
                    Resultado = await CRUD("UPDATE config_gerais set custom_msg_cupom = @custom_msg_cupom" +
                                                                 ", opcao_impresao_cupom='" + cbxOpcaoImpCupom.SelectedIndex +
                                                                 "', vrl_minimo_opcao_cupom='" + Aux.ReplaceVirgula(edtNFCeMinValor.Value.ToString()) +
                                                                 "', prc_acrecimo_crediario='" + Aux.ReplaceVirgula(edtAddTaxa.Value.ToString()) +
                                                                 "', prc_multa_atraso='" + Aux.ReplaceVirgula(edtMulta.Value.ToString()) +
                                                                 "', prc_juro_atraso='" + Aux.ReplaceVirgula(edtJuros.Value.ToString()) + "' where id = 1;",
                                                                 new NpgsqlParameter("custom_msg_cupom", edtCustomMsgCupom.Text));

                    // On success CRUD has already reloaded ListConfig, so this repeats the saved
                    // values in its first row. On failure the first row still takes the edited
                    // values.
                    foreach (var c in ListConfig)
                    {
                        c.custom_msg_cupom = edtCustomMsgCupom.Text;
                        c.opcao_impresao_cupom = cbxOpcaoImpCupom.SelectedIndex;
                        c.vrl_minimo_opcao_cupom = edtNFCeMinValor.Value.Value;
                        c.prc_acrecimo_crediario = edtAddTaxa.Value.Value;
                        c.prc_multa_atraso = edtMulta.Value.Value;
                        c.prc_juro_atraso = edtJuros.Value.Value;
                        break;
                    }
                    break;

                case 10:
                    // A bool? prints as True or False and is written quoted into the boolean
                    // column. Case 11 below works the same way.
                    Resultado = await CRUD("UPDATE config_gerais set aceita_quebra_produ ='" + chkPermiteQuebra.IsChecked + "'");
                    break;

                case 11:
                    Resultado = await CRUD("UPDATE config_gerais set verificar_cfop_entrada ='" + chkVerifCFOP.IsChecked + "'");
                    break;

                case 12:
                    // When cashback is switched on, the percentage must be above zero. For
                    // example, entering "0" shows the message, selects the field and returns
                    // without saving.
                    if (chkCashbackSIM.IsChecked == true && Aux.ConverterParaDecimal(edtPrcCashBack.Text) <= 0)
                    {
                        MessageBox.Show("A porcentagem do Cashback deve ser maior que zero!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        edtPrcCashBack.SelectAll(); edtPrcCashBack.Focus();
                        return;
                    }

                    Resultado = await CRUD("UPDATE config_gerais set habilit_cashback ='" + chkCashbackSIM.IsChecked +
                                                                "', prc_cashback ='" + Aux.ReplaceVirgula(edtPrcCashBack.Text) + "';");
                    break;


                case 13:
                    // Saving needs one of the two code types. With both unchecked the handler
                    // returns before touching Resultado.
                    if (chkCodEstru.IsChecked == false && chkCodSeq.IsChecked == false)
                    {
                        MessageBox.Show("Você precisa escolher entre um tipo de código para poder salvar!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    if (edtUpDownQtdZeros.Value == null)
                        edtUpDownQtdZeros.Value = 0;

                    int qtd = (int)edtUpDownQtdZeros.Value.Value;

                    // prod_cod_estruturado receives True or False unquoted, and the zero count is
                    // written as an integer.
                    Resultado = await CRUD("UPDATE config_gerais set prod_cod_estruturado =" + chkCodEstru.IsChecked + ", qtd_zeros_num_seq='" + qtd + "';");
                    break;

                case 14:
                    string quem_paga_taxa = "";

                    // Reverse of the mapping in SelectItem. Any index other than 0 or 1, including
                    // -1 with no selection, stores "E".
                    if (cbxTaxa.SelectedIndex == 0)
                        quem_paga_taxa = "C";
                    else if (cbxTaxa.SelectedIndex == 1)
                        quem_paga_taxa = "L";
                    else
                        quem_paga_taxa = "E";

                    Resultado = await CRUD("UPDATE pdv_tef set status =" + chkTefSIM.IsChecked +
                                                        ", pode_parcelar=" + chkPodeParcelarSIM.IsChecked +
                                                        ", max_parcelas ='" + (int)edtParcelas.Value.Value +
                                                        "', quem_paga_taxa ='" + quem_paga_taxa + "';");
                    break;
            }

            // Every case that runs to the end reports through this shared Resultado. Cases that
            // return early (a missing logo, an invalid cashback, no code type) skip both messages.
            if (Resultado)
            {
                System.Windows.MessageBox.Show(item.Name + " - Alterado Com Sucesso!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                System.Windows.MessageBox.Show("Erro ao Salvar as Informações...", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            try
            {
                // The temporary logo copy is removed after every save that gets this far, on any
                // tab. Errors while deleting are ignored.
                if (File.Exists(Logo))
                {
                    File.Delete(Logo);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs the SQL through update.ExcSql. On success it reloads ListConfig, so later
        /// SelectItem calls show what was stored. On failure it returns false and keeps the old
        /// list.
        /// </summary>
        async private Task<bool> CRUD(string Sql)
        {
            if (await update.ExcSql(SharedVariables.apps.StrConn, Sql))
            {
                ListConfig = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Same contract as the other overload, but with values sent as Npgsql parameters through
        /// ExecutaSqlParametrizado.
        /// </summary>
        async private Task<bool> CRUD(string Sql, params NpgsqlParameter[] parametros)
        {
            if (await ExecutaSqlParametrizado(Sql, parametros))
            {
                ListConfig = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Opens its own connection for each call, adds the given parameters and runs the
        /// statement. Any exception is written to the console and turned into false, so callers see
        /// only success or failure.
        /// </summary>
        async internal static Task<bool> ExecutaSqlParametrizado(string Sql, params NpgsqlParameter[] parametros)
        {
            try
            {
                using (NpgsqlConnection conexao = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    await conexao.OpenAsync();
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(Sql, conexao))
                    {
                        pgCom.Parameters.AddRange(parametros);
                        await pgCom.ExecuteNonQueryAsync();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Shows the highlighted entry's title and help text. Loading the tab is left to the mouse
        /// and programmatic paths.
        /// </summary>
        private void myListConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = myListConfig.SelectedItem as TipoConfig;

            if (item == null)
                return;

            txtTitulo.Text = item.Name;
            txtDesc.Text = item.descricao;
        }

        /// <summary>
        /// The null check guards against the event firing while the XAML loads, before txtExep
        /// exists. The sample 1.0001 shows how digits appear or vanish: a value of 2 prints 1.00
        /// and a value of 4 prints 1.0001.
        /// </summary>
        private void DecimalUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtExep != null)
                txtExep.Text = string.Format("{0:F" + edtUpDown.Value + "}", 1.0001);
        }

        /// <summary>
        /// Only the first dropped file is used. A failure is sent through email.EnviaErro and
        /// reported to the user.
        /// </summary>
        private void Logo_Drop(object sender, System.Windows.DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

            try
            {
                AddArquivo(files[0]);
            }
            catch (Exception ex)
            {
                email.EnviaErro("ConfigSistema - Logo_Drop() \r\n\r\n\r\n", ex.ToString());
                System.Windows.MessageBox.Show("Houve um erro ao ler esta imagem.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Copies the image to the Logo file under PathMeusDocumentos with a lower-case extension.
        /// For example, "Marca.PNG" becomes Logo.png. This is the name btnOk_Click rebuilds from
        /// FileExt. Copy errors are ignored.
        /// </summary>
        private void AddArquivo(string files)
        {
            CaminhoLogo = files;
            FileExt = System.IO.Path.GetExtension(files);

            try
            {
                System.IO.File.Copy(CaminhoLogo, SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\Logo" + FileExt.ToLower(), true);
            }
            catch (Exception) { }

            System.Drawing.Icon icone = System.Drawing.Icon.ExtractAssociatedIcon(files);

            // Turns ".png" into "PNG" so the checks here and in btnOk_Click compare upper-case
            // text without the dot.
            FileExt = FileExt.Replace(".", "");
            FileExt = FileExt.ToUpper();

            // The extension check comes after the copy, so a rejected file has already been copied
            // by this point.
            if (!FileExt.Equals("JPG") && !FileExt.Equals("JPEG") && !FileExt.Equals("PNG"))
            {
                MessageBox.Show("Este arquivo não é um arquivo de imagem válido.  Ex. jpg, jpeg, png", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The preview is resized to 160 by 160. The stored version is produced later at 250 by
            // 150.
            myLogo.Source = auxFoto.CreateResizedImage(CaminhoLogo, 160, 160, 0);
        }

        /// <summary>
        /// Pasting only works while the logo tab is shown. Every other tab ignores the key here.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(myTab.SelectedIndex == 2))
                return;

            if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) &&
                     (e.Key == Key.V))
            {

                if (System.Windows.Clipboard.ContainsImage())
                {
                    // Reads the clipboard through Windows Forms to get a System.Drawing.Image, and
                    // then converts it to a WPF image source as PNG.
                    System.Drawing.Image clipb = System.Windows.Forms.Clipboard.GetImage();

                    ImageSource p = auxFoto.ToImageSource(clipb, System.Drawing.Imaging.ImageFormat.Png);

                    myLogo.Source = p;

                    FotoParaSalvar = auxFoto.CreateResizedImage(p, 250, 150, 0);

                    // Fills FileExt and file at once, so btnOk_Click can save without a copied
                    // file: its File.Exists check fails and the bytes from here are used.
                    FileExt = "PNG";

                    myLogo.Source = FotoParaSalvar;

                    file = auxFoto.pngCodificarFoto(FotoParaSalvar);
                }
            }
        }

        /// <summary>
        /// The filter offers JPG, JPEG and PNG, plus all files. AddArquivo still rejects other
        /// extensions.
        /// </summary>
        private void btnAddLogo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = "Image Files(*.jpg;*jpeg;*.png;)|*.jpg;*.jpeg;*.png;|All files (*.*)|*.*";

                if (dialog.ShowDialog() == true)
                {
                    AddArquivo(dialog.FileName);
                }
            }
            catch (Exception ex)
            {
                // Access problems are recognised by the exception text and shown to the user.
                // Every other error is sent through email.EnviaErro.
                if (ex.ToString().Contains("System.UnauthorizedAccessException"))
                {
                    System.Windows.MessageBox.Show("O PrinoMex não conseguiu ler e/ou salvar essa imagem. O Acesso foi negado, ou o arquivo esta sendo usado por outro processo!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                email.EnviaErro("ConfigSistema - btnAddLogo_Click() \r\n\r\n\r\n", ex.ToString());
            }
        }

        /// <summary>
        /// Removes the stored logo through the web service or SQL. The placeholder picture is shown
        /// whatever the outcome.
        /// </summary>
        async private void btnExcluir(object sender, RoutedEventArgs e)
        {

            if (apps.VersaoWeb)
                await wConfigGerais.DeletaLogoMarca();
            else
                await CRUD("update config_gerais set logo = null");

            myLogo.Source = (ImageSource)new BitmapImage(new Uri(@"/Icons;component/ImagensComum/photo.png", UriKind.RelativeOrAbsolute));
        }

        private void edtUpDownEntNota_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        /// <summary>
        /// Keeps the next-NFe preview in step with the spinner. An empty value is reset to 0, which
        /// shows 1 as the next number.
        /// </summary>
        private void edtNumNF_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int vlrReturn = 1;

            try
            {
                if (edtNumNF.Value == null)
                    edtNumNF.Value = 0;

                if (txtProximoNFSe != null)
                    txtProximo.Text = (edtNumNF.Value + vlrReturn).ToString();
            }
            catch { }
        }

        /// <summary>
        /// Returns the last save outcome to the code that opened the window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogResult = Resultado;
        }

        /// <summary>
        /// Opens the help video in the default browser.
        /// </summary>
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=3MpfyeCd9-c");
            }
            catch (Exception)
            {
                System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=3MpfyeCd9-c");
            }
        }

        /// <summary>
        /// Shows the next NFCe number as the spinner value plus one. If the value is empty the
        /// nullable sum is null and the preview becomes empty text.
        /// </summary>
        private void EdtNumNFCe_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int vlrReturn = 1;

            try
            {
                if (txtProximoNFSe != null)
                    txtProximoNFCe.Text = (edtNumNFCe.Value + vlrReturn).ToString();
            }
            catch { }
        }

        /// <summary>
        /// Stores the chosen folder with \FotosDoPet appended. For example, D:\Dados becomes
        /// D:\Dados\FotosDoPet, and btnOk_Click creates that folder after saving.
        /// </summary>
        private void btnAddPath_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    string[] files = Directory.GetFiles(fbd.SelectedPath);
                    edtCaminhoFotoPet.Text = fbd.SelectedPath + "\\FotosDoPet";
                }
            }
        }

        /// <summary>
        /// Refills the combo each time so its items always exist before case 6 of SelectItem sets
        /// Text. It defaults to index 1, the bars and restaurants item.
        /// </summary>
        private void checkComercio_Checked(object sender, RoutedEventArgs e)
        {
            gbTipoComercio.Visibility = Visibility.Visible;

            cbxTipoComercio.Items.Clear();

            
            // The two-digit prefixes are what btnOk_Click parses as tipo_comercio, and "01" is the
            // prefix that uncovers the pet photo folder.
            cbxTipoComercio.Items.Add("01 - Pet Shop");
            cbxTipoComercio.Items.Add("02 - Bares, Restaurante e Lanchonete");
            cbxTipoComercio.Items.Add("03 - Pizzaria");
            cbxTipoComercio.Items.Add("99 - Outros");

            cbxTipoComercio.SelectedIndex = 1;
        }

        /// <summary>
        /// Hides the commerce kind and the pet photo folder whenever Comercio is unchecked.
        /// </summary>
        private void checkComercio_Unchecked(object sender, RoutedEventArgs e)
        {
            gbTipoComercio.Visibility = Visibility.Hidden;
            gbFotoPet.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the pet photo folder group only when the chosen item starts with "01".
        /// </summary>
        private void cbxTipoComercio_DropDownClosed(object sender, EventArgs e)
        {
            if (cbxTipoComercio.SelectedIndex > -1 && !cbxTipoComercio.Text.Equals(""))
            {
                if (cbxTipoComercio.Text.Substring(0, 2).Equals("01"))
                    gbFotoPet.Visibility = Visibility.Visible;
                else
                    gbFotoPet.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Reads the newly selected item rather than the combo's Text. The photo group appears only
        /// for "01" while Comercio is checked, and errors are ignored.
        /// </summary>
        private void cbxTipoComercio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cbxTipoComercio.SelectedIndex > -1 && !cbxTipoComercio.Text.Equals(""))
                {
                    string selItem = (sender as System.Windows.Controls.ComboBox).SelectedItem.ToString().Trim();

                    if (selItem.Substring(0, 2).Equals("01") && checkComercio.IsChecked == true)
                        gbFotoPet.Visibility = Visibility.Visible;
                    else
                        gbFotoPet.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the web page in the default browser and ignores any failure.
        /// </summary>
        private void txtSite_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://deolhonoimposto.ibpt.org.br/Usuario/CriarConta");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lets through only number-row and keypad digits and marks every other key as handled.
        /// Comma, Backspace and arrow keys are blocked too.
        /// </summary>
        private void edtPrcCashBack_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
        }

        /// <summary>
        /// The null check guards against the event firing before the grid exists. Print option
        /// index 2 shows the minimum-value field.
        /// </summary>
        private void cbxOpcaoImpCupom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (gridValorMinimoCupom != null)
            {
                if (cbxOpcaoImpCupom.SelectedIndex == 2)
                    gridValorMinimoCupom.Visibility = Visibility.Visible;
                else
                    gridValorMinimoCupom.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Refreshes the interest example when the field loses focus, and on Enter through
        /// edtJuros_KeyUp below.
        /// </summary>
        private void edtJuros_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaValorJuros();
        }

        private void edtJuros_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
                CalculaValorJuros();
        }

        /// <summary>
        /// Shows the total for a 100-unit instalment over 20 periods, with the current culture's
        /// currency format. A juros value of 0.01 gives 100 + (100 × 0.01) × 20 = 120. An empty
        /// value shows the fixed text for 100.
        /// </summary>
        private void CalculaValorJuros()
        {
            int vlrParcela = 100; int casasDecimais = 20;

            if (edtJuros.Value != null)
            {
                txtExCalculo.Text = string.Format("{0:C2}", vlrParcela + ((vlrParcela * edtJuros.Value) * casasDecimais));
            }
            else
                txtExCalculo.Text = "R$ 100,00";
        }

        /// <summary>
        /// A matching password hides the grid for the current tab. The next SelectItem on tabs 4, 5
        /// or 14 shows the grid again with the box cleared.
        /// </summary>
        private void btnOKSenha_Click(object sender, RoutedEventArgs e)
        {
            if (edtSenha.Password.Equals(app.SenhaSSLAdmin))
            {
                gridSenha.Visibility = Visibility.Hidden;
            }
            else
            {
                MessageBox.Show("A Senha está errada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtSenha.SelectAll();
                edtSenha.Focus();
            }
        }

        private void edtUpDownQtdZeros_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AjustaZerosDaReferencia();
        }

        /// <summary>
        /// Builds a format with one more zero than the chosen count and previews codes 1 to 4. A
        /// count of 3 gives "0000", so 1 prints as 0001. An empty spinner is reset to 0, which
        /// leaves one digit.
        /// </summary>
        private void AjustaZerosDaReferencia()
        {
            try
            {
                if (edtUpDownQtdZeros.Value == null)
                    edtUpDownQtdZeros.Value = 0;

                string s = "0";
                int qtd = (int)edtUpDownQtdZeros.Value.Value;

                for (int i = 0; i < qtd; i++)
                {
                    s += "0";
                }

                // Each sample is checked for null because the handler can run before these text
                // blocks are created.
                if (txtExp1 != null) txtExp1.Text = 1.ToString(s);
                if (txtExp2 != null) txtExp2.Text = 2.ToString(s);
                if (txtExp3 != null) txtExp3.Text = 3.ToString(s);
                if (txtExp4 != null) txtExp4.Text = 4.ToString(s);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sets the homologation flag from the first settings row, using the same rule as the save
        /// on tab 1, before starting the administrative TEF operation with the "CONFIG" tag.
        /// </summary>
        async private void btnConfigTef_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ListConfig)
            {
                SharedVariables.apps.NFeHomolocacao = item.tpamb == 1 ? false : true;
                break;
            }
            await sCTef.NewTransacExecute(Muxx.Lib.ValueObjects.Enums.PWOPER.pwoperAdmin, "CONFIG", 0, 0);
        }

        /// <summary>
        /// Shows the next NFSe number as the spinner value plus one. An empty spinner gives empty
        /// text.
        /// </summary>
        private void EdtNumNFSe_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int vlrReturn = 1;

            try
            {
                if (txtProximoNFSe != null)
                    txtProximoNFSe.Text = (edtNumNFSe.Value + vlrReturn).ToString();
            }
            catch { }
        }
    }
}
