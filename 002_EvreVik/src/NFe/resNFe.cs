using System;
using System.Xml.Serialization;

namespace EvreVik.NFe
{
    /// <summary>
    /// Summary of an NF-e issued against the company, as the distribution service returns it.
    /// CNPJ and the key stay text so their leading zeros survive.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class resNFe
    {

        private string chNFeField;

        private string cNPJField;

        private string xNomeField;

        private string digValField;

        private string nProtField;

        private byte cSitNFeField;

        public string chNFe
        {
            get
            {
                return this.chNFeField;
            }
            set
            {
                this.chNFeField = value;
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

        public string digVal
        {
            get
            {
                return this.digValField;
            }
            set
            {
                this.digValField = value;
            }
        }

        public string nProt
        {
            get
            {
                return this.nProtField;
            }
            set
            {
                this.nProtField = value;
            }
        }

        public byte cSitNFe
        {
            get
            {
                return this.cSitNFeField;
            }
            set
            {
                this.cSitNFeField = value;
            }
        }
    }
}
