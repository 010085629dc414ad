using System;
using System.Xml.Serialization;

namespace EvreVik.NFe.ViewModel
{
    /// <summary>
    /// Rejected batch reply, its children wrapped by the caller in a ReciboErro element. cStat and
    /// xMotivo are the batch status; protNFe, when present, holds the note's own rejection.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class ReciboErro
    {

        private ushort cStatField;

        private string xMotivoField;

        private protNFe protNFeField;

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

        public protNFe protNFe
        {
            get
            {
                return this.protNFeField;
            }
            set
            {
                this.protNFeField = value;
            }
        }
    }
}
