using System;
using System.Xml.Serialization;

namespace EvreVik.Functions
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImposto
    {

        private nfeProcNFeInfNFeDetImpostoICMS iCMSField;

        private nfeProcNFeInfNFeDetImpostoIPI iPIField;

        private nfeProcNFeInfNFeDetImpostoPIS pISField;

        private nfeProcNFeInfNFeDetImpostoCOFINS cOFINSField;

        public nfeProcNFeInfNFeDetImpostoICMS ICMS
        {
            get
            {
                return this.iCMSField;
            }
            set
            {
                this.iCMSField = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoIPI IPI
        {
            get
            {
                return this.iPIField;
            }
            set
            {
                this.iPIField = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoPIS PIS
        {
            get
            {
                return this.pISField;
            }
            set
            {
                this.pISField = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoCOFINS COFINS
        {
            get
            {
                return this.cOFINSField;
            }
            set
            {
                this.cOFINSField = value;
            }
        }
    }

    /// <summary>
    /// An item carries one ICMS group; every other group stays null.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFeDetImpostoICMS
    {

        private nfeProcNFeInfNFeDetImpostoICMSICMS00 iCMS00Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMS10 iCMS10Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMS20 iCMS20Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMS30 iCMS30Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMS40 iCMS40Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMS51 iCMS51Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMS60 iCMS60Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMS70 iCMS70Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMS90 iCMS90Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMSST iCMSSTField;

        private nfeProcNFeInfNFeDetImpostoICMSICMSSN101 iCMSSN101Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMSSN102 iCMSSN102Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMSSN201 iCMSSN201Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMSSN202 iCMSSN202Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMSSN500 iCMSSN500Field;

        private nfeProcNFeInfNFeDetImpostoICMSICMSSN900 iCMSSN900Field;

        public nfeProcNFeInfNFeDetImpostoICMSICMS00 ICMS00
        {
            get
            {
                return this.iCMS00Field;
            }
            set
            {
                this.iCMS00Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMS10 ICMS10
        {
            get
            {
                return this.iCMS10Field;
            }
            set
            {
                this.iCMS10Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMS20 ICMS20
        {
            get
            {
                return this.iCMS20Field;
            }
            set
            {
                this.iCMS20Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMS30 ICMS30
        {
            get
            {
                return this.iCMS30Field;
            }
            set
            {
                this.iCMS30Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMS40 ICMS40
        {
            get
            {
                return this.iCMS40Field;
            }
            set
            {
                this.iCMS40Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMS51 ICMS51
        {
            get
            {
                return this.iCMS51Field;
            }
            set
            {
                this.iCMS51Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMS60 ICMS60
        {
            get
            {
                return this.iCMS60Field;
            }
            set
            {
                this.iCMS60Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMS70 ICMS70
        {
            get
            {
                return this.iCMS70Field;
            }
            set
            {
                this.iCMS70Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMS90 ICMS90
        {
            get
            {
                return this.iCMS90Field;
            }
            set
            {
                this.iCMS90Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMSST ICMSST
        {
            get
            {
                return this.iCMSSTField;
            }
            set
            {
                this.iCMSSTField = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMSSN101 ICMSSN101
        {
            get
            {
                return this.iCMSSN101Field;
            }
            set
            {
                this.iCMSSN101Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMSSN102 ICMSSN102
        {
            get
            {
                return this.iCMSSN102Field;
            }
            set
            {
                this.iCMSSN102Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMSSN201 ICMSSN201
        {
            get
            {
                return this.iCMSSN201Field;
            }
            set
            {
                this.iCMSSN201Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMSSN202 ICMSSN202
        {
            get
            {
                return this.iCMSSN202Field;
            }
            set
            {
                this.iCMSSN202Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMSSN500 ICMSSN500
        {
            get
            {
                return this.iCMSSN500Field;
            }
            set
            {
                this.iCMSSN500Field = value;
            }
        }

        public nfeProcNFeInfNFeDetImpostoICMSICMSSN900 ICMSSN900
        {
            get
            {
                return this.iCMSSN900Field;
            }
            set
            {
                this.iCMSSN900Field = value;
            }
        }
    }
}
