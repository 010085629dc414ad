/*
 * Builds and sends one email for a user through the SMTP settings and credentials kept in the
 * database. Callers must await paramentrosMail first, since it creates the shared SmtpClient and
 * MailMessage held in the fields. They may then add attachments from a file path or a stream, and
 * finally call EnviarEmail to send the message. Setup problems are shown to the user in message
 * boxes, while send failures are passed to the error reporter.
 */
using System;
using ViewModel;
using Selects;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Windows;

namespace EvreVik.Email
{
    public class EnviaEmail_Cliente
    {
        /// <summary>
        /// Null until paramentrosMail gets past its checks; the attachment and send methods work on
        /// this same instance.
        /// </summary>
        MailMessage mailSend = null;
        SmtpClient smtp = null;
        SelectsSMTP dadosSMTP = new SelectsSMTP();
        Criptografia crypto = new Criptografia();
        SelectsEmailUser s_EmailUSer = new SelectsEmailUser();
        EnviaEmailSSL emailSSL = new EnviaEmailSSL();
        
        

        /// <summary>
        /// Fills the shared client and message. An early return leaves these fields as they were,
        /// so nothing new is ready to attach to or send.
        /// </summary>
        public async System.Threading.Tasks.Task paramentrosMail(int idUser,string De, string Para, string Cc, string Assunto, string Mensagem, string TipoEnvEmail)
        {
            string Senha = "";
            string myEmail = "";

            // Sets TLS 1.2 for the whole process, not just this client.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            await s_EmailUSer.ListaEmailUser(SharedVariables.apps.StrConn, "ID", idUser.ToString());
            // For NFe or NFSe mail, the shared NFe account is used only when both its address and
            // its encrypted password are filled in. Otherwise the user's own account is used.
            if (TipoEnvEmail.Equals("NFe") || TipoEnvEmail.Equals("NFSe"))
            {
                //verifico o email que vai ser usado para enviar as NF 
                if (SharedVariables.apps.EmailNFe.Equals("") ||SharedVariables.apps.EmailNFeSenha.Equals(""))
                {
                    // The loop overwrites the values on each pass, so when several records come
                    // back, the last one wins. With no records, both stay empty.
                    foreach (classUserEmailSenha c in s_EmailUSer.ListEmailUser)
                    {
                        Senha = crypto.Decrypt(c.senha);
                        myEmail = c.email;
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
                foreach (classUserEmailSenha c in s_EmailUSer.ListEmailUser)
                {
                    Senha = crypto.Decrypt(c.senha);
                    myEmail = c.email;
                }
            }

            // With no SMTP row, the method stops here and no message is built.
            await dadosSMTP.ListaConfgSMTP(SharedVariables.apps.StrConn);
            if (dadosSMTP.ListConfgSMTP == null || dadosSMTP.ListConfgSMTP.Count() == 0)
            {
                MessageBox.Show("Você não tem as configurações de SMTP cadastradas para poder enviar e-mail! Cadastre e tente novamente!",
                               "SSL - Info",
                               MessageBoxButton.OK,
                               MessageBoxImage.Information);
                return;
            }

            // As with the user records, only the last configuration row ends up in smtp.
            foreach (classConfigSMTP c in dadosSMTP.ListConfgSMTP)
            {
                smtp = new SmtpClient
                {
                    Host = c.smtp,// Smtp do servidor de email
                    EnableSsl = c.habilita_ssl,// Usa SSL
                    Port = c.porta,// um dos tipos da porta 587/465/25
                    UseDefaultCredentials = c.UseDefaultCredentials// Credenciais
                };
            }

            try
            {
                smtp.Credentials = new NetworkCredential(myEmail, Senha);
                mailSend = new MailMessage();
                mailSend.From = new MailAddress(myEmail, De);
            }
            catch(Exception em)
            {
                // The method returns only when one of these values is empty. Other exceptions are
                // caught and setup continues.
                if (myEmail.Equals("") || Senha.Equals("") || De.Equals(""))
                {
                    MessageBox.Show("Parece que seu email não está configurado corretamente. Configure e tente novamente!",
                               "SSL - Info",
                               MessageBoxButton.OK,
                               MessageBoxImage.Information);
                    return;
                }
            }
            

            // adiciona o destinatario
            string[] emails = Para.Replace(",", ";").Split(';'); 
            try
            {
                foreach (string listaEmail in emails)
                {
                    if (!listaEmail.Equals(""))
                        mailSend.To.Add(listaEmail);
                }
            }
            catch(Exception em)
            {
               // An address the MailAddress parser rejects stops setup here, leaving a partly
               // filled message in mailSend.
               MessageBox.Show(em.Message,
                               "SSL - Info",
                               MessageBoxButton.OK,
                               MessageBoxImage.Information);
                return;
            }

            //confirma a leitura do email
            mailSend.Headers.Add("Disposition-Notification-To", myEmail);

            // adiciona o email CC forem especificados
            string[] emailsCC = Cc.Replace(",", ";").Split(';'); 
            foreach (string listaEmail in emailsCC)
            {
                // Uses the same splitting as the recipients, so an empty Cc adds nothing.
                if (!string.IsNullOrEmpty(listaEmail))
                    mailSend.CC.Add(listaEmail);
            }

            mailSend.Subject = Assunto;
            mailSend.SubjectEncoding = System.Text.Encoding.UTF8;
            mailSend.Body = Mensagem;
            mailSend.BodyEncoding = System.Text.Encoding.UTF8;
            // The body is sent as HTML, so plain text line breaks are not kept as written.
            mailSend.IsBodyHtml = true;
            mailSend.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess;
        }

        //------------------------------------------ Add um anexo pode especificar o caminho do arquivo ----------------------------------------------------
        public void AddAnexoPath(string CaminhoAnexo)
        {
            try
            {
                // Any failure, such as a missing file, is swallowed, and the mail goes out without
                // this file.
                mailSend.Attachments.Add(new Attachment(CaminhoAnexo)); 
            }
            catch (Exception)
            {
            }
            

        }

        //------------------------------------ Add stream memoryStream exemplo: Relatorios e PDF, OU FILESTREAM ------------------------------------
        public void addAnexoStream(MemoryStream ms, string File_Name, string TipoArq)
        {
            System.Net.Mime.ContentType ct = null;

            // Only the type is lowercased, so "PDF" maps to application/pdf but the file name
            // keeps "PDF". Other types become "application/." followed by the extension.
            switch (TipoArq.ToLower())
            {
                case "jpg":
                    ct = new System.Net.Mime.ContentType(System.Net.Mime.MediaTypeNames.Image.Jpeg);
                    break;

                case "pdf":
                    ct = new System.Net.Mime.ContentType(System.Net.Mime.MediaTypeNames.Application.Pdf);
                    break;

                case "xml":
                    ct = new System.Net.Mime.ContentType(System.Net.Mime.MediaTypeNames.Text.Xml);
                    break;

                default:
                    ct = new System.Net.Mime.ContentType("application/." + TipoArq);
                    break;
            }

            //create the attachment
            Attachment a = new Attachment(ms, ct);
            //set some properties
            a.ContentDisposition.FileName = File_Name + "." + TipoArq;
            // add the attachment
            if (mailSend != null)
                mailSend.Attachments.Add(a);

        }

        public async void EnviarEmail()
        {
            try
            {
                // Sends synchronously on the calling thread, using the client and message built
                // earlier.
                smtp.Send(mailSend);
            }
            catch (Exception em)
            {
                // Send errors go to the error reporter with the full exception text instead of
                // reaching the caller.
                emailSSL.EnviaErro("Erro ao enviar email", em.ToString());
            }
            
        }
    }
}
