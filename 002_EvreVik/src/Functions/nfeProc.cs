using System;
using System.Xml.Serialization;

namespace EvreVik.Functions
{
    /// <summary>
    /// Authorized NF-e document (NFe plus its protNFe), read by XmlSerializer in the NF-e portal
    /// namespace. Only the groups and fields the import and download code reads are declared;
    /// other elements of the document are skipped when it is read.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class nfeProc
    {

        private nfeProcNFe nFeField;

        private EvreVik.NFe.ViewModel.protNFe protNFeField;

        public nfeProcNFe NFe
        {
            get
            {
                return this.nFeField;
            }
            set
            {
                this.nFeField = value;
            }
        }

        public EvreVik.NFe.ViewModel.protNFe protNFe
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

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFe
    {

        private nfeProcNFeInfNFe infNFeField;

        public nfeProcNFeInfNFe infNFe
        {
            get
            {
                return this.infNFeField;
            }
            set
            {
                this.infNFeField = value;
            }
        }
    }

    /// <summary>
    /// det repeats once per item, so it is read as an array in document order.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProcNFeInfNFe
    {

        private nfeProcNFeInfNFeIde ideField;

        private nfeProcNFeInfNFeEmit emitField;

        private nfeProcNFeInfNFeDest destField;

        private nfeProcNFeInfNFeDet[] detField;

        private nfeProcNFeInfNFeTotal totalField;

        private nfeProcNFeInfNFeTransp transpField;

        private nfeProcNFeInfNFeCobr cobrField;

        private string idField;

        public nfeProcNFeInfNFeIde ide
        {
            get
            {
                return this.ideField;
            }
            set
            {
                this.ideField = value;
            }
        }

        public nfeProcNFeInfNFeEmit emit
        {
            get
            {
                return this.emitField;
            }
            set
            {
                this.emitField = value;
            }
        }

        public nfeProcNFeInfNFeDest dest
        {
            get
            {
                return this.destField;
            }
            set
            {
                this.destField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("det")]
        public nfeProcNFeInfNFeDet[] det
        {
            get
            {
                return this.detField;
            }
            set
            {
                this.detField = value;
            }
        }

        public nfeProcNFeInfNFeTotal total
        {
            get
            {
                return this.totalField;
            }
            set
            {
                this.totalField = value;
            }
        }

        public nfeProcNFeInfNFeTransp transp
        {
            get
            {
                return this.transpField;
            }
            set
            {
                this.transpField = value;
            }
        }

        public nfeProcNFeInfNFeCobr cobr
        {
            get
            {
                return this.cobrField;
            }
            set
            {
                this.cobrField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }
}
