using System;
using System.Xml.Serialization;

namespace EvreVik.NFe.ViewModel
{
    /// <summary>
    /// Authorization protocol of one NF-e, as the authority returns it and as it is kept inside
    /// nfeProc. Read by XmlSerializer in the NF-e portal namespace.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class protNFe
    {

        private protNFeInfProt infProtField;

        public protNFeInfProt infProt
        {
            get
            {
                return this.infProtField;
            }
            set
            {
                this.infProtField = value;
            }
        }
    }

    /// <summary>
    /// cStat 100 means authorized. nProt stays null when the note was rejected.
    /// dhRecbto carries its UTC offset in the XML and is read as a local DateTime.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class protNFeInfProt
    {

        private string digValField;

        private ushort cStatField;

        private string xMotivoField;

        private string nProtField;

        private System.DateTime dhRecbtoField;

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
    }
}
