using System;
using System.Xml.Serialization;

namespace EvreVik.NFe
{
    /// <summary>
    /// Reply of the NF-e distribution service (documents issued against the company), read by
    /// XmlSerializer in the NF-e portal namespace. The NSU values stay text, zero-padded as sent.
    /// Without documents in the reply, loteDistDFeInt stays null.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class retDistDFeInt
    {

        private string ultNSUField;

        private string maxNSUField;

        private retDistDFeIntDocZip[] loteDistDFeIntField;

        public string ultNSU
        {
            get
            {
                return this.ultNSUField;
            }
            set
            {
                this.ultNSUField = value;
            }
        }

        public string maxNSU
        {
            get
            {
                return this.maxNSUField;
            }
            set
            {
                this.maxNSUField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("docZip", IsNullable = false)]
        public retDistDFeIntDocZip[] loteDistDFeInt
        {
            get
            {
                return this.loteDistDFeIntField;
            }
            set
            {
                this.loteDistDFeIntField = value;
            }
        }
    }

    /// <summary>
    /// One document of the batch: Value is its gzip-compressed XML in base64.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retDistDFeIntDocZip
    {

        private string valueField;

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
