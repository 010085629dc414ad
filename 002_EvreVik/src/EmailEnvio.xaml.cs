using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using Npgsql;

namespace EvreVik
{
    /// <summary>
    /// E-mail window of the documents: the caller loads a document with PassaIdOrdem (one or more
    /// times: an NF-e, its cancellation and its correction letters go in one e-mail) or a database
    /// backup with EnviarDataBase; the user checks recipient, text and attachments and sends it
    /// through the company's own SMTP account (EnviaEmail_Cliente).
    /// </summary>
    public partial class EmailEnvio : Window
    {
        /// <summary>
        /// A file to send: read from disk (Caminho) or taken from the database (Conteudo).
        /// </summary>
        public class AnexoEmail
        {
            public string NomeArquivo { get; set; }
            public string Caminho { get; set; }
            public byte[] Conteudo { get; set; }
            public string Extensao { get; set; }
        }

        private Email.EnviaEmail_Cliente email = new Email.EnviaEmail_Cliente();
        private Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        private ObservableCollection<AnexoEmail> Anexos = new ObservableCollection<AnexoEmail>();

        /// <summary>
        /// Decides the sending account: "NFe" and "NFSe" use the invoice e-mail of the settings,
        /// anything else the user's own.
        /// </summary>
        private string TipoEnvio = "Outro";

        public EmailEnvio()
        {
            InitializeComponent();
            myAnexos.ItemsSource = Anexos;
        }

        /// <summary>
        /// Loads one document into the e-mail: recipient, subject, text and the document's XML
        /// from the database. Tipo: "OR" quote/order, "OC" purchase order, "NFe", "NFeCancel",
        /// "NFeCarta", "NFSe". Sending stays off (ImgEmail.Tag "D") until the document is loaded.
        /// </summary>
        public async Task PassaIdOrdem(int id_clifor, int id_documento, string EmailDestinatario, string Tipo)
        {
            ImgEmail.Tag = "D";
            AdicionaDestinatario(EmailDestinatario);

            string empresa = SharedVariables.apps.myRazaoSocial;
            switch (Tipo)
            {
                case "OR":
                    TipoEnvio = "Outro";
                    DefineTexto("Orçamento/Pedido nº " + id_documento + " - " + empresa,
                        "Segue o orçamento/pedido nº " + id_documento + ".");
                    break;
                case "OC":
                    TipoEnvio = "Outro";
                    DefineTexto("Ordem de Compra nº " + id_documento + " - " + empresa,
                        "Segue a ordem de compra nº " + id_documento + ".");
                    break;
                case "NFe":
                    TipoEnvio = "NFe";
                    DefineTexto("Nota Fiscal Eletrônica - " + empresa,
                        "Segue o XML da Nota Fiscal Eletrônica.");
                    await AnexaXML("select xml from nfe_xml_saida where id_nf = @id;", id_documento, "NFe_" + id_documento, "-nfe");
                    break;
                case "NFeCancel":
                    TipoEnvio = "NFe";
                    DefineTexto("Cancelamento de Nota Fiscal Eletrônica - " + empresa,
                        "Segue o XML do cancelamento da Nota Fiscal Eletrônica.");
                    await AnexaXML("select xml from nfe_xml_cancelamento where id_nf = @id;", id_documento, "Cancelamento_NFe_" + id_documento, "-can");
                    break;
                case "NFeCarta":
                    TipoEnvio = "NFe";
                    DefineTexto("Carta de Correção de Nota Fiscal Eletrônica - " + empresa,
                        "Segue o XML da carta de correção da Nota Fiscal Eletrônica.");
                    await AnexaXML("select xml from nfe_carta_correcao where id_nfe = @id order by id;", id_documento, "CartaCorrecao_NFe_" + id_documento, "-cce");
                    break;
                case "NFSe":
                    TipoEnvio = "NFSe";
                    DefineTexto("Nota Fiscal de Serviço Eletrônica - " + empresa,
                        "Segue o XML da Nota Fiscal de Serviço Eletrônica.");
                    await AnexaXML("select xml from nfs_xml_saida where id_nfs = @id;", id_documento, "NFSe_" + id_documento, "");
                    break;
            }

            ImgEmail.Tag = "A";
        }

