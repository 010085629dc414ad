namespace ViewModel.Email
{
    /// <summary>
    /// A user's sending address and password. senha is passed through Criptografia.Decrypt before
    /// use.
    /// </summary>
    public class classUserEmailSenha
    {
        public int id_user { get; set; }
        public string nome { get; set; }
        public string email { get; set; }
        public string senha { get; set; }

        public classUserEmailSenha(int id_user,string nome, string email,string senha)
        {
            this.id_user = id_user;
            this.nome = nome;
            this.email = email;
            this.senha = senha;
        }
    }
}
