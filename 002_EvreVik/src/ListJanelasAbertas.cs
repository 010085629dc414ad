namespace EvreVik
{
    /// <summary>
    /// How many tabs of one screen MainWindow holds open. NomeJanela is the key NovaAba and
    /// MyButtonFecharAba compare (the Tag the ribbon handler passes); Quantidade is the count.
    /// </summary>
    public class ListJanelasAbertas
    {
        public string NomeJanela { get; set; }
        public int Quantidade { get; set; }

        public ListJanelasAbertas(string NomeJanela, int Quantidade)
        {
            this.NomeJanela = NomeJanela;
            this.Quantidade = Quantidade;
        }
    }
}
