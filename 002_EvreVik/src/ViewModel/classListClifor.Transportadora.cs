namespace EvreVik.ViewModel
{
    /// <summary>
    /// The carrier fields cadNFe.CarregaTransportadora fills from cad_clifor, one new record per
    /// row, and the empty constructor it creates them with.
    /// </summary>
    public partial class classListClifor
    {
        public int codigoclifor { get; set; }
        public string nomeclifor { get; set; }
        public string nNomeFilial { get; set; }
        public string cnpjclifor { get; set; }
        public string nidfilial { get; set; }
        public string ncidade { get; set; }
        public string nuffilial { get; set; }
        public string nIEstadual { get; set; }
        public string nlogradouro { get; set; }

        public classListClifor()
        {
        }
    }
}
