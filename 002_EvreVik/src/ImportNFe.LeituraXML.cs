#pragma warning disable CS4014
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Windows;
using EvreVik.Selects;
using System.Windows.Controls;
using System.Linq;
using System.Management;
using EvreVik.ViewModel;
using EvreVik.sql_Insert;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Threading;
using System.Text;
using EvreVik.Functions;
using System.Threading.Tasks;
using SharedVariables;
using System.Net.Http;
using global::ViewModel;
using Npgsql;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for ImportNFe.xaml
    /// </summary>
    public partial class ImportNFe : Window
    {
        /// <summary>
        /// Opens the file dialog only after two guards pass: at least one product group must exist,
        /// and the user must agree to drop unsaved work already in GridProduto. A chosen file sets
        /// fileName and NomeArquivo and starts the read.
        /// </summary>
        public async void btnImportarNFe_Click(object sender, RoutedEventArgs e)
        {
            EvreVik.Selects.SelectGrupoProduto s_Grupo = new EvreVik.Selects.SelectGrupoProduto();
            // Only a null result blocks the import; if ListaGrupo returns an empty list instead,
            // the check passes.
            if (await s_Grupo.ListaGrupo(SharedVariables.apps.StrConn, "") == null)
            {
                MessageBox.Show("Você não possui nenhum grupo de produto cadastrado." 
                    + Environment.NewLine + Environment.NewLine +  "Para poder importar XML você precisa de pelo menos 1(Um) grupo cadastrado. Cadastre e tente novamente!",
                    "Vetrix - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Items still in GridProduto mean an earlier import is on screen and not saved;
            // answering No leaves it untouched and keeps the current fileName.
            if (GridProduto.Items.Count > 0)
            {
                MessageBoxResult result = MessageBox.Show("Seu trabalho ainda não foi salvo! Ao buscar um novo XML seu trabalho no XML atual será perdido! Salve seu trabalho antes de buscar um novo XML!"
                    + Environment.NewLine + Environment.NewLine +  "Deseja realmente buscar um novo XML?",
                    "Vetrix - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No) return;
            }
            // Both names are cleared before the dialog opens, so a cancelled dialog never leaves
            // the previous path behind.
            fileName = "";
            NomeArquivo = "";
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "NF Files(*.xml)|*.xml|All files (*.*)|*.*";
            if (dlg.ShowDialog() == true)
            {
                fileName = dlg.FileName;
                NomeArquivo = dlg.SafeFileName;
                // Hides the third-party client box; LeArquivoXML shows it again only when an item
                // has CFOP 5924 or 6924 and an owner is chosen.
                edtCliTerc.Text = "";
                gridCliTerc.Visibility = Visibility.Collapsed;
                // LeArquivoXML is async void and is not awaited, so this handler returns as soon
                // as the read reaches its first await.
                LeArquivoXML();
            }
            else
            {
                // On cancel both names stay empty, and nothing else on the form changes.
                fileName = "";
                NomeArquivo = "";
            }
        }


        /// <summary>
        /// Same import path as the button, but started by dropping a file on the grid. The file
        /// names are cleared before the unsaved-work question, so answering No still leaves
        /// fileName empty.
        /// </summary>
        private void Grid_Drop(object sender, DragEventArgs e)
        {
            fileName = "";
            NomeArquivo = "";
            string[] droppedFilePaths = new string[100];
            if (GridProduto.Items.Count > 0)
            {
                MessageBoxResult result =
              MessageBox.Show("Seu trabalho ainda não foi salvo! Ao buscar um novo XML seu trabalho no XML atual será perdido! Salve seu trabalho antes de buscar um novo XML!\r\n\r\nDeseja realmente buscar um novo XML?",
              "Vetrix - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }

            // GetData returns null when the drop holds no files, and the next line treats that as
            // a silent no-op.
            droppedFilePaths = (string[])e.Data.GetData(DataFormats.FileDrop, true);
            if (droppedFilePaths == null || droppedFilePaths.Length == 0) return;
            // Only the first dropped path is used, and the extension test ignores case because of
            // ToUpper: "nota.Xml" passes, while "nota.txt" returns without a message.
            if (!System.IO.Path.GetExtension(droppedFilePaths[0]).ToUpper().Equals(".XML")) return;
            fileName = System.IO.Path.GetFullPath(droppedFilePaths[0]);
            NomeArquivo = System.IO.Path.GetFileName(droppedFilePaths[0]);
            // Moves the side tabs back to the first page before the new invoice is loaded.
            TabLateral.SelectedIndex = 0;
            LeArquivoXML();
        }

        /// <summary>
        /// Returns null for a missing path; LeArquivoXML hands that to the MemoryStream
        /// constructor, which throws, so the failure ends in its catch block.
        /// </summary>
        private byte[] GetByteArrayFile(string Path)
        {
            if (File.Exists(Path))
            {
                return File.ReadAllBytes(Path);
            }
            else return null;
        }

        /// <summary>
        /// Prepares a value for a single-quoted SQL literal by doubling each quote, so D'AGUA
        /// becomes D''AGUA; a null value becomes an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Fills the whole form from one invoice. With XML given, the bytes are kept in XML_Imp and
        /// parsed from memory; without it, the file at fileName is read.
        /// </summary>
        private async void LeArquivoXML(byte[] XML = null)
        {

            // These per-item values are reset again at the top of each det iteration, so one
            // product's match never carries into the next.
            int id_prod = 0;
            int ax_padrao = 0;
            string cfop_entrada = "";
            string indexCFOP = "";
            string codigo = "";
            string img_check = "";
            string check_code = "";
            string check_unid = "";
            string unid_uso = "";
            bool controlar_estoque = true;

            if (XML != null) XML_Imp = XML;
            // The title switch starts at "Sim"/"S" on a green fill; later steps turn it to
            // "Não"/"N" on grey when the company is the issuer or the invoice has no duplicates.
            Toggle.HorizontalAlignment = HorizontalAlignment.Right;
            chkTitulosStatus.Text = "Sim";
            chkTitulosStatus.Tag = "S";
            Fundo.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 137, 6));
            try
            {
                // id_clifor is reset so the supplier lookup below decides it fresh; a leftover id
                // would skip the insert of a new supplier.
                id_clifor = 0;
                prod = new ObservableCollection<DetProd>();
                // General XML parameters
                XmlRootAttribute xRoot = new XmlRootAttribute();
                // The root override makes the serializer accept an nfeProc element in the fiscal
                // portal namespace as the nfeProc type.
                xRoot.ElementName = "nfeProc";
                xRoot.IsNullable = true;
                xRoot.Namespace = "http://www.portalfiscal.inf.br/nfe";

                XmlSerializer deserializer = new XmlSerializer(typeof(nfeProc), xRoot);
                if (XML == null)
                {
                    using (StreamReader sr = new StreamReader(new MemoryStream(GetByteArrayFile(fileName)), System.Text.Encoding.UTF8))
                    {
                        string xml = sr.ReadToEnd();
                        StringReader xmlReader = new StringReader(xml);
                        // A document is deserialized only if its text contains "nfeProc"; an
                        // invoice without that authorization wrapper takes the else branch and is
                        // refused.
                        if (xml.Contains("nfeProc"))
                        {
                            response = (nfeProc)deserializer.Deserialize(xmlReader);
                        }
                        else
                        {
                            // The access key is the 44 characters after the 14-character marker
                            // infNFe Id="NFe. For example, a marker at index 100 gives
                            // Substring(114, 44). The key is copied to the clipboard and opened on
                            // the public query page, then the method returns.
                            int indice1 = xml.IndexOf("infNFe Id=\"NFe");
                            string Chave = xml.Substring(indice1 + 14, 44);
                            Clipboard.SetText(Chave);
                            System.Windows.MessageBox.Show("Este XML está com problema de formatação por favor entre no site da Receita Federal e baixe um XML valido!",
                                "Vetrix - XML Inválido", MessageBoxButton.OK, MessageBoxImage.Warning);
                            Process.Start("http://www.nfe.fazenda.gov.br/portal/consultaRecaptcha.aspx?tipoConsulta=resumo&tipoConteudo=7PhJ+gAVw2g%3d&nfe=" + Chave);
                            return;
                        }
                    }
                }
                else
                {
                    // Same parsing as the file branch, reading from the byte array that was passed
                    // in instead of from disk.
                    using (StreamReader sr = new StreamReader(new MemoryStream(XML), System.Text.Encoding.UTF8))
                    {
                        string xml = sr.ReadToEnd();
                        StringReader xmlReader = new StringReader(xml);
                        if (xml.Contains("nfeProc"))
                        {
                            response = (nfeProc)deserializer.Deserialize(xmlReader);
                        }
                        else
                        {
                            int indice1 = xml.IndexOf("infNFe Id=\"NFe");
                            string Chave = xml.Substring(indice1 + 14, 44);
                            Clipboard.SetText(Chave);
                            System.Windows.MessageBox.Show("Este XML está com problema de formatação por favor entre no site da Receita Federal e baixe um XML valido!",
                                "Vetrix - XML Inválido", MessageBoxButton.OK, MessageBoxImage.Warning);
                            Process.Start("http://www.nfe.fazenda.gov.br/portal/consultaRecaptcha.aspx?tipoConsulta=resumo&tipoConteudo=7PhJ+gAVw2g%3d&nfe=" + Chave);
                            return;
                        }
                    }
                }
                // Strips punctuation so the company number matches the digit-only XML fields:
                // "12.345.678/0001-90" becomes "12345678000190".
                string myCNPJ = SharedVariables.apps.myCNPJ.Replace(".", "").Replace("-", "").Replace("/", "");
                string drive = "C";
                // Reads the serial number of the C: volume through WMI. When it equals
                // MAC_Beldaren or app.MAC_SYSALOR, the check that the invoice is addressed to this
                // company is skipped.
                ManagementObject dsk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + drive + @":""");
                dsk.Get();
                string Mac = dsk["VolumeSerialNumber"].ToString().ToUpper();
                string CNPJ_CPF = "";
                if (!Mac.Equals(SharedVariables.apps.MAC_Beldaren) && !Mac.Equals(app.MAC_SYSALOR))
                {
                    // The invoice is accepted when the recipient CNPJ or CPF equals myCNPJ; if
                    // neither matches, the form is cleared and the import stops.
                    if (response.NFe.infNFe.dest.CNPJ != null && response.NFe.infNFe.dest.CNPJ.Equals(myCNPJ)) CNPJ_CPF = response.NFe.infNFe.dest.CNPJ; 
                    if (response.NFe.infNFe.dest.CPF != null && response.NFe.infNFe.dest.CPF.Equals(myCNPJ)) CNPJ_CPF = response.NFe.infNFe.dest.CPF;
                    if (string.IsNullOrEmpty(CNPJ_CPF))
                    {
                        LimpaCampos();
                        System.Windows.MessageBox.Show("Está NFe não foi emitida para sua empresa, por isso não pode ser importada!",
                            "Vetrix - XML Inválido", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                // If this company is the issuer, title generation is switched off by default; the
                // duplicates are still loaded further down.
                if((response.NFe.infNFe.emit.CNPJ != null && response.NFe.infNFe.emit.CNPJ.Equals(myCNPJ)) || (response.NFe.infNFe.emit.CPF != null && response.NFe.infNFe.emit.CPF.Equals(myCNPJ)))
                {
                    
                    Toggle.HorizontalAlignment = HorizontalAlignment.Left;
                    chkTitulosStatus.Text = "Não";
                    chkTitulosStatus.Tag = "N";
                    Fundo.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 126, 126, 126));
                }
                 


                // Convert throws on a non-numeric number or series, and the catch block then
                // clears the form.
                num_nfe = Convert.ToInt32(Adj(response.NFe.infNFe.ide.nNF));
                serie = Convert.ToInt16(Adj(response.NFe.infNFe.ide.serie));
                chave = Adj(response.NFe.infNFe.Id);
                // Id has the form "NFe" followed by the 44-digit key, so dropping the first 3
                // characters leaves just the key.
                chave = chave.Substring(3, chave.Length - 3);
                DataEmisao = response.NFe.infNFe.ide.dhEmi;
                // Detalhes Gerais da NF
                edtNumNFe.Text = Adj(response.NFe.infNFe.ide.nNF);
                edtSerie.Text = Adj(response.NFe.infNFe.ide.serie);
                edtChave.Text = chave;
                // Seleciona informações do Emitente da Nota
                edtCNPJ.Text = response.NFe.infNFe.emit.CPF != null ? Convert.ToUInt64(Adj(response.NFe.infNFe.emit.CPF)).ToString(@"000\.000\.000\-00") : Convert.ToUInt64(Adj(response.NFe.infNFe.emit.CNPJ)).ToString(@"00\.000\.000\/0000\-00");
                edtInsEstad.Text = Adj(response.NFe.infNFe.emit.IE);
                edtInsMunicipal.Text = Adj(response.NFe.infNFe.emit.IM);
                edtRazao.Text = Adj(response.NFe.infNFe.emit.xNome).Replace("*", "").ToUpper();
                // A missing trade name falls back to the company name and is written back into
                // response, so the supplier record built below gets it too.
                if (response.NFe.infNFe.emit.xFant == null)
                {
                    edtFantasia.Text = edtRazao.Text;
                    response.NFe.infNFe.emit.xFant = edtFantasia.Text;
                }
                else edtFantasia.Text = Adj(response.NFe.infNFe.emit.xFant).Replace("*", "").ToUpper();
                edtEmisao.Text = response.NFe.infNFe.ide.dhEmi.ToShortDateString();
                edtEndereco.Text = Adj(response.NFe.infNFe.emit.enderEmit.xLgr).ToUpper();
                edtNumero.Text = Adj(response.NFe.infNFe.emit.enderEmit.nro).ToUpper();
                if (!string.IsNullOrEmpty(response.NFe.infNFe.emit.enderEmit.xCpl)) edtComp.Text = Adj(response.NFe.infNFe.emit.enderEmit.xCpl.ToUpper());
                edtBairo.Text = Adj(response.NFe.infNFe.emit.enderEmit.xBairro.ToUpper());
                // The mask turns CEP 01310100 into 01310-100.
                edtCep.Text = Convert.ToUInt64(Adj(response.NFe.infNFe.emit.enderEmit.CEP)).ToString(@"00000\-000");
                edtEstado.Text = Adj(response.NFe.infNFe.emit.enderEmit.UF);
                edtCidade.Text = Adj(response.NFe.infNFe.emit.enderEmit.xMun).ToUpper();


                // Builds a one-element list that describes the issuer as a supplier. It is
                // inserted only if the lookup by formatted CNPJ below finds no record.
                InsertCadClifor Insert = new EvreVik.sql_Insert.InsertCadClifor();
                SelectsClifor s_clifor = new EvreVik.Selects.SelectsClifor();
                Clifor = new List<classListClifor>();
                Fone = new List<classFone>();
                string xFant = "";
                if (!string.IsNullOrEmpty(response.NFe.infNFe.emit.xFant))
                {
                    xFant = response.NFe.infNFe.emit.xFant.Replace("*", "");
                }

                // The constructor is positional: person type is "F" when a CPF is present and "J"
                // otherwise. The value near the end is 2 when the state registration is empty and
                // 1 when it is not.
                Clifor.Add(new classListClifor(
                        0,
                        edtCNPJ.Text,
                        response.NFe.infNFe.emit.CPF != null ? "F" : "J",
                        Adj(response.NFe.infNFe.emit.IE),
                        Adj(response.NFe.infNFe.emit.xNome).Replace("*", "").ToUpper(),
                        Adj(response.NFe.infNFe.emit.xFant).Replace("*", "").ToUpper(),
                        Adj(xFant.ToUpper()),
                        Adj(response.NFe.infNFe.emit.enderEmit.xLgr.ToUpper()),
                        Adj(response.NFe.infNFe.emit.enderEmit.nro),
                        "",
                        Adj(response.NFe.infNFe.emit.enderEmit.xBairro.ToUpper()),
                        Convert.ToUInt64(Adj(response.NFe.infNFe.emit.enderEmit.CEP)).ToString(@"00000\-000"),
                        Adj(response.NFe.infNFe.emit.enderEmit.UF),
                        response.NFe.infNFe.emit.enderEmit.cMun,
                        Adj(response.NFe.infNFe.emit.enderEmit.xMun.ToUpper()),
                        DateTime.Now,
                        0,
                        "",
                        0,
                        "",
                        0,
                        0,
                        response.NFe.infNFe.transp.modFrete,
                        false,
                        true,
                        false,
                        false,
                        false,
                        "",
                        0,
                        0,
                        "A",
                        0,
                        false,
                        "",
                        0,
                        "",
                        "",
                        "",
                        "",
                        "",
                        Adj(response.NFe.infNFe.emit.IM),
                        "",
                        "",
                        "",
                        Adj(response.NFe.infNFe.ide.natOp.ToUpper()),
                        response.NFe.infNFe.emit.CRT,
                        "IMPOT. NFE",
                        0,
                        false,
                        112,
                        "",
                        0,
                        Convert.ToInt16(response.NFe.infNFe.ide.cUF),
                        0,
                        response.NFe.infNFe.emit.CRT,
                        string.IsNullOrEmpty(response.NFe.infNFe.emit.IE) ? 2 : 1,
                        "",
                        0,
                        0,
                        0,
                        0,
                        "",
                        0,
                        false,
                        ""));
                // --------------- Seleciona Fone --------------   
                if (response.NFe.infNFe.emit.enderEmit.fone != null)
                {
                    // Normalises the phone number: one leading zero is dropped and the next two
                    // digits become the area code. "01133334444" gives area "11" and "3333-4444";
                    // a nine-digit number splits 5-4, and other lengths are kept without a hyphen.
                    string xFone = response.NFe.infNFe.emit.enderEmit.fone;
                    string fone = "";
                    if (xFone.Substring(0, 1).Equals("0"))
                    {
                        xFone = xFone.Substring(1, xFone.Length - 1);
                    }

                    fone = xFone.Substring(2, xFone.ToString().Length - 2);
                    if (fone.Length == 8)
                        fone = fone.Substring(0, 4) + "-" + fone.Substring(4, 4);
                    else if (fone.Length == 9) fone = fone.Substring(0, 5) + "-" + fone.Substring(5, 4);

                    BitmapImage Img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/industria_16x16.png", UriKind.RelativeOrAbsolute));
                    // The area code is taken from the first two digits of the number after the
                    // zero was removed.
                    Fone.Add(new classFone(0, 0, 2, xFone.Substring(0, 2), fone, "", 4, "", Img));
                }
                // ------------Fim Seleciona Fone --------------

                Progress(true);
                // Looks the supplier up by the formatted CNPJ. If several records match, the last
                // one wins for id_clifor, the accounting account and the combo box selection.
                await s_Clifor.ListaClifor(SharedVariables.apps.StrConn, "TODOS", "CNPJ-CPF", edtCNPJ.Text);
                foreach (classListClifor cl in s_Clifor.ListClifor)
                {
                    id_clifor = cl.id_clifor;
                    id_conta_contabil = cl.cont_contab;
                    razaosocial = (cl.razaosocial);
                    foreach (classContaContabil cc in s_ContaContabil.ListContaContabil.Where(x => x.id == cl.cont_contab))
                    {
                        cbxContaContabil.SelectedItem = cc;
                    } 
                }
                // No supplier was found: insert it, read its new id back by CNPJ, and save the
                // phone only when that id is non-zero; the unbraced if governs the InsertFone
                // line.
                if (id_clifor == 0)
                {
                    // A failed insert hides the progress indicator itself, because this return
                    // skips the Progress(false) at the end.
                    if (!await Insert.InsertClifor(SharedVariables.apps.StrConn, Clifor))
                    {
                        System.Windows.MessageBox.Show("Uma Falha ocorreu por favor tente outra vez... ",
                                "Vetrix - XML Inválido", MessageBoxButton.OK, MessageBoxImage.Warning);
                        Progress(false);
                        return;
                    }
                    id_clifor = await s_Selects.VerificExistFornecedor(SharedVariables.apps.StrConn, edtCNPJ.Text);
                    if (id_clifor != 0)
                   
                    await Insert.InsertFone(SharedVariables.apps.StrConn, Fone, id_clifor);
                }

                // Titles are numbered locally from 1, one for each duplicate in order.
                int id_titulo = 0;
                s_Duplicata.ListCadTitulo = new ObservableCollection<classCadastroTitulo>();
                // An invoice without a billing section produces no titles, so the switch is set to
                // "Não".
                if (response.NFe.infNFe.cobr == null)
                {
                    Toggle.HorizontalAlignment = HorizontalAlignment.Left;
                    chkTitulosStatus.Text = "Não";
                    chkTitulosStatus.Tag = "N";
                    Fundo.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 126, 126, 126));
                }
                else
                {
                    if (response.NFe.infNFe.cobr.dup != null)
                    {
                        // A contabil account the user selected in the combo box overrides the
                        // account taken from the supplier record.
                        var dg = cbxContaContabil.SelectedItem;
                        if (dg is classContaContabil contContab) id_conta_contabil = contContab.id;
                        foreach (nfeProcNFeInfNFeCobrDup c in response.NFe.infNFe.cobr.dup)
                        {
                            id_titulo += 1;
                            // Each duplicate becomes a payable ("PAG") title. It carries the
                            // invoice number and series from the text boxes, the issue date, the
                            // due date dVenc and the value vDup.
                            s_Duplicata.ListCadTitulo.Add(new classCadastroTitulo(
                                id_titulo,
                                id_clifor,
                                0,
                                Convert.ToUInt32(edtNumNFe.Text),
                                Convert.ToInt16(edtSerie.Text),
                                Adj(c.nDup),
                                DataEmisao,
                                c.dVenc,
                                c.vDup,
                                "PAG",
                                id_conta_contabil,
                                "",
                                false,
                                0,
                                "",
                                0,
                                0,
                                "",
                                1,
                                false,
                                0,
                                0,
                                0,
                                0,
                                ""
                                ));

                        }
                        GridTitulos.ItemsSource = s_Duplicata.ListCadTitulo;
                    }
                    else
                    {
                        // A billing section without duplicates is handled like a missing one.
                        Toggle.HorizontalAlignment = HorizontalAlignment.Left;
                        chkTitulosStatus.Text = "Não";
                        chkTitulosStatus.Tag = "N";
                        Fundo.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 126, 126, 126));
                    }
                } 

                // Set to false when any item is linked to more than one local product; that leaves
                // the OK action disabled.
                bool LiberaBotoes = true;
                foreach (nfeProcNFeInfNFeDet c in response.NFe.infNFe.det)
                {
                    img_check = "";
                    check_code = "";
                    check_unid = "";
                    codigo = "";
                    id_prod = 0;
                    cfop_entrada = "";
                    indexCFOP = "";
                    // The first lookup finds local products linked to this supplier's product
                    // code; a null result becomes an empty list, so Count is safe below.
                    List<SelectsTelaXml.prodFornecedor> myList = await s_Selects.BuscaMeuCodigo(SharedVariables.apps.StrConn, c.prod.cProd, id_clifor, 0) ?? new List<SelectsTelaXml.prodFornecedor>();

                    // With no supplier link, the item's barcode is tried instead.
                    if((myList == null || myList.Count == 0) && !string.IsNullOrEmpty(c.prod.cEAN)) 
                    {
                        await s_produ.ListaProduto(SharedVariables.apps.StrConn, c.prod.cEAN, "BARRA", 0, false);
                        // More than one product has this barcode, so the user picks one in the
                        // product table filtered by the EAN. Confirming replaces ListProduto with
                        // the chosen app.Produto.
                        if(s_produ.ListProduto != null && s_produ.ListProduto.Count > 1)
                        {
                            Tabela_Produto TabelaDeProduto = new Tabela_Produto();
                            TabelaDeProduto.Owner = this.Owner;


                            TabelaDeProduto.Width = 800;
                            TabelaDeProduto.Height = 400;

                            TabelaDeProduto.gridPesquisar.Visibility = Visibility.Collapsed;
                            TabelaDeProduto.gridDescProdXML.Visibility = Visibility.Visible;
                            TabelaDeProduto.txtProdXML.Text = c.prod.xProd;

                            TabelaDeProduto.Title = "Código de barra com multiplas entradas... Escolha um produto para usar na importação";
                            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
                            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;

                            TabelaDeProduto.edtBusca.Text = c.prod.cEAN;
                            TabelaDeProduto.BuscaApenProdPDV("P", true);
                            TabelaDeProduto.DefineTipoTelaChamada("CUPOM_FISCAL");

                            if (TabelaDeProduto.ShowDialog() == true)
                            {
                                s_produ.ListProduto = app.Produto;
                            }
                        }
                        int myid_prod = 0;
                        // Only when exactly one product is left does it become the sole entry in
                        // myList, copying its code, unit, stock flag and entry CFOP.
                        if (s_produ.ListProduto != null && s_produ.ListProduto.Count > 0 && s_produ.ListProduto.Count < 2)
                        {
                            foreach (global::ViewModel.classProduto p in s_produ.ListProduto)
                            {
                                myid_prod = p.id_prod;
                                myList.Clear();
                                myList.Add(new SelectsTelaXml.prodFornecedor(0, p.id_prod, p.codigo, p.descricao, p.unid_uso, p.ax_padrao, p.controlar_estoque, p.cfop_entrada.ToString()));
                            }
                        }
                        
                        // For barcodes without spaces, the barcode/NCM pair is sent remotely
                        // without waiting. Then the local NCM data is loaded and copied into the
                        // product's NCM, CEST and EX TIPI fields.
                        if (!c.prod.cEAN.Equals("") && !c.prod.cEAN.Contains(" "))
                        {
                            FazUpdateWS($"insert into ssl_ncm (cod_barra, ncm) values ('{SqlText(c.prod.cEAN)}','{SqlText(c.prod.NCM)}');");
                            ViewModel.SelectNCM s_NCM = new ViewModel.SelectNCM();
                            await s_NCM.ListaNCM(SharedVariables.apps.StrConn, c.prod.NCM.ToString());

                            // myid_prod ends as the id of the last listed product and stays 0 if
                            // the list is empty.
                            foreach (global::ViewModel.classProduto p in s_produ.ListProduto) myid_prod = p.id_prod;

                            foreach (ViewModel.classNCM item in s_NCM.ListNCM) {
                                await sql.ExcSql(SharedVariables.apps.StrConn, $"update produto_cad set cod_ncm='{SqlText(item.ncm)}', cod_cest='{SqlText(item.cest)}', extipi='{SqlText(item.ex)}' where id_prod='{myid_prod.ToString()}';");
                            }
                        }
                    }

                    

                    // Several local products linked to one supplier code block saving: the message
                    // lists every link and LiberaBotoes becomes false. Processing still continues
                    // with the last link.
                    if (myList.Count > 1)
                    {
                        string Msg = "Está Nota Fiscal não pode ser importada porque o produto " + c.prod.cProd + " - " + c.prod.xProd + " está vinculado diversas vezes nos seguintes produtos:\r\n\r\n";
                        foreach (SelectsTelaXml.prodFornecedor y in myList)
                        {
                            Msg = Msg + y.codigo + " - " + y.descricao + ";\r\n";
                        }
                        Msg += "\r\nPor favor corrija essas entradas e tente novamente. O código do fornecedor deve ser único para cada um de seus produtos.";
                        System.Windows.MessageBox.Show(Msg, "Vetrix - Importação de XML", MessageBoxButton.OK, MessageBoxImage.Warning);
                        LiberaBotoes = false;
                    }
                    // The last link in the list supplies the product data; a red check mark and
                    // check_code "T" flag the item as linked.
                    if (myList != null && myList.Count() > 0)
                    {
                        foreach (SelectsTelaXml.prodFornecedor i in myList)
                        {
                            id_prod = i.id_prod;
                            codigo = i.codigo;
                            img_check = @"/Icons;component/Imagens_16x16/Checks/mark_vermelho.png";
                            check_code = "T";

                            ax_padrao = i.ax_padrao;
                            controlar_estoque = i.controlar_estoque;
                            unid_uso = i.unid_uso;
                            // Builds the entry CFOP from the product's CFOP, swapping its first
                            // digit by origin: an invoice CFOP starting with 5, 6 or 7 gives 1, 2
                            // or 3. For example, a product with 1102 and an invoice line with 6102
                            // gives "102" and then "2102".
                            if (!string.IsNullOrEmpty(i.cfop_entrada) && Aux.StringToInt(i.cfop_entrada) != 0)
                            {
                                cfop_entrada = i.cfop_entrada.Substring(1, 3);
                                indexCFOP = c.prod.CFOP.Substring(0, 1);
                            }
                            // indexCFOP stays empty when the product has no entry CFOP, so no case
                            // matches and cfop_entrada stays empty for the default below.
                            switch (indexCFOP)
                            {
                                case "5":
                                    cfop_entrada = "1" + cfop_entrada; break;
                                case "6":
                                    cfop_entrada = "2" + cfop_entrada; break;
                                case "7":
                                    cfop_entrada = "3" + cfop_entrada; break;
                            }
                        }
                    }
                    else
                    {
                        // Items without any link reset to an unmatched row that keeps stock
                        // control on.
                        id_prod = 0;
                        codigo = "";
                        img_check = "";
                        check_code = "";
                        check_unid = "";
                        ax_padrao = 0;
                        controlar_estoque = true;
                        unid_uso = "";
                        cfop_entrada = "";
                        indexCFOP = "";
                    }

                    // Without a product-specific CFOP, the default comes from the last ImpPadrao
                    // entry through ConvertCFOP; with no entries, imp is null and a null default
                    // is passed.
                    if (string.IsNullOrEmpty(cfop_entrada))
                    {
                        ClassImpostoPadrao imp = null;
                        foreach (ClassImpostoPadrao i in ImpPadrao.ListImpPadrao) imp = i;
                        cfop_entrada = ConvertCFOP(c.prod.CFOP, imp?.cfop_entrada.ToString());
                        imp = null;
                    }

                    //---------------Bloco simplesmente para pegar o código do banco de dados e não permitir que sejam inseridos codigos de unidades invalidos no banco---------------------
                    string unidCom = await s_Unid.VerifExisteUnid(SharedVariables.apps.StrConn, c.prod.uCom.ToUpper());
                    string unidTrib = await s_Unid.VerifExisteUnid(SharedVariables.apps.StrConn, c.prod.uTrib.ToUpper());

                    c.prod.uCom = !unidCom.Equals("") ? unidCom : c.prod.uCom.ToUpper();
                    c.prod.uTrib = !unidTrib.Equals("") ? unidTrib : c.prod.uTrib.ToUpper();
                    //---------------FIM bloco simplesmente para pegar o código do banco de dados e não permitir que sejam inseridos codigos de unidades invalidos no banco---------------------
                    prod.Add(new EvreVik.ViewModel.DetProd(
                          c.nItem,
                         "/Icons;component/Imagens_16x16/Lupa_16x16.png",
                     img_check,
                     check_code,
                     check_unid,
                     id_prod,
                     codigo,
                     Adj(c.prod.cProd),
                     Adj(c.prod.cEAN),
                     Adj(c.prod.xProd),
                     c.prod.NCM,
                     Adj(c.prod.CEST),
                     Adj(c.prod.CFOP),
                     Adj(cfop_entrada),
                     "/Icons;component/Imagens_16x16/arrows-Sync_16x16.png",
                     Adj(c.prod.uCom).ToUpper(),
                     c.prod.qCom,
                     c.prod.qCom,
                     c.prod.vUnCom,
                     c.prod.vProd,
                     Adj(c.prod.cEANTrib),
                     Adj(c.prod.uTrib).ToUpper(),
                     c.prod.qTrib,
                     c.prod.vUnTrib,
                     c.prod.vFrete,
                     Adj(c.prod.indTot),
                     ax_padrao,
                     controlar_estoque,
                     unid_uso,
                     0,
                     "M"
                     ));
                }
                // Items with CFOP 5924 or 6924 are goods of a third party, so the user must pick
                // their owner.
                if (prod != null)
                {
                    bool item_terc = false;
                    foreach (DetProd p in prod)
                    {
                        if (p.cFOP.Equals("5924") || p.cFOP.Equals("6924"))
                        {
                            item_terc = true;
                            break;
                        }
                    }

                    if (item_terc)
                    {
                        System.Windows.MessageBox.Show("Você deve informar quem o cliente dono dessa mercadoria!", "Vetrix - Produto de Terceiros", MessageBoxButton.OK, MessageBoxImage.Information);
                        BuscaClifor windows = new BuscaClifor();
                        windows.Owner = Owner;
                        // The chosen client is read back from SharedVariables.apps and shown in
                        // the third-party box, and its id is kept in id_cli_tercerizado.
                        if (windows.ShowDialog() == true)
                        {
                            foreach (DetProd p in prod)
                            {
                                edtCliTerc.Text = SharedVariables.apps.RazaoSocial;
                                id_cli_tercerizado = SharedVariables.apps.id_clifor;
                                gridCliTerc.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                // A key that is already recorded as imported still shows its items. The key is
                // removed from nfe_xml_baixar without waiting and the pending tree is rebuilt. The
                // method returns before the OK action is enabled or Verificacoes runs.
                if (await s_Selects.IdCabNFEntrada(SharedVariables.apps.StrConn, chave) > 0)
                {
                    GridProduto.ItemsSource = prod;
                    sql.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_xml_baixar where chave='" + SqlText(chave) + "';");
                    MontaTreeViewXMLBaixar();
                    System.Windows.MessageBox.Show("Está NFe já foi importada e não pode ser importada novamente!", "Vetrix - XML Inválido", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Progress(false);
                    return;
                }
                // The path for a new invoice: the grid shows the items and the cancel action gets
                // its active icon.
                GridProduto.ItemsSource = prod;
                imgOk.Tag = "A";
                imgCancelar.Source = new BitmapImage(new Uri("/Icons;component/Imagens_32x32/cancelar_32x32.png", UriKind.RelativeOrAbsolute));
                // Verificacoes runs only when no item had duplicate links; otherwise OK stays
                // disabled with Tag "D".
                if (LiberaBotoes)
                {
                    imgOk.Tag = "A";
                    imgCancelar.Tag = "A";
                    await Verificacoes();
                }
                else
                {
                    imgOk.Tag = "D";//Desativado
                }
            }
            catch (Exception ex)
            {
                // Any failure clears the form and hides progress. A background thread then emails
                // the exception with the file attached and shows a support message; errors while
                // sending the email are ignored.
                LimpaCampos();
                Progress(false);
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    try
                    {
                        string mybody = SharedVariables.apps.myRazaoSocial + Environment.NewLine + " Versao Atual =" + SharedVariables.apps.appVersao
                    + Environment.NewLine + " " + Environment.NewLine + " Usuario =" + SharedVariables.apps.NomeUser + Environment.NewLine + "\r\n\r\n" + ex.ToString();
                        email.paramentrosMail("Vetrix - Info XML", "erro@vetrix.example", "ERRO IMPORTAÇÃO DE XML", ex.ToString(), mybody);
                        email.AddAnexoPath(fileName);
                        email.EnviarEmail();
                    }
                    catch (Exception)
                    {
                    }
                    string bd = "\r\nNão foi possível importar esse XML. Por favor contate o suporte.";
                    System.Windows.MessageBox.Show(bd, "Vetrix - Importação de XML", MessageBoxButton.OK, MessageBoxImage.Warning);
                }).Start();
            }
            // Runs after a normal finish and after the catch. Early returns before Progress(true)
            // need no reset, and the two later returns call Progress(false) themselves.
            Progress(false);
        }

       

        /// <summary>
        /// Sends one SQL statement to the web service as UTF-8 text encoded in Base64. It is posted
        /// as the form fields Operacao=SQL and SQL under UrlWebService.
        /// </summary>
        private async Task<bool> FazUpdateWS(string Sql)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(Sql);
                string base64 = Convert.ToBase64String(bytes);

                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "SQL" },
                        { "SQL", base64}
                    };

                    var content = new FormUrlEncodedContent(values);
                    // The script path is appended directly to UrlWebService, so that setting has
                    // to end with a slash.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ControleSSL/Licencas.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    // Tabs and line breaks are removed from the reply first; only a reply
                    // containing "OK - Sucesso!" counts as success.
                    if (StringJson.Contains("OK - Sucesso!"))
                        return true;
                }
            }
            catch (Exception)
            {
            }
            // Any other reply and any exception, including network failure, return false; the one
            // caller in this method does not read the result.
            return false;
        }

    }
}
