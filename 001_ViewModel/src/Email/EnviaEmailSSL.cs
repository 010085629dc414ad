using System;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;

namespace ViewModel.Email
{    
    /// <summary>
    /// Sends through the fixed support account and is used for error reports. paramentrosMail must
    /// run before AddAnexoPath, addAnexoStream or EnviarEmail, which use the fields it sets.
    /// </summary>
    public class EnviaEmailSSL
    {
        #region Atributos Padroes
        private MailMessage mailSend = null;
        private SmtpClient smtp = null;
        #endregion

        /// <summary>
        /// De is only the display name; the From address is always the support account. Para and Cc
        /// may separate addresses with ',' or ';'.
        /// </summary>
        public void paramentrosMail(string De, string Para, string Cc, string Assunto, string Mensagem)
        {
            string StrDrive = "C";

            #region Bloqueio SSA 
            // Reads the serial number of the C: volume through WMI. It is used only to filter the
            // To list below.
            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + StrDrive + ":\"");
            disk.Get();
            string volumeSerial = disk["VolumeSerialNumber"].ToString().ToUpper();
            #endregion

            // This sets the protocol process-wide, for every later ServicePointManager connection,
            // not only this client.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            smtp = new SmtpClient();
            smtp.Host = "smtp.suporte.example";
            smtp.EnableSsl = true;                        
            smtp.Credentials = new NetworkCredential("erro@suporte.example", "<SMTP_PASSWORD>");
            smtp.Port = 587;

            mailSend = new MailMessage();
            mailSend.From = new MailAddress("erro@suporte.example", De);


            #region Lista Email Para
            string[] emails = Para.Replace(",", ";").Split(';');
            try
            {
                foreach (string listaEmail in emails)
                {
                    if (!listaEmail.Equals(""))
                    {
                        // When the C: serial is one of these two values, the single listed address
                        // is left out of To.
                        if (volumeSerial.Equals("FC1735FD") || volumeSerial.Equals("1097171E"))
                        {
                            if (listaEmail.Equals("usuario@cliente.example"))
                                continue;
                            else
                                mailSend.To.Add(listaEmail);
                        }
                        else
                        {
                            mailSend.To.Add(listaEmail);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An invalid To address returns here with the message only partly built: no Cc,
                // subject or body.
                MessageBox.Show(ex.ToString());
                return;
            }
            #endregion

            #region Lista Email Cc
            string[] emailsCC = Cc.Replace(",", ";").Split(';');
            foreach (string listaEmail in emailsCC)
            {
                // Cc has no try block, so an invalid Cc address throws to the caller.
                if (!string.IsNullOrEmpty(listaEmail))
                    mailSend.CC.Add(listaEmail);
            }
            #endregion

            mailSend.Subject = Assunto;
            mailSend.SubjectEncoding = System.Text.Encoding.UTF8;
            mailSend.Body = Mensagem;
            mailSend.BodyEncoding = System.Text.Encoding.UTF8;
            mailSend.IsBodyHtml = true;
        }

        public void AddAnexoPath(string CaminhoAnexo)
        {
            mailSend.Attachments.Add(new Attachment(CaminhoAnexo));
        }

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
                    // Unknown extensions get "application/." plus the extension; for example "zip"
                    // gives "application/.zip".
                    ct = new ContentType("application/." + TipoArq);
                    break;
            }

            Attachment data = new Attachment(ms, ct);
            data.ContentDisposition.FileName = File_Name + "." + TipoArq;

            //Add para Email
            mailSend.Attachments.Add(data);
        }

        /// <summary>
        /// Send failures are swallowed and the caller is not told.
        /// </summary>
        public void EnviarEmail()
        {
            try
            {               
                smtp.Send(mailSend);
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// Prefixes company id, company name, app version and user name to the text. Sending runs
        /// on a background thread, so the caller never waits and any failure is discarded.
        /// </summary>
        public void EnviaErro(string Assunto, string Erro)
        {
            Erro = SharedVariables.apps.myCNPJ + " - " + SharedVariables.apps.myRazaoSocial + Environment.NewLine +
                    " Versao Atual =" + SharedVariables.apps.appVersao + Environment.NewLine +
                    " " + Environment.NewLine +
                    " Usuario =" + SharedVariables.apps.NomeUser + Environment.NewLine + " " + Erro;
                    
            new Thread(delegate ()
            {
                Thread.CurrentThread.IsBackground = true;
                try
                {
                    paramentrosMail("Sistema - Report de Erros", "erro@suporte.example", "", Assunto, Erro);
                    EnviarEmail();
                }
                catch (Exception)
                {
                }
            }).Start();
        }
    }
}
