namespace ViewModel.Email
{
    /// <summary>
    /// One SMTP server entry, from email_smtp or the web service: host, port, SSL flag and whether
    /// default credentials are used.
    /// </summary>
    public class classConfigSMTP
    {
        public int id { get; set; }
        public string smtp { get; set; }
        public int porta { get; set; }        
        public bool habilita_ssl { get; set; }
        public bool UseDefaultCredentials { get; set; }

        public classConfigSMTP(int id, string smtp,int porta, bool habilita_ssl, bool UseDefaultCredentials)
        {
            this.id = id;        
            this.smtp = smtp;
            this.porta = porta;
            this.habilita_ssl = habilita_ssl;
            this.UseDefaultCredentials = UseDefaultCredentials;
        }
    }
}
