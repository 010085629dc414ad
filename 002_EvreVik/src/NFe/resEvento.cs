/*
 * Maps one event summary element in the NF-e XML namespace to a class for XmlSerializer, with one
 * property per child element plus a versao attribute. Each property only reads or writes its
 * backing field, with no checks.
 */
using System;
using System.Xml.Serialization;

namespace EvreVik.NFe
{
    /// <summary>
    /// The root element carries the NF-e namespace and cannot be written as nil; the anonymous type
    /// setting keeps the type name out of the schema.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class resEvento
    {

        /// <summary>
        /// Byte fields such as this one and nSeqEvento accept 0 to 255; a larger value in the XML
        /// makes deserialization fail.
        /// </summary>
        private byte cOrgaoField;

        private ulong cNPJField;

        private string chNFeField;

        private System.DateTime dhEventoField;

        private uint tpEventoField;

        private byte nSeqEventoField;

        private string xEventoField;

        private System.DateTime dhRecbtoField;

        private ulong nProtField;

        private decimal versaoField;

        public byte cOrgao
        {
            get
            {
                return this.cOrgaoField;
            }
            set
            {
                this.cOrgaoField = value;
            }
        }

        public ulong CNPJ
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

        /// <summary>
        /// Held as a string but written as xs:integer, since a 44-digit key exceeds the range of
        /// ulong, whose largest value has 20 digits.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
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

        public System.DateTime dhEvento
        {
            get
            {
                return this.dhEventoField;
            }
            set
            {
                this.dhEventoField = value;
            }
        }

        public uint tpEvento
        {
            get
            {
                return this.tpEventoField;
            }
            set
            {
                this.tpEventoField = value;
            }
        }

        public byte nSeqEvento
        {
            get
            {
                return this.nSeqEventoField;
            }
            set
            {
                this.nSeqEventoField = value;
            }
        }

        public string xEvento
        {
            get
            {
                return this.xEventoField;
            }
            set
            {
                this.xEventoField = value;
            }
        }

        public System.DateTime dhRecbto
        {
            get
            {
                return this.dhRecbtoField;
            }
            set
            {
                this.dhRecbtoField = value;
            }
        }

        public ulong nProt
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

        /// <summary>
        /// Read from and written to an attribute of the root element rather than a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal versao
        {
            get
            {
                return this.versaoField;
            }
            set
            {
                this.versaoField = value;
            }
        }
    }


}
