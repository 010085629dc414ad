namespace EvreVik.ViewModel
{
    /// <summary>
    /// One row of the web service's tax-credit settings (RootConfgImp): whether ICMS, ICMS ST,
    /// IPI, PIS and COFINS are credited, each as the text the service sends.
    /// </summary>
    public class RowConfgImp
    {
        public string icms { get; set; }
        public string icms_st { get; set; }
        public string ipi { get; set; }
        public string pis { get; set; }
        public string cofins { get; set; }
    }
}
