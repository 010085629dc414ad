/*
 * Lists products on promotion, lets the user edit one product's promotion dates and discount, and
 * builds an HTML marketing email from the products marked for sending, either to preview locally
 * or to upload to Dropbox and mail to a customer list. Buscar fills sProd.ListProdPromocao,
 * clicking an image cell flips an item's enviar between "T" and "F", and the count of "T" items
 * sets the "A"/"D" tags that gate sending and previewing. EnviarEmail and the preview path in
 * btnOKDesc_Click both call CriaArquivoHTML, which places the marked items two per row. The fields
 * id_prod (the product being edited) and enviarEmail (send or preview) are shared between
 * handlers. The send button must set enviarEmail before the description panel's OK is pressed.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Dropbox.Api;
using EvreVik.Email;
using EvreVik.EmailMarketing;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Win32;
using Muxx.Lib;
using SharedVariables;
using ViewModel;

namespace EvreVik
{
    public partial class Promocoes : Window
    {
        /// <summary>
        /// Gives access to app.Produto, which the Tabela_Produto dialog fills with the products the
        /// user picked.
        /// </summary>
        App app = System.Windows.Application.Current as App;

        readonly Template_1 html = new Template_1();
        readonly EnviaEmailSSL emailErro = new EnviaEmailSSL();
        private readonly EnviaEmail_Cliente email = new EnviaEmail_Cliente();

        private readonly classFoto auxFoto = new classFoto();
        private readonly ClassUpdate Update = new ClassUpdate();
        SelectProduto sProd = new SelectProduto();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        readonly SelectCongGeraisLogo sGerais = new SelectCongGeraisLogo();
        SelectsClifor sMeuCad = new SelectsClifor();
        SelectFone sFone = new SelectFone();
        SelectEmail em = new SelectEmail();

        /// <summary>
        /// Holds the products that the save handler syncs into the grid list. It points at
        /// app.Produto after the add dialog; otherwise the save handler loads it by id when it is
        /// empty.
        /// </summary>
        ObservableCollection<classProduto> Produto = new ObservableCollection<classProduto>();
        /// <summary>
        /// Footer text built by BuscaMeusDados and passed to html.Rodape at the end of every
        /// generated email.
        /// </summary>
        string NotaRodaPe = "";
        /// <summary>
        /// Product that the promotion UPDATE targets. Row selection, AbreDetalhe and the add dialog
        /// set it.
        /// </summary>
        int id_prod = 0;
        /// <summary>
        /// Set to true when the form is filled from the add dialog, and reset to false by
        /// AbreDetalhe, a successful save and cancel.
        /// </summary>
        bool InsertProd = false;
        /// <summary>
        /// True only between the send button and the OK in the description panel. It is cleared
        /// whenever EnviarEmail exits and by VisualizarResultado, so that OK previews instead of
        /// sending.
        /// </summary>
        private bool enviarEmail = false;

        public Promocoes()
        {
            InitializeComponent();
            // GridPromocao is the promotion edit form and GridDescEmail is the email title and
            // description panel. Both stay hidden until a handler opens them.
            GridPromocao.Visibility = System.Windows.Visibility.Hidden;
            GridDescEmail.Visibility = System.Windows.Visibility.Hidden;
            // Both are async void, so the constructor returns before the footer and the grid data
            // arrive.
            BuscaMeusDados();
            Buscar();
        }

        /// <summary>
        /// Builds the footer as "© &lt;current year&gt; - &lt;razaosocial&gt;", then appends " -
        /// (ddd) numerofone" for each phone.
        /// </summary>
        private async void BuscaMeusDados()
        {
            await sMeuCad.ListaClifor(SharedVariables.apps.StrConn, "M", "SEM_BUSCA", "");
            var Fone = await sFone.ListaFone(SharedVariables.apps.StrConn, -1, 1);

            // The footer stays empty if either query leaves its list null.
            if (sMeuCad.ListClifor == null) return;
            if (sFone.ListFone == null) return;

            // Each pass assigns rather than appends, so only the last record's name is kept. With
            // records A and B the line becomes "© <year> - B" before the phones are added.
            foreach (classListClifor c in sMeuCad.ListClifor)
                NotaRodaPe = "© " + DateTime.Now.Year.ToString() + " - " + c.razaosocial;
            foreach (classFone c in sFone.ListFone)
                NotaRodaPe += " - (" + c.ddd + ") " + c.numerofone;
        }

        #region Buscar e Mover Colunas
        /// <summary>
        /// Reloads the grid from the search box. The count below reads sProd.ListProdPromocao
        /// rather than the returned value.
        /// </summary>
        private async void Buscar()
        {
            GridProduto.ItemsSource = await sProd.ListaProdPromocao(SharedVariables.apps.StrConn, edtBusca.Text);
            var CountEnvio = sProd.ListProdPromocao.Where(x => x.enviar.Equals("T")).Count();

            // The "A"/"D" tags on the two images are the flags that EnviarEmail and
            // VisualizarResultado test before building an email.
            if (CountEnvio > 0)
            {
                imgEnviarEmail.Tag = "A";
                imgVisualizar.Tag = "A";
            }
            else
            {
                imgEnviarEmail.Tag = "D";
                imgVisualizar.Tag = "D";
            }
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key runs a search.
            if (e.Key == Key.Return)
                Buscar();
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            Buscar();
        }
        #endregion

        #region Novo, Duplicar, Editar, Apagar
        private void btnAddProd_Click(object sender, RoutedEventArgs e)
        {
            // Product picker dialog. On OK its selection is available in app.Produto.
            Tabela_Produto abre = new Tabela_Produto
            {
                Owner = Owner,
                Width = 800,
                Height = 400,
                btnOk = { Visibility = System.Windows.Visibility.Visible },
                btnAjuda = { Visibility = System.Windows.Visibility.Hidden },
                ResizeMode = System.Windows.ResizeMode.NoResize
            };
            var Result = abre.ShowDialog();
            if (Result == true)
            {
                // Keeping this reference lets the save handler use the picked product instead of
                // querying by id.
                Produto = app.Produto;
                // Each product overwrites the form fields and id_prod, so when several products
                // are picked the form shows the last one.
                foreach (var c in app.Produto)
                {
                    InsertProd = true;
                    id_prod = c.id_prod;
                    txtProduto.Text = c.codigo + " - " + c.descricao;
                    tgPromoAtivar.trocaStatus(c.em_promocao);
                    cbxDtInicial.SelectedDate = c.data_ini_promo;
                    cbxDatafinal.SelectedDate = c.data_fim_promo;
                    // The normal price comes from valor_venda here, while AbreDetalhe uses the
                    // row's vlr_normal_venda.
                    edtVlrNormalVenda.Text = c.valor_venda.ToString();
                    edtMarDesc.Value = c.prc_desc_promo;
                    edtNovoVlrVenda.Value = c.vlr_desc_promo;
                    GridPromocao.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region Enviar Email, Visualizar
        /// <summary>
        /// Only fills the default texts, shows the description panel and arms the flag. Sending
        /// starts when btnOKDesc_Click sees enviarEmail and calls EnviarEmail.
        /// </summary>
        private void btnEnviarEmail_Click(object sender, RoutedEventArgs e)
        {
            TextoFixo();
            GridDescEmail.Visibility = Visibility.Visible;
            enviarEmail = true;
        }

        /// <summary>
        /// Runs the parity, tag and sender checks, then builds the HTML (which uploads the logo and
        /// photos) and uploads the page itself. It then puts the page link into the emailed copy,
        /// loads the recipients, asks for confirmation and sends from a background thread.
        /// </summary>
        private async void EnviarEmail()
        {
            string strHTML;
            var CountEnvio = sProd.ListProdPromocao.Where(x => x.enviar.Equals("T")).Count();
            // Zero marked items passes this parity test. What stops an empty email is the Tag
            // check below, where "D" means nothing is marked.
            if((CountEnvio%2)!=0)
            {
                enviarEmail = false;
                MessageBox.Show("A quantidade de produto no email dever ser multipo de 2 Ex.: 2, 4 e 6",
                            "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // After a search or a grid click, "D" means nothing is marked; after saving a
            // promotion it means an odd or zero count.
            if (imgEnviarEmail.Tag.Equals("D"))
            {
                enviarEmail = false;
                MessageBox.Show("Escolha até 6 produtos para montar o Email Marketing",
                            "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Without a sender address it opens email_config and stops. The user has to press send
            // again afterwards.
            if(string.IsNullOrEmpty(SharedVariables.apps.EmailUser))
            {
                enviarEmail = false;
                MessageBox.Show("Você não tem um email cadastrado! Cadastre antes de continuar!", "SSL Info", 
                            MessageBoxButton.OK, MessageBoxImage.Information);
                email_config  window = new email_config() { Owner = Owner };
                window.ShowDialog();
                return;
            }

            CarregaProgresBar.Visibility = Visibility.Visible;

            ClassDropBox drp = new ClassDropBox();
            // CriaArquivoHTML returns an empty string after reporting any exception, so an empty
            // result ends the send here.
            strHTML = await CriaArquivoHTML();
            if (string.IsNullOrEmpty(strHTML))
            {
                enviarEmail = false;
                CarregaProgresBar.Visibility = Visibility.Hidden;
                return;
            }
      
            // Uploads the finished page. The placeholder is replaced only in the local string
            // after the upload, so the uploaded copy still contains #LINK_HTML#.
            string Link = await drp.Run(strHTML, true);
        
            // Changes the Dropbox shared-link query from raw=1 to dl=1 before inserting the link
            // into the email body.
            strHTML = strHTML.Replace("#LINK_HTML#", Link.Replace("raw=1","dl=1"));
            // Fills em.ListEmailMarketing, the address list that the sending thread iterates.
            await em.ListaEmailMarketing(SharedVariables.apps.StrConn);

            MessageBoxResult result = MessageBox.Show("Deseja Realmente enviar o Email Marketing para seus clientes?",
                        "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // The lambda captures this local copy of the final HTML.
                    var MyEmailHtml = strHTML;

                    Thread thread = new Thread(() =>
                    {
                        // As a background thread it does not keep the process alive if the
                        // application closes during sending.
                        Thread.CurrentThread.IsBackground = true;

                        // Sends one message per address, one after another, reusing the single
                        // email instance for every recipient.
                        foreach (String c in em.ListEmailMarketing)
                        {
                            // The message is built before it is sent. This thread has no UI context, so
                            // waiting here cannot block the window.
                            email.paramentrosMail(SharedVariables.apps.id_user, SharedVariables.apps.NomeUser, c, "", "Nossa Promoções", MyEmailHtml, "Outro").GetAwaiter().GetResult();
                            email.EnviarEmail();
                        }

                        // The worker cannot touch controls, so hiding the progress bar is posted
                        // to the UI dispatcher once every address has been handled.
                        App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                        CarregaProgresBar.Visibility = Visibility.Hidden));
                    });
                    thread.Start();

                    break;
                case MessageBoxResult.No:
                    break;
            }
            // These lines run right after the thread starts, not after sending ends. The progress
            // bar is hidden here as well as later by the dispatcher call.
            enviarEmail = false;
            GridDescEmail.Visibility = Visibility.Hidden;
            CarregaProgresBar.Visibility = Visibility.Hidden;
        }

        private void mnVisualizar_Click(object sender, RoutedEventArgs e)
        {
            VisualizarResultado();
        }

        private void btnVisualizar_Click(object sender, RoutedEventArgs e)
        {
            VisualizarResultado();
        }

        /// <summary>
        /// Applies the same parity and tag checks as EnviarEmail, but only opens the description
        /// panel. With the flag cleared, OK produces a local preview.
        /// </summary>
        private void VisualizarResultado()
        {
            enviarEmail = false;
            var CountEnvio = sProd.ListProdPromocao.Where(x => x.enviar.Equals("T")).Count();
            if ((CountEnvio % 2) != 0)
            {
                enviarEmail = false;
                MessageBox.Show("A quantidade de produto no email dever ser multipo de 2 Ex.: 2, 4 e 6",
                            "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (imgEnviarEmail.Tag.Equals("D"))
            {
                MessageBox.Show("Escolha até 6 produtos para montar o Email Marketing",
                            "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }


            TextoFixo();
            GridDescEmail.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Fills the title and description with default texts only when they are empty, so text the
        /// user typed is kept.
        /// </summary>
        private void TextoFixo()
        {

            if (edtTitulo.Text.Equals(""))
                edtTitulo.Text = "Promoções do Mês";

            if (edtDescritivo.Text.Equals(""))
                edtDescritivo.Text = "Preparemos ofertas imperdíveis para você corra aproveitar!";
        }
        #endregion

        #region Cria HTML - Email/Visualizar
        /// <summary>
        /// Builds the email HTML: header, logo area, title and description, product rows, then the
        /// footer. The logo and each product photo are uploaded to a Dropbox folder named from the
        /// CNPJ, and the returned links go into the markup.
        /// </summary>
        private async Task<string> CriaArquivoHTML()
        {
            string strHTML = "";
            try
            {
                string LinkLogo = "";
                ClassDropBox drp = new ClassDropBox();

                // The folder is "/" followed by Aux.SemFormatacao applied to the stored CNPJ, and
                // every upload in this method goes there.
                string path = "/" + Aux.SemFormatacao(SharedVariables.apps.myCNPJ);
                DropboxClient client = await drp.Inicializa(path);

                ObservableCollection<classConfigGeral_Logo> Logo = await sGerais.ListaGerais(SharedVariables.apps.StrConn);
                // Every logo record is uploaded as myLogo.png, and LinkLogo keeps the link from
                // the last one.
                foreach (var c in Logo)
                    LinkLogo = await drp.UploadByteArray(client, path + "", "myLogo.png", c.logo);

                strHTML = html.CabecalhoHTML("Email Marketing");
                strHTML += html.AreaLogoMarca(LinkLogo, SharedVariables.apps.myRazaoSocial);
                strHTML += html.MensagemInformativaInicial(edtTitulo.Text, edtDescritivo.Text);

                string Link1 = "";
                string Link2 = "";
                string NomeProd1 = "";
                string NomeProd2 = "";
                decimal ValorNormal1 = 0;
                decimal ValorNormal2 = 0;
                decimal ValorPromo1 = 0;
                decimal ValorPromo2 = 0;
                // count tracks the position inside the current pair and resets after each row,
                // while Total counts all marked items seen so far.
                int count = 0;
                int Total = 0;
                foreach (var c in sProd.ListProdPromocao.Where(x => x.enviar.Equals("T")))
                {
                    count++;
                    Total++;
                    // The first item of a pair fills the left slot. The photo is uploaded under
                    // the product code plus ".jpg".
                    if (count == 1)
                    {
                        Byte[] Foto = await auxFoto.SelectByteFoto(c.id_prod, SharedVariables.apps.StrConn);
                        Link1 = await drp.UploadByteArray(client, path + "", c.codigo + ".jpg", Foto);
                        NomeProd1 = c.descricao;
                        ValorNormal1 = c.vlr_normal_venda;
                        ValorPromo1 = c.vlr_desc_promo;
                    }
                    if (count == 2)
                    {
                        Byte[] Foto = await auxFoto.SelectByteFoto(c.id_prod, SharedVariables.apps.StrConn);
                        Link2 = await drp.UploadByteArray(client, path + "", c.codigo + ".jpg", Foto);
                        NomeProd2 = c.descricao;
                        ValorNormal2 = c.vlr_normal_venda;
                        ValorPromo2 = c.vlr_desc_promo;
                    }
                    // A row is written only when the second slot is filled. With 5 marked items,
                    // rows are written after items 2 and 4, and item 5 fills slot 1 but never
                    // reaches a row. This is why callers require an even count.
                    if (count == 2)
                    {
                        strHTML += html.DuasImagemLadoLado(Link1, Link2, NomeProd1, NomeProd2, ValorNormal1, ValorNormal2, ValorPromo1, ValorPromo2);
                        Link1 = "";Link2 = ""; NomeProd1 = "";NomeProd2 = "";count = 0;
                    }
                    // Caps the email at 6 items, which is three rows. With 7 marked items the loop
                    // stops after the sixth.
                    if(Total == 6)
                    {
                        break;
                    }
                }
                    // The footer is added even when no item is marked, giving an email with no
                    // product rows.
                    strHTML += html.Rodape(NotaRodaPe);
            }
            catch (Exception ex)
            { emailErro.EnviaErro("Promocoes - CriaArquivoHTML()", ex.ToString()); strHTML = ""; }


            return strHTML;

        }

        /// <summary>
        /// Serves both buttons. When enviarEmail is set, EnviarEmail runs its own checks. Otherwise
        /// it previews: hides the panel, checks parity, writes the HTML to modelo.html in the
        /// Personal folder, opens it, then deletes it.
        /// </summary>
        private async void btnOKDesc_Click(object sender, RoutedEventArgs e)
        {
            if(enviarEmail)
            {
                EnviarEmail();
                return;
            }

            GridDescEmail.Visibility = Visibility.Hidden;
            var CountEnvio = sProd.ListProdPromocao.Where(x => x.enviar.Equals("T")).Count(); 
            if ((CountEnvio % 2) != 0)
            {
                MessageBox.Show("A quantidade de produto no email dever ser multiplo de 2 Ex.: 2, 4 e 6",
                            "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            CarregaProgresBar.Visibility = Visibility.Visible;

            string PathMeusDocumentos = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string CaminhoCompleto = PathMeusDocumentos + "\\modelo.html";
            // Creating and closing the file first empties any earlier modelo.html, so the append
            // below writes only the new HTML.
            System.IO.File.Create(CaminhoCompleto).Close();
            System.IO.TextWriter arquivo = System.IO.File.AppendText(CaminhoCompleto);
            // If CriaArquivoHTML failed it returns an empty string, so the preview file contains
            // only a blank line.
            arquivo.WriteLine(await CriaArquivoHTML());
            arquivo.Close();

            if (System.IO.File.Exists(CaminhoCompleto))
            {
                // Opens the file with whatever program is associated with .html files.
                System.Diagnostics.Process.Start(CaminhoCompleto);

                // Blocks the UI thread for 5 seconds so the viewer can open the file before it is
                // deleted.
                System.Threading.Thread.Sleep(5000);
                System.IO.File.Delete(CaminhoCompleto);

                CarregaProgresBar.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region Editar Promoção
        /// <summary>
        /// Writes the selected row's stored photo bytes to a .jpg chosen by the user, defaulting to
        /// the desktop and the product code as the file name.
        /// </summary>
        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            ClassProdPromocao Item = GridProduto.SelectedItem as ClassProdPromocao;

            if (Item == null)
                return;

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = Item.codigo + ".jpg";
                saveFileDialog.Filter = "Imagem file (*.jpg)|*.jpg";
                if (saveFileDialog.ShowDialog() == true)
                {
                    // The photo is read from the database only after the user confirms a location.
                    File.WriteAllBytes(saveFileDialog.FileName, await auxFoto.SelectByteFoto(Item.id_prod, SharedVariables.apps.StrConn));

                    MessageBox.Show("O Arquivo foi salvo no local especificado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                emailErro.EnviaErro("Promocoes - SalvarFoto_Click()", ex.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After confirmation it deletes the selected product's photo from the database and shows
        /// the "no photo" placeholder image.
        /// </summary>
        private async void ApgFoto_Click(object sender, RoutedEventArgs e)
        {
            ClassProdPromocao Item = GridProduto.SelectedItem as ClassProdPromocao;
            if (Item == null)
                return;

            try
            {
                MessageBoxResult result = MessageBox.Show("Deseja apagar está Foto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        await auxFoto.ExcluirtFoto(Item.id_prod, SharedVariables.apps.StrConn);
                        myFoto.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
            catch (Exception ex)
            {
                emailErro.EnviaErro("Promocoes - ApgFoto_Click()", ex.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void GridProduto_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AbreDetalhe();
        }

        /// <summary>
        /// Copies the selected row into the edit form. InsertProd is cleared so the form is treated
        /// as an edit of an existing row.
        /// </summary>
        private void AbreDetalhe()
        {
            ClassProdPromocao Item = GridProduto.SelectedItem as ClassProdPromocao;

            if (Item == null)
                return;
            id_prod = Item.id_prod;
            txtProduto.Text = Item.codigo + " - " + Item.descricao;
            tgPromoAtivar.trocaStatus(Item.em_promocao);
            // Sets the label from Toggled1 after trocaStatus has applied the row's em_promocao.
            if (tgPromoAtivar.Toggled1)
                txtToggle.Text = "Promoção Ativa";
            else
                txtToggle.Text = "Promoção Inativa";
            cbxDtInicial.SelectedDate = Item.data_ini_promo;
            cbxDatafinal.SelectedDate = Item.data_fim_promo;
            edtVlrNormalVenda.Text = Item.vlr_normal_venda.ToString();
            edtMarDesc.Value = Item.prc_desc_promo;
            edtNovoVlrVenda.Value = Item.vlr_desc_promo;
            InsertProd = false;
            GridPromocao.Visibility = Visibility.Visible;
            
        }

        /// <summary>
        /// Saves the form: checks that both dates are set, turns empty values into 0, recalculates
        /// the new price and runs an UPDATE. On success it syncs the in-memory list: it adds the
        /// product if it is missing, updates it if the promotion is active, and removes it if the
        /// promotion was switched off.
        /// </summary>
        private async void btnOKReajuste_Click(object sender, RoutedEventArgs e)
        {
            if (!cbxDtInicial.SelectedDate.HasValue)
            {
                MessageBox.Show("A Data Inicial é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (!cbxDatafinal.SelectedDate.HasValue)
            {
                MessageBox.Show("A Data Final é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if(edtMarDesc.Value == null)
                 edtMarDesc.Value = 0;

            if((edtNovoVlrVenda.Value) == null)
                edtNovoVlrVenda.Value = 0;

            // Calcular recomputes edtNovoVlrVenda from the discount, replacing any value typed
            // directly into the new price.
            Calcular();

            string SQL;
            // Commas are replaced with dots so the decimals reach SQL with a dot separator under a
            // comma-decimal culture. em_promocao is written from bool.ToString, which gives "True"
            // or "False".
            SQL = "UPDATE produto_cad SET em_promocao = " + tgPromoAtivar.Toggled1.ToString() +
                     ", data_ini_promo =" + Aux.FormatToDataSQL(cbxDtInicial.SelectedDate.Value) +
                     ", data_fim_promo=" + Aux.FormatToDataSQL(cbxDatafinal.SelectedDate.Value) +
                     ", prc_desc_promo='" + edtMarDesc.Value.ToString().Replace(",", ".") + "'" +
                     ", vlr_desc_promo='" + edtNovoVlrVenda.Value.ToString().Replace(",", ".") + "'" +
                     " where id_prod ='" + id_prod.ToString() + "';";

            if(await Update.ExcSql(SharedVariables.apps.StrConn, SQL))
            {
                // Editing from the grid leaves Produto empty, so the product is loaded by id.
                // After the add dialog it already holds app.Produto.
                if ( Produto == null || Produto.Count == 0)
                    Produto = await sProd.ListaProduto(SharedVariables.apps.StrConn, id_prod.ToString(), "ID", 0,  false);

                foreach (classProduto c in Produto)
                {
                    decimal em_estoque = 0;
                    // Stock comes from qtd_estq_mp when ax_padrao is 1 and from qtd_estq_pa when
                    // it is 3. Any other value leaves 0.
                    if (c.ax_padrao == 1) em_estoque = c.qtd_estq_mp;
                    if (c.ax_padrao == 3) em_estoque = c.qtd_estq_pa;
                    int count = sProd.ListProdPromocao.Where(x => x.id_prod == id_prod).Count();

                    int ContaEnvio = sProd.ListProdPromocao.Count();
                    // Counts all rows, not only marked ones. With 4 rows a saved item gets "T";
                    // with 7 rows it gets "F".
                    string Enviar = (ContaEnvio <= 6) ? "T" : "F";
                    bool PromocaoValida = true;
                    DateTime Hoje = DateTime.Now.Date;
                    // The promotion is valid when today falls within the two dates, inclusive. A
                    // start date equal to today gives dat1 = 0, which counts as valid. Outside the
                    // range, Enviar is forced to "F".
                    int dat1 = DateTime.Compare(Hoje, cbxDtInicial.SelectedDate.Value);
                    int dat2 = DateTime.Compare(Hoje, cbxDatafinal.SelectedDate.Value);
                    if (dat1 >= 0 && dat2 <= 0)
                        PromocaoValida = true;
                    else
                    {
                        PromocaoValida = false;
                        Enviar = "F";
                    }

                    // A count of zero means the product is not in the list yet, so a new row is
                    // built from the loaded product and the form values.
                    if (count == 0)
                    {
                        sProd.ListProdPromocao.Add(new ClassProdPromocao(
                                    c.id_prod, c.id_grupo, c.codigo, c.descricao, em_estoque, c.unid_uso, c.ax_padrao,
                                    c.valor_venda, tgPromoAtivar.Toggled1, cbxDtInicial.SelectedDate.Value, cbxDatafinal.SelectedDate.Value,
                                    decimal.Parse(edtMarDesc.Value.ToString()), decimal.Parse(edtNovoVlrVenda.Value.ToString()), Enviar, PromocaoValida));
                    }
                    else
                    {
                        if(tgPromoAtivar.Toggled1)
                        { //Alterar para ficar dentro da promoção ou não
                            foreach (var p in sProd.ListProdPromocao.Where(x => x.id_prod == id_prod))
                            {
                                p.em_promocao = tgPromoAtivar.Toggled1;
                                p.data_ini_promo = cbxDtInicial.SelectedDate.Value;
                                p.data_fim_promo = cbxDatafinal.SelectedDate.Value;
                                p.prc_desc_promo = decimal.Parse(edtMarDesc.Value.ToString());
                                p.vlr_desc_promo = decimal.Parse(edtNovoVlrVenda.Value.ToString());
                                p.promocao_valida = PromocaoValida;
                                p.enviar = Enviar;
                            }
                        } else
                        { //Remover da promoção
                            // Finds the index of the first row with this id. count > 0 guarantees
                            // a match, so RemoveAt gets a valid index.
                            int index = -1;
                            foreach (var p in sProd.ListProdPromocao)
                            {
                                index++;
                                if (p.id_prod == id_prod)
                                {
                                    break;
                                }
                            }

                            sProd.ListProdPromocao.RemoveAt(index);
                        }
                      
                    }
                }

                // If no source is bound yet, the list itself is bound. Otherwise Refresh makes the
                // grid re-read rows whose properties were changed in place.
                if (GridProduto.ItemsSource == null)
                    GridProduto.ItemsSource = sProd.ListProdPromocao;
                else
                    GridProduto.Items.Refresh();

                // Here the tag means parity rather than presence: an even count above zero
                // sets "A" and zero or an odd count sets "D". Only the email image is updated here, while
                // Buscar and the grid click set both images to "A" for any count above zero.
                var CountEnvio = sProd.ListProdPromocao.Where(x => x.enviar.Equals("T")).Count();
                if (CountEnvio > 0 && (CountEnvio % 2) == 0)
                    imgEnviarEmail.Tag = "A";
                else
                    imgEnviarEmail.Tag = "D";

                GridPromocao.Visibility = Visibility.Hidden;
                InsertProd = false;
            }
            
        }

        /// <summary>
        /// Clears the form and hides it. It does not touch the list or the database.
        /// </summary>
        private void btnCancelReajuste_Click(object sender, RoutedEventArgs e)
        {
            tgPromoAtivar.trocaStatus(false);
            cbxDtInicial.SelectedDate =null;
            cbxDatafinal.SelectedDate = null;
            edtVlrNormalVenda.Text = "";
            edtMarDesc.Value = 0;
            edtNovoVlrVenda.Value = 0;
            InsertProd = false;
            GridPromocao.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Imagem Produto
        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridProduto, e);
        }

        /// <summary>
        /// Copies the current cell's text only when the cell renders as a TextBlock; other cell
        /// types are ignored. Clipboard exceptions are swallowed, so a busy clipboard does nothing.
        /// </summary>
        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {
            ClassProdPromocao Item = GridProduto.SelectedItem as ClassProdPromocao;

            if (Item != null && GridProduto.CurrentCell.Column != null)
            {
                int Coluna = GridProduto.CurrentCell.Column.DisplayIndex;
                TextBlock NomeLinha = (GridProduto.CurrentCell.Column.GetCellContent(Item) as TextBlock);
                if (NomeLinha == null) return;
                var copytext = NomeLinha.Text;

                try
                {
                    Clipboard.SetDataObject(copytext);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Passes the product id to cad_produto through SharedVariables.apps.id_produto.
        /// </summary>
        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            ClassProdPromocao Item = GridProduto.SelectedItem as ClassProdPromocao;

            if (Item == null)
                return;

            SharedVariables.apps.id_produto = Item.id_prod;
            AbreCadastro();
        }
        /// <summary>
        /// Selecting a row makes it the UPDATE target and loads its photo.
        /// </summary>
        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClassProdPromocao Item = GridProduto.SelectedItem as ClassProdPromocao;

            if (Item == null)
                return;

            id_prod = Item.id_prod;

            //Carrega Imagem
            CarregaFoto(Item.id_prod);
        }

        /// <summary>
        /// The thread only posts the work back to the UI dispatcher, so the photo query is awaited
        /// on the UI thread with the loader shown. A null image falls back to the placeholder.
        /// </summary>
        private void CarregaFoto(int id_prod)
        {
            Thread thread = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                {
                    LoaderImage2.Visibility = Visibility.Visible;
                    myFoto.Source = await auxFoto.SelectFoto(id_prod, SharedVariables.apps.StrConn);
                    if (myFoto.Source == null)
                    {
                        myFoto.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                    }
                    LoaderImage2.Visibility = Visibility.Hidden;
                }));
            });
            thread.Start();
        }

        /// <summary>
        /// Reloads the photo after the product dialog returns OK, then resets the shared id to 0 in
        /// both branches so later openings start without an id.
        /// </summary>
        private void AbreCadastro()
        {
            cad_produto abre = new cad_produto { Owner = Owner };
            var Result = abre.ShowDialog();
            if (Result == true)
            {
                // This local shadows the id_prod field and is used only to reload the photo.
                int id_prod = SharedVariables.apps.id_produto;
                CarregaFoto(id_prod);
                SharedVariables.apps.id_produto = 0;
            }
            else
            {
                SharedVariables.apps.id_produto = 0;
            }
        }
        #endregion

        #region Imprimir, Ajuda
        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Toggles the discount popup open or closed. btnNovoVlrVenda_Click does the same for the
        /// new-price popup.
        /// </summary>
        private void btnCalucDesconto_Click(object sender, RoutedEventArgs e)
        {
            if (edtMarDesc.IsOpen == true)
                edtMarDesc.IsOpen = false;
            else
                edtMarDesc.IsOpen = true;
        }

        private void btnNovoVlrVenda_Click(object sender, RoutedEventArgs e)
        {
            if (edtNovoVlrVenda.IsOpen == true)
                edtNovoVlrVenda.IsOpen = false;
            else
                edtNovoVlrVenda.IsOpen = true;
        }

        /// <summary>
        /// Return in the discount field moves focus to the new price field.
        /// </summary>
        private void edtMarDesc_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                edtNovoVlrVenda.Focus();
        }

        /// <summary>
        /// Losing focus on the discount always recalculates the new price, after turning an empty
        /// value into 0.
        /// </summary>
        private void edtMarDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtMarDesc.Value == null)
                edtMarDesc.Value = 0;

            Calcular();
        }

        /// <summary>
        /// Treats the discount as a fraction: new price = price − price × discount. With price 100
        /// and 0.15 the result is 85. Callers set an empty discount to 0 first.
        /// </summary>
        private void Calcular()
        {
            decimal vlrvenda = Aux.ConverterParaDecimal(edtVlrNormalVenda.Text);
            edtNovoVlrVenda.Value = vlrvenda - (vlrvenda * edtMarDesc.Value);
        }

        private void edtNovoVlrVenda_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtNovoVlrVenda.Value == null)
                edtNovoVlrVenda.Value = 0;

        }

        /// <summary>
        /// Refreshes the label text from the toggle's state after a click.
        /// </summary>
        private void tgPromoAtivar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (tgPromoAtivar.Toggled1)
                txtToggle.Text = "Promoção Ativa";
            else
                txtToggle.Text = "Promoção Inativa";
        }

        private void mnDetalhe_Click(object sender, RoutedEventArgs e)
        {
            AbreDetalhe();
        }

        /// <summary>
        /// Toggles a row's enviar flag only when the click lands on an Image with a non-null Tag
        /// inside a cell. It walks up the visual tree to find the cell or a column header, and then
        /// updates both tags from the marked count.
        /// </summary>
        private void GridProduto_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool isHandle = false;
            var originalSource = (DependencyObject)e.OriginalSource;

            try
            {
                var MyImagem = originalSource as System.Windows.Controls.Image;
                if (MyImagem != null)
                    if (MyImagem.Tag != null)
                        isHandle = true;
            }
            catch (Exception)
            {
                return;
            }


            // Climbs from the clicked element until it reaches a DataGridCell or
            // DataGridColumnHeader. If the root is reached first, originalSource becomes null.
            while (originalSource != null && !(originalSource is DataGridCell) && !(originalSource is DataGridColumnHeader))
            {
                originalSource = VisualTreeHelper.GetParent(originalSource);
            }

            if (originalSource == null)
                return;

            if (originalSource is DataGridColumnHeader)
            {
                var columnheader = originalSource as DataGridColumnHeader;
                if ("Enviar".Equals(columnheader.Column?.Header))
                {
                    
                }

            }

            if (originalSource is DataGridCell && isHandle)
            {
                var cell = originalSource as DataGridCell;
                var employe = cell.DataContext as ClassProdPromocao;

                // A marked row becomes unmarked. An unmarked row is marked only if its promotion
                // is valid; otherwise it stays "F" and the detail form opens so the dates can be
                // corrected.
                if (employe.enviar.Equals("T"))
                    employe.enviar = "F";
                else
                {
                    if (employe.promocao_valida)
                    { 
                        employe.enviar = "T";
                    }
                    else
                    {
                        MessageBox.Show("O Período de validade dessa promoção expirou. Confira as datas da validade dessa promoção!",
                                "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        employe.enviar = "F";
                        AbreDetalhe();
                    }
                }

                // Refresh is needed so the grid shows the changed enviar value.
                GridProduto.Items.Refresh();
            }

            // Any marked item, odd or even, sets both images to "A". The parity check is left to
            // the send and preview paths.
            var CountEnvio = sProd.ListProdPromocao.Where(x => x.enviar.Equals("T")).Count();
            if (CountEnvio > 0)
            { 
                imgEnviarEmail.Tag = "A";
                imgVisualizar.Tag = "A";
            }
            else
            {
                imgEnviarEmail.Tag = "D";
                imgVisualizar.Tag = "D";
            }
        }
    }
}
