// Stand-in for the Boleto2Net bank-slip library (namespace Boleto2Net): the option values 002_EvreVik sets,
// written from its callers.
namespace Boleto2Net
{
    public enum TipoArquivo
    {
        CNAB240,
        CNAB400
    }

    public enum TipoCarteira
    {
        CarteiraCobrancaSimples
    }

    public enum TipoFormaCadastramento
    {
        ComRegistro
    }

    public enum TipoImpressaoBoleto
    {
        Empresa
    }

    public enum TipoDocumento
    {
        Tradicional
    }

    public enum TipoEspecieDocumento
    {
        DM,
        DMI
    }

    public enum TipoCodigoProtesto
    {
        Nenhum,
        ProtestarDiasCorridos
    }

    public enum TipoCodigoBaixaDevolucao
    {
        NaoBaixarNaoDevolver
    }
}
