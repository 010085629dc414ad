// Stand-in for the PayGo/Muxx TEF library (payment terminal): the enumerations its callers name.
// Only the members the program uses are declared.
namespace Muxx.Lib.ValueObjects.Enums
{
    /// <summary>Operation asked of the terminal.</summary>
    public enum PWOPER
    {
        PWOPER_VENDA,
        ADMIN,
        pwoperAdmin,
        CUSTOM_CONFIG
    }

    /// <summary>Confirmation sent for a transaction that needs one.</summary>
    public enum PWCNF
    {
        REQ_OK_TRN,
        REQ_ABORT
    }

    /// <summary>Information fields handed to the library before a flow starts.</summary>
    public enum PWINFO
    {
        AUTOMACAO_COMERCIAL_NOME,
        AUTOMACAO_COMERCIAL_VERSAO,
        AUTOMACAO_COMERCIAL_EMPRESA,
        JANELA_ALTURA,
        CORES_BACK
    }

    /// <summary>What the library writes to its debug log.</summary>
    public enum DebugType
    {
        OnlyLibrary
    }
}
