namespace SharedVariables
{
    /// <summary>
    /// Phone type codes (clifor_fone.codtipofone) as SelectFone.ListaFone takes them; Fisica is
    /// the fixed line the company's own reports print.
    /// </summary>
    public enum enumFonte
    {
        Fisica = 1
    }
}
