namespace EvreVik.ApiBoletos.Itau.Retornos
{
    /// <summary>
    /// Success answer of the slip registration: the registered slip comes back with its
    /// beneficiario, which CriaBoleto takes as the sign that the slip was registered.
    /// </summary>
    public class ClassRetornoOK
    {
        public Beneficiario beneficiario { get; set; }
    }
}
