using System;
using System.Xml.Serialization;

namespace EvreVik.NFe
{
    /// <summary>
    /// Reply to one fiscal event (cancellation, correction letter), read by XmlSerializer in the
    /// NF-e portal namespace.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class retEvento
    {

        private retEventoInfEvento infEventoField;

        public retEventoInfEvento infEvento
        {
            get
            {
                return this.infEventoField;
            }
            set
            {
                this.infEventoField = value;
            }
        }
    }

    /// <summary>
    /// cStat 135 means the event was registered. dhRegEvento carries its UTC offset in the XML and
    /// is read as a local DateTime.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retEventoInfEvento
    {

        private ushort cStatField;

        private string xMotivoField;

        private System.DateTime dhRegEventoField;

        private string nProtField;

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

        public System.DateTime dhRegEvento
        {
            get
            {
                return this.dhRegEventoField;
            }
            set
            {
                this.dhRegEventoField = value;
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
    }
}
