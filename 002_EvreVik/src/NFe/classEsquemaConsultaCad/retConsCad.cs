using System;
using System.Xml.Serialization;

namespace EvreVik.NFe.classEsquemaConsultaCad
{
    /// <summary>
    /// Reply to a taxpayer registry query, read by XmlSerializer in the NF-e portal namespace.
    /// A status-only reply has no infCad, which then stays null.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class retConsCad
    {

        private retConsCadInfCons infConsField;

        public retConsCadInfCons infCons
        {
            get
            {
                return this.infConsField;
            }
            set
            {
                this.infConsField = value;
            }
        }
    }

    /// <summary>
    /// When the reply lists several infCad, the last one read is kept.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retConsCadInfCons
    {

        private ushort cStatField;

        private string xMotivoField;

        private string uFField;

        private retConsCadInfConsInfCad infCadField;

        public ushort cStat
        {
            get
            {
                return this.cStatField;
            }
            set
            {
                this.cStatField = value;
            }
        }

        public string xMotivo
        {
            get
            {
                return this.xMotivoField;
            }
            set
            {
                this.xMotivoField = value;
            }
        }

        public string UF
        {
            get
            {
                return this.uFField;
            }
            set
            {
                this.uFField = value;
            }
        }

        public retConsCadInfConsInfCad infCad
        {
            get
            {
                return this.infCadField;
            }
            set
            {
                this.infCadField = value;
            }
        }
    }

    /// <summary>
    /// Codes and dates stay text as the authority wrote them; callers parse the dates. cSit 0 means
    /// not enabled.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retConsCadInfConsInfCad
    {

        private string iEField;

        private string cNPJField;

        private string uFField;

        private byte cSitField;

        private string xNomeField;

        private string cNAEField;

        private string dIniAtivField;

        private string dUltSitField;

        private retConsCadInfConsInfCadEnder enderField;

        public string IE
        {
            get
            {
                return this.iEField;
            }
            set
            {
                this.iEField = value;
            }
        }

        public string CNPJ
        {
            get
            {
                return this.cNPJField;
            }
            set
            {
                this.cNPJField = value;
            }
        }

        public string UF
        {
            get
            {
                return this.uFField;
            }
            set
            {
                this.uFField = value;
            }
        }

        public byte cSit
        {
            get
            {
                return this.cSitField;
            }
            set
            {
                this.cSitField = value;
            }
        }

        public string xNome
        {
            get
            {
                return this.xNomeField;
            }
            set
            {
                this.xNomeField = value;
            }
        }

        public string CNAE
        {
            get
            {
                return this.cNAEField;
            }
            set
            {
                this.cNAEField = value;
            }
        }

        public string dIniAtiv
        {
            get
            {
                return this.dIniAtivField;
            }
            set
            {
                this.dIniAtivField = value;
            }
        }

        public string dUltSit
        {
            get
            {
                return this.dUltSitField;
            }
            set
            {
                this.dUltSitField = value;
            }
        }

        public retConsCadInfConsInfCadEnder ender
        {
            get
            {
                return this.enderField;
            }
            set
            {
                this.enderField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retConsCadInfConsInfCadEnder
    {

        private string xLgrField;

        private string nroField;

        private string xCplField;

        private string xBairroField;

        private string cMunField;

        private string cEPField;

        public string xLgr
        {
            get
            {
                return this.xLgrField;
            }
            set
            {
                this.xLgrField = value;
            }
        }

        public string nro
        {
            get
            {
                return this.nroField;
            }
            set
            {
                this.nroField = value;
            }
        }

        public string xCpl
        {
            get
            {
                return this.xCplField;
            }
            set
            {
                this.xCplField = value;
            }
        }

        public string xBairro
        {
            get
            {
                return this.xBairroField;
            }
            set
            {
                this.xBairroField = value;
            }
        }

        public string cMun
        {
            get
            {
                return this.cMunField;
            }
            set
            {
                this.cMunField = value;
            }
        }

        public string CEP
        {
            get
            {
                return this.cEPField;
            }
            set
            {
                this.cEPField = value;
            }
        }
    }
}
