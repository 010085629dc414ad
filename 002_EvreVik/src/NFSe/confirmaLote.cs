/*
 * Maps an XML confirmaLote root element with no namespace for XmlSerializer. versao is written as
 * an attribute of the root, and the other public properties are written as child elements named
 * after them.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace EvreVik.NFSe {
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class confirmaLote {
        /// <summary>
        /// Stored as a number, so a CNPJ is written without leading zeros.
        /// </summary>
        private ulong cNPJField;
        
        private int cLoteField;
        
        /// <summary>
        /// Kept as text, so the receipt timestamp is neither parsed nor reformatted during
        /// serialization.
        /// </summary>
        private string dhRecbtoField;
        
        private byte sitField;
        
        /// <summary>
        /// Typed as object, so no fixed type is declared for the reason element's content.
        /// </summary>
        private object motField;
        
        private decimal versaoField;
        
        public ulong CNPJ {
            get {
                return this.cNPJField;
            }
            set {
                this.cNPJField = value;
            }
        }
        
        public int cLote {
            get {
                return this.cLoteField;
            }
            set {
                this.cLoteField = value;
            }
        }
        
        public string dhRecbto {
            get {
                return this.dhRecbtoField;
            }
            set {
                this.dhRecbtoField = value;
            }
        }
        
        public byte sit {
            get {
                return this.sitField;
            }
            set {
                this.sitField = value;
            }
        }
        
        public object mot {
            get {
                return this.motField;
            }
            set {
                this.motField = value;
            }
        }
        
        /// <summary>
        /// The only value placed on the root element rather than in a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal versao {
            get {
                return this.versaoField;
            }
            set {
                this.versaoField = value;
            }
        }
    }
}
