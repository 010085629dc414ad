using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;

namespace ViewModel.Email
{    
    /// <summary>
    /// Sends customer mail through the server in email_smtp, using the user's own address and
    /// password. Call paramentrosMail first, then add attachments, then call EnviarEmail.
    /// </summary>
    public class EnviaEmail_Cliente
    {
        #region Atributos Padroes
        private MailMessage mailSend = null;
        private SmtpClient smtp = null;
        #endregion

        SelectsSMTP dadosSMTP = new SelectsSMTP();

        Criptografia crypto = new Criptografia();

        SelectsEmailUser s_EmailUSer = new SelectsEmailUser();

        EnviaEmailSSL emailSSL = new EnviaEmailSSL();

        /// <summary>
        /// Await it before adding attachments or sending: mailSend and smtp are set only after both
        /// lookups finish.
        /// </summary>
        public async System.Threading.Tasks.Task paramentrosMail(int idUser, string De, string Para, string Cc, string Assunto, string Mensagem, string TipoEnvEmail)
        {
            string Senha = "";
            string myEmail = "";

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            //Recupera Senha do Usuario
            await s_EmailUSer.ListaEmailUser(SharedVariables.apps.StrConn, "ID", idUser.ToString());

            // NFe and NFSe use the shared EmailNFe account when both its address and password are
            // set; otherwise they use the user's own account.
            if (TipoEnvEmail.Equals("NFe") || TipoEnvEmail.Equals("NFSe"))
            {
                if (SharedVariables.apps.EmailNFe.Equals("") || SharedVariables.apps.EmailNFeSenha.Equals(""))
                {
                    // With several rows the last one wins; with none, myEmail and Senha stay "".
                    foreach (classUserEmailSenha item in s_EmailUSer.ListEmailUser)
                    {
                        Senha = crypto.Decrypt(item.senha);
                        myEmail = item.email;
                    }
                }
                else
                {
                    Senha = crypto.Decrypt(SharedVariables.apps.EmailNFeSenha);
                    myEmail = SharedVariables.apps.EmailNFe;
                }
            }
            else
            {
                foreach (classUserEmailSenha item in s_EmailUSer.ListEmailUser)
                {
                    Senha = crypto.Decrypt(item.senha);
                    myEmail = item.email;
                }
            }


            await dadosSMTP.ListaConfgSMTP(SharedVariables.apps.StrConn);
            if (dadosSMTP.ListConfgSMTP == null || dadosSMTP.ListConfgSMTP.Count() == 0)
            {                
                MessageBox.Show("Você não tem as configurações de SMTP cadastradas para poder enviar e-mail! Cadastre e tente novamente!", "Sistema - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            
            // ListaConfgSMTP loads at most one row, so this builds a single client.
            foreach (classConfigSMTP item in dadosSMTP.ListConfgSMTP)
            {
                smtp = new SmtpClient();
                smtp.Host = item.smtp;
                smtp.EnableSsl = item.habilita_ssl;
                smtp.Port = item.porta;
                smtp.UseDefaultCredentials = item.UseDefaultCredentials;
            }

            // MailAddress throws on an empty or malformed address. The hint is shown only when the
            // address, password or De is empty; other failures fall through to the To block.
            try
            {
                smtp.Credentials = new NetworkCredential(myEmail, Senha);

                mailSend = new MailMessage();
                mailSend.From = new MailAddress(myEmail, De);
            }
            catch (Exception ex)
            {
                if (myEmail.Equals("") || Senha.Equals("") || De.Equals(""))                
                {
                    MessageBox.Show("Parece que seu email não está configurado corretamente. Configure e tente novamente!", "Sistema - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }


            #region Lista Email Para
            string[] emails = Para.Replace(",", ";").Split(';');
            try
            {
                foreach (string listaEmail in emails)
                {
                    if (!listaEmail.Equals(""))
                        mailSend.To.Add(listaEmail);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString(), "Sistema - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            #endregion
            // Asks the recipient's mail client for a read receipt sent to the sender.
            mailSend.Headers.Add("Disposition-Notification-To", myEmail);

            #region Lista Email Cc
            string[] emailsCC = Cc.Replace(",", ";").Split(';');
            foreach (string listaEmail in emailsCC)
            {
                if (!string.IsNullOrEmpty(listaEmail))
                    mailSend.CC.Add(listaEmail);
            }
            #endregion

            mailSend.Subject = Assunto;
            mailSend.SubjectEncoding = System.Text.Encoding.UTF8;
            mailSend.Body = Mensagem;
            mailSend.BodyEncoding = System.Text.Encoding.UTF8;
            mailSend.IsBodyHtml = true;

            // Asks the server for a delivery status notice on successful delivery.
            mailSend.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess;            
        }

        /// <summary>
        /// Attachment errors such as a missing file are swallowed, and the mail goes without that
        /// file.
        /// </summary>
        public void AddAnexoPath(string CaminhoAnexo)
        {
            try
            {
                mailSend.Attachments.Add(new Attachment(CaminhoAnexo));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The attachment is silently dropped when no message has been built yet.
        /// </summary>
        public void addAnexoStream(MemoryStream ms, string File_Name, string TipoArq)
        {
            ContentType ct = null;

            switch (TipoArq.ToLower())
            {
                case "jpg":
                    ct = new ContentType("image/jpeg"); //Note: MIME TYPE
                    break;
                case "pdf":
                    ct = new ContentType("application/pdf"); //Note: MIME TYPE
                    break;
                case "xml":
                    ct = new ContentType("text/xml"); //Note: MIME TYPE
                    break;
                default:
                    ct = new ContentType("application/." + TipoArq);
                    break;
            }

            Attachment data = new Attachment(ms, ct);
            data.ContentDisposition.FileName = File_Name + "." + TipoArq;

            //Add para Email
            if (mailSend != null)
                mailSend.Attachments.Add(data);
        }

        /// <summary>
        /// Failures are reported through the error mail, not to the caller. Nothing is awaited, so
        /// this runs synchronously.
        /// </summary>
        public async void EnviarEmail()
        {
            try
            {
                smtp.Send(mailSend);               
            }
            catch (Exception ex)
            {                
                emailSSL.EnviaErro("Erro ao enviar email", ex.ToString());
            }

        }
    }
}
