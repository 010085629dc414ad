namespace EvreVik.sql_Insert
{
    /// <summary>
    /// Codes of the NF-e/NFC-e layout that InsertCabNFCe writes into the invoice header. Each
    /// value is the code the layout defines for that field.
    /// </summary>
    public static class classTipoNota
    {
        /// <summary>tpNF</summary>
        public enum TipoNota
        {
            Saida = 1
        }
    }

    public static class classTipoDanfe
    {
        /// <summary>tpImp</summary>
        public enum TipoDANFE
        {
            DANFE_NFCe = 4
        }
    }

    public static class classTipoFinalidade
    {
        /// <summary>finNFe</summary>
        public enum ValorFinalidade
        {
            Normal = 1
        }
    }

    public static class classFinalidadeConsumidor
    {
        /// <summary>indFinal</summary>
        public enum ValorFinalCons
        {
            ConsumidorFinal = 1
        }
    }

    public static class classPresencaComprador
    {
        /// <summary>indPres</summary>
        public enum TpPres
        {
            PresencialPessoalmente = 1
        }
    }

    public static class classDestinoOperacao
    {
        /// <summary>idDest</summary>
        public enum IdDestino
        {
            OpInterna = 1
        }
    }

    public static class classIndicadorIEDestinatario
    {
        /// <summary>indIEDest</summary>
        public enum TipoIndIEDest
        {
            NaoContribuinte = 9
        }
    }

    public static class classModalidadeFrete
    {
        /// <summary>modFrete</summary>
        public enum TipoModFrete
        {
            semTransporte = 9
        }
    }

    public static class classTipoAmbiente
    {
        /// <summary>tpAmb</summary>
        public enum ValorAmbiente
        {
            Producao = 1
        }
    }

    public static class classModeloDanfe
    {
        /// <summary>mod</summary>
        public enum Modelo
        {
            DANFE_NFCe = 65
        }
    }

    public static class classCodPaisBacen
    {
        /// <summary>cPais (BACEN country table)</summary>
        public enum Pais
        {
            Brasil = 1058
        }
    }
}
