/*
 * Builds and sends an HTML email through an SMTP server with SSL, forcing TLS 1.2 for the whole
 * process. paramentrosMail has to run first: it creates the SmtpClient and MailMessage held in the
 * two fields. The attachment methods add to that message, and EnviarEmail sends it. EnviaErro runs
 * the whole sequence on a background thread. Before it does, it puts the company, version and user
 * details from SharedVariables.apps in front of the error text.
 */
using System;
using System.IO;
using System.Windows;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using System.Text;
using System.Net.Mime;
using System.Threading;

namespace EvreVik.Email
{
    /// <summary>
    /// Classe para enviar emails.
    /// </summary>
    public class EnviaEmailSSL
    {
        #region Variaveis da Classe
        /// <summary>
        /// Both fields start null and are set only by paramentrosMail, so AddAnexoPath,
        /// addAnexoStream and EnviarEmail depend on that call having run.
        /// </summary>
        MailMessage mailSend = null;    //Email
        SmtpClient smtp = null; //Conecção com o SmptServer
        #endregion

        #region Configurações de Código
        public void paramentrosMail(string De, string Para, string Cc, string Assunto, string Mensagem)
        {
            string Drive = "C";
            // Asks WMI for the logical disk C:, and Get loads its properties. The volume serial
            // read below decides, at the recipient check, whether one address is left out.
            ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + Drive + @":""");
            disk.Get();

            // Upper-cased so the comparisons with the two fixed serial values are not affected by
            // case.
            string SerialNumber = disk["VolumeSerialNumber"].ToString().ToUpper();
            // Sets the protocol for every ServicePoint in the process, not only this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            #region Configuração Email Light
            smtp = new SmtpClient();
            smtp.Host = "smtp.fornecedor.example";
            smtp.EnableSsl = true;
            smtp.Credentials = new NetworkCredential("erro@fornecedor.example", "SMTP_PASSWORD_PLACEHOLDER");
            smtp.Port = 587;
            #endregion

            // Each call builds a new message, so attachments added before a later paramentrosMail
            // call are dropped.
            mailSend = new MailMessage();

            //E-mail Origem.
            mailSend.From = new MailAddress("erro@fornecedor.example", De);
            
            //Destinatarios
            string[] destinatarios = Para.Replace(",", ";").Split(';');            

            // If To.Add throws on a malformed address, the message box shows the error and the
            // return skips CC, subject and body, leaving the message partly built.
            try
            {
                foreach (string destina in destinatarios)
                {
                    // Splitting leaves empty entries for doubled or trailing separators, for
                    // example "a@x;;b@y;" gives two empty items, and those entries are skipped.
                    if (destina.Equals("") == false)
                    {
                        // On a machine whose C: serial equals either listed value, this one
                        // recipient is not added; every other non-empty recipient is added.
                        if ((SerialNumber.Equals("FC1735FD") || SerialNumber.Equals("1097171E")) && destina.Equals("dev@revenda.example") == true)
                        {

                        }
                        else
                            mailSend.To.Add(destina);
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }

            //Destinatarios COPIA
            string[] dest_copia = Cc.Replace(",", ";").Split(';');
            // This loop has no try, so a malformed CC address throws straight to the caller.
            foreach (string destina in dest_copia)
            {
                if (!String.IsNullOrEmpty(destina))
                    mailSend.CC.Add(destina);
            }


            //Assunto e Mensagem            
            mailSend.Subject = Assunto;
            mailSend.SubjectEncoding = System.Text.Encoding.UTF8;
            mailSend.Body = Mensagem;
            mailSend.BodyEncoding = System.Text.Encoding.UTF8;
            mailSend.IsBodyHtml = true;
        }
        /// <summary>
        /// The file at the path is opened by the Attachment; the path must exist when this is
        /// called.
        /// </summary>
        public void AddAnexoPath(string CaminhoAnexo)
        {
            mailSend.Attachments.Add(new System.Net.Mail.Attachment(CaminhoAnexo));
        }
        /// <summary>
        /// The file extension picks the MIME type: "jpg", "pdf" and "xml" map to known types, in
        /// any letter case, and anything else becomes "application/." plus the extension.
        /// </summary>
        public void addAnexoStream(MemoryStream ms, string File_Name, string TipoArq)
        {
            ContentType content_type = null;
            
            //Tipos de Arquivos
            switch(TipoArq.ToLower())
            {
                case "jpg":
                    content_type = new ContentType("image/jpeg");
                    break;
                case "pdf":
                    content_type = new ContentType("application/pdf");
                    break;
                case "xml":
                    content_type = new ContentType("text/xml");
                    break;
                default:
                    content_type = new ContentType("application/." + TipoArq);
                    break;
            }

            // The attachment reads from the stream when the message is sent, so ms must stay open
            // and positioned at its data until EnviarEmail.
            System.Net.Mail.Attachment data_attachment = new System.Net.Mail.Attachment(ms, content_type);
            // The extension is appended as given, for example "nota" and "PDF" give "nota.PDF".
            data_attachment.ContentDisposition.FileName = File_Name + '.' + TipoArq;
            mailSend.Attachments.Add(data_attachment);
        }
        /// <summary>
        /// Send blocks until the SMTP exchange ends, and any exception is caught and ignored, so
        /// the caller gets no signal about delivery.
        /// </summary>
        public void EnviarEmail()
        {            
            try
            {
                //Enviar o Email.
                smtp.Send(mailSend);
            }
            catch (Exception)
            {
            }
        }
        public void EnviaErro(string Assunto, string Erro)
        {
            // Error text becomes: CNPJ, company name, version and user, each on its own line,
            // followed by the original error.
            Erro = SharedVariables.apps.myCNPJ + " - " + SharedVariables.apps.myRazaoSocial + "\r\n Versao Atual =" + SharedVariables.apps.appVersao + "\r\n" +
                " \r\n Usuario =" + SharedVariables.apps.NomeUser + "\r\n " + Erro;
                       
            Thread TEmail = new Thread(()=>{
                // A background thread does not keep the process alive at exit, so an unfinished
                // send is cut off when the app closes.
                Thread.CurrentThread.IsBackground = true;
                try
                {
                    // Runs on the new thread but writes this instance's smtp and mailSend fields,
                    // so a parallel use of the same instance would share them.
                    paramentrosMail("Nimbo - Report de Erros", "erro@fornecedor.example", "", Assunto, Erro);
                    EnviarEmail();
                }
                catch(Exception)
                {

                }
            });
            TEmail.Start();       
        }
        #endregion
    }
}