        /// <summary>
        /// Loads the database backup made in Pasta (the zip NomeArquivo.zip) to be sent to Para.
        /// </summary>
        public void EnviarDataBase(string Para, string NomeArquivo, string Pasta, string Tipo)
        {
            TipoEnvio = Tipo;
            AdicionaDestinatario(Para);
            DefineTexto("Backup do Banco de Dados - " + SharedVariables.apps.myCNPJ + " - " + NomeArquivo,
                "Segue o backup do banco de dados de " + SharedVariables.apps.myRazaoSocial + ".");

            string zip = Path.Combine(Pasta, NomeArquivo + ".zip");
            if (File.Exists(zip))
                Anexos.Add(new AnexoEmail { NomeArquivo = NomeArquivo + ".zip", Caminho = zip });
        }

        private void AdicionaDestinatario(string EmailDestinatario)
        {
            if (string.IsNullOrEmpty(EmailDestinatario)) return;
            if (edtPara.Text.Contains(EmailDestinatario)) return;
            edtPara.Text = string.IsNullOrEmpty(edtPara.Text) ? EmailDestinatario : edtPara.Text + ";" + EmailDestinatario;
        }

        /// <summary>
        /// The first document loaded names the e-mail; later ones add their line to the text.
        /// </summary>
        private void DefineTexto(string Assunto, string Linha)
        {
            if (string.IsNullOrEmpty(edtAssunto.Text))
                edtAssunto.Text = Assunto;
            rchNotes.AppendText(Linha + Environment.NewLine);
        }

        /// <summary>
        /// Attaches each XML the query returns. The file is named after the access key found in
        /// the XML (Id="NFe..."/"ID..." attribute) when there is one, else after NomePadrao.
        /// </summary>
        private async Task AnexaXML(string SQL, int id_documento, string NomePadrao, string Sufixo)
        {
            try
            {
                using (NpgsqlConnection Conex = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    await Conex.OpenAsync();
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(SQL, Conex))
                    {
                        pgCom.Parameters.AddWithValue("id", id_documento);
                        using (NpgsqlDataReader ds = await pgCom.ExecuteReaderAsync())
                        {
                            int n = 0;
                            while (await ds.ReadAsync())
                            {
                                if (ds.IsDBNull(0)) continue;
                                object valor = ds.GetValue(0);
                                string xml = valor is byte[] bytes ? Encoding.UTF8.GetString(bytes) : valor.ToString();
                                if (string.IsNullOrEmpty(xml)) continue;

                                n++;
                                Match chave = Regex.Match(xml, "Id=\"(?:NFe|ID)?(\\d{44,})\"");
                                string nome = chave.Success ? chave.Groups[1].Value + Sufixo : NomePadrao;
                                if (n > 1) nome = nome + "_" + n;

                                Anexos.Add(new AnexoEmail
                                {
                                    NomeArquivo = nome + ".xml",
                                    Conteudo = Encoding.UTF8.GetBytes(xml),
                                    Extensao = "xml",
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                e_email.EnviaErro("EmailEnvio AnexaXML()", ex.ToString());
                MessageBox.Show("Não foi possível anexar o XML do documento!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private async void btnEnviar_Click(object sender, RoutedEventArgs e)
        {
            if (ImgEmail.Tag != null && ImgEmail.Tag.Equals("D")) return;

            if (string.IsNullOrEmpty(edtPara.Text.Trim()))
            {
                MessageBox.Show("Informe o e-mail do destinatário!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtPara.Focus();
                return;
            }

            ImgEmail.Tag = "D";
            try
            {
                // The body goes as HTML, so the text's line breaks become <br/>.
                string texto = new TextRange(rchNotes.Document.ContentStart, rchNotes.Document.ContentEnd).Text;
                string Mensagem = System.Net.WebUtility.HtmlEncode(texto).Replace("\r\n", "<br/>").Replace("\n", "<br/>");

                await email.paramentrosMail(SharedVariables.apps.id_user, SharedVariables.apps.myRazaoSocial, edtPara.Text.Trim(), edtCC.Text.Trim(), edtAssunto.Text, Mensagem, TipoEnvio);

                foreach (AnexoEmail anexo in Anexos)
                {
                    if (anexo.Conteudo != null)
                        email.addAnexoStream(new MemoryStream(anexo.Conteudo), Path.GetFileNameWithoutExtension(anexo.NomeArquivo), anexo.Extensao);
                    else
                        email.AddAnexoPath(anexo.Caminho);
                }

                email.EnviarEmail();
                DialogResult = true;
            }
            catch (Exception ex)
            {
                ImgEmail.Tag = "A";
                e_email.EnviaErro("EmailEnvio btnEnviar_Click()", ex.ToString());
                MessageBox.Show("Não foi possível enviar o e-mail!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
