using System;
using System.Xml.Serialization;

namespace EvreVik.Functions
{
    /// <summary>
    /// IPI is taxed (IPITrib) or not taxed (IPINT); the absent group stays null.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoIPI
    {

        private string cEnqField;

        private nfeProcNFeInfNFeDetImpostoIPIIPITrib iPITribField;

        private nfeProcNFeInfNFeDetImpostoIPIIPINT iPINTField;

        public string cEnq
        {
            get
            {
                return this.cEnqField;
            }
            set
            {
                this.cEnqField = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoIPIIPITrib IPITrib
        {
            get
            {
                return this.iPITribField;
            }
            set
            {
                this.iPITribField = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoIPIIPINT IPINT
        {
            get
            {
                return this.iPINTField;
            }
            set
            {
                this.iPINTField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoIPIIPITrib
    {

        private string cSTField;

        private decimal vBCField;

        private decimal pIPIField;

        private decimal vIPIField;

        public string CST
        {
            get
            {
                return this.cSTField;
            }
            set
            {
                this.cSTField = value;
            }
        }

        public decimal vBC
        {
            get
            {
                return this.vBCField;
            }
            set
            {
                this.vBCField = value;
            }
        }

        public decimal pIPI
        {
            get
            {
                return this.pIPIField;
            }
            set
            {
                this.pIPIField = value;
            }
        }

        public decimal vIPI
        {
            get
            {
                return this.vIPIField;
            }
            set
            {
                this.vIPIField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoIPIIPINT
    {

        private string cSTField;

        public string CST
        {
            get
            {
                return this.cSTField;
            }
            set
            {
                this.cSTField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoPIS
    {

        private nfeProcNFeInfNFeDetImpostoPISPISAliq pISAliqField;

        private nfeProcNFeInfNFeDetImpostoPISPISNT pISNTField;

        private nfeProcNFeInfNFeDetImpostoPISPISOutr pISOutrField;

        public nfeProcNFeInfNFeDetImpostoPISPISAliq PISAliq
        {
            get
            {
                return this.pISAliqField;
            }
            set
            {
                this.pISAliqField = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoPISPISNT PISNT
        {
            get
            {
                return this.pISNTField;
            }
            set
            {
                this.pISNTField = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoPISPISOutr PISOutr
        {
            get
            {
                return this.pISOutrField;
            }
            set
            {
                this.pISOutrField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoPISPISAliq
    {

        private string cSTField;

        private decimal vBCField;

        private decimal pPISField;

        private decimal vPISField;

        public string CST
        {
            get
            {
                return this.cSTField;
            }
            set
            {
                this.cSTField = value;
            }
        }

        public decimal vBC
        {
            get
            {
                return this.vBCField;
            }
            set
            {
                this.vBCField = value;
            }
        }

        public decimal pPIS
        {
            get
            {
                return this.pPISField;
            }
            set
            {
                this.pPISField = value;
            }
        }

        public decimal vPIS
        {
            get
            {
                return this.vPISField;
            }
            set
            {
                this.vPISField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoPISPISNT
    {

        private string cSTField;

        public string CST
        {
            get
            {
                return this.cSTField;
            }
            set
            {
                this.cSTField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoPISPISOutr
    {

        private string cSTField;

        private decimal vBCField;

        private decimal pPISField;

        private decimal vPISField;

        public string CST
        {
            get
            {
                return this.cSTField;
            }
            set
            {
                this.cSTField = value;
            }
        }

        public decimal vBC
        {
            get
            {
                return this.vBCField;
            }
            set
            {
                this.vBCField = value;
            }
        }

        public decimal pPIS
        {
            get
            {
                return this.pPISField;
            }
            set
            {
                this.pPISField = value;
            }
        }

        public decimal vPIS
        {
            get
            {
                return this.vPISField;
            }
            set
            {
                this.vPISField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoCOFINS
    {

        private nfeProcNFeInfNFeDetImpostoCOFINSCOFINSAliq cOFINSAliqField;

        private nfeProcNFeInfNFeDetImpostoCOFINSCOFINSNT cOFINSNTField;

        private nfeProcNFeInfNFeDetImpostoCOFINSCOFINSOutr cOFINSOutrField;

        public nfeProcNFeInfNFeDetImpostoCOFINSCOFINSAliq COFINSAliq
        {
            get
            {
                return this.cOFINSAliqField;
            }
            set
            {
                this.cOFINSAliqField = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoCOFINSCOFINSNT COFINSNT
        {
            get
            {
                return this.cOFINSNTField;
            }
            set
            {
                this.cOFINSNTField = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoCOFINSCOFINSOutr COFINSOutr
        {
            get
            {
                return this.cOFINSOutrField;
            }
            set
            {
                this.cOFINSOutrField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoCOFINSCOFINSAliq
    {

        private string cSTField;

        private decimal vBCField;

        private decimal pCOFINSField;

        private decimal vCOFINSField;

        public string CST
        {
            get
            {
                return this.cSTField;
            }
            set
            {
                this.cSTField = value;
            }
        }

        public decimal vBC
        {
            get
            {
                return this.vBCField;
            }
            set
            {
                this.vBCField = value;
            }
        }

        public decimal pCOFINS
        {
            get
            {
                return this.pCOFINSField;
            }
            set
            {
                this.pCOFINSField = value;
            }
        }

        public decimal vCOFINS
        {
            get
            {
                return this.vCOFINSField;
            }
            set
            {
                this.vCOFINSField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoCOFINSCOFINSNT
    {

        private string cSTField;

        public string CST
        {
            get
            {
                return this.cSTField;
            }
            set
            {
                this.cSTField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoCOFINSCOFINSOutr
    {

        private string cSTField;

        private decimal vBCField;

        private decimal pCOFINSField;

        private decimal vCOFINSField;

        public string CST
        {
            get
            {
                return this.cSTField;
            }
            set
            {
                this.cSTField = value;
            }
        }

        public decimal vBC
        {
            get
            {
                return this.vBCField;
            }
            set
            {
                this.vBCField = value;
            }
        }

        public decimal pCOFINS
        {
            get
            {
                return this.pCOFINSField;
            }
            set
            {
                this.pCOFINSField = value;
            }
        }

        public decimal vCOFINS
        {
            get
            {
                return this.vCOFINSField;
            }
            set
            {
                this.vCOFINSField = value;
            }
        }
    }
}
