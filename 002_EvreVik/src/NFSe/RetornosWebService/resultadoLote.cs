using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace EvreVik.NFSe.RetornosWebService {
    /// <summary>
    /// Reply of obterCriticaLote (the batch critique). A rejected batch carries its reason in mot;
    /// a processed batch carries the note in NFSe, with one mot per message under motivos.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class resultadoLote {
        private resultadoLoteNFSe nFSeField;
        
        private string motField;
        
        public resultadoLoteNFSe NFSe {
            get {
                return this.nFSeField;
            }
            set {
                this.nFSeField = value;
            }
        }
        
        public string mot {
            get {
                return this.motField;
            }
            set {
                this.motField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class resultadoLoteNFSe {
        private string[] motivosField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("mot", IsNullable=false)]
        public string[] motivos {
            get {
                return this.motivosField;
            }
            set {
                this.motivosField = value;
            }
        }
    }
}
