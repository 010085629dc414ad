namespace EvreVik.HomoNFeAutorizacaoSVRS

{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4")]
    public class nfeMonitoria : object, System.ComponentModel.INotifyPropertyChanged
    {

        private string nomeServidorField;

        private string dhServidorField;

        private System.Xml.XmlAttribute[] anyAttrField;

        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public string nomeServidor
        {
            get
            {
                return this.nomeServidorField;
            }
            set
            {
                this.nomeServidorField = value;
                this.RaisePropertyChanged("nomeServidor");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public string dhServidor
        {
            get
            {
                return this.dhServidorField;
            }
            set
            {
                this.dhServidorField = value;
                this.RaisePropertyChanged("dhServidor");
            }
        }

        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return this.anyAttrField;
            }
            set
            {
                this.anyAttrField = value;
                this.RaisePropertyChanged("AnyAttr");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeAutorizacao4SoapClient : System.ServiceModel.ClientBase<NFeAutorizacao4Soap>, NFeAutorizacao4Soap
    {

        public NFeAutorizacao4SoapClient()
        {
        }

        public NFeAutorizacao4SoapClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public NFeAutorizacao4SoapClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public NFeAutorizacao4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public NFeAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        nfeAutorizacaoLoteResponse NFeAutorizacao4Soap.nfeAutorizacaoLote(nfeAutorizacaoLoteRequest request)
        {
            return base.Channel.nfeAutorizacaoLote(request);
        }

        public nfeMonitoria nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg, out System.Xml.XmlNode nfeResultMsg)
        {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            nfeAutorizacaoLoteResponse retVal = ((NFeAutorizacao4Soap)(this)).nfeAutorizacaoLote(inValue);
            nfeResultMsg = retVal.nfeResultMsg;
            return retVal.nfeMonitoria;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<nfeAutorizacaoLoteResponse> NFeAutorizacao4Soap.nfeAutorizacaoLoteAsync(nfeAutorizacaoLoteRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteAsync(request);
        }

        public System.Threading.Tasks.Task<nfeAutorizacaoLoteResponse> nfeAutorizacaoLoteAsync(System.Xml.XmlNode nfeDadosMsg)
        {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((NFeAutorizacao4Soap)(this)).nfeAutorizacaoLoteAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        nfeAutorizacaoLoteZipResponse NFeAutorizacao4Soap.nfeAutorizacaoLoteZip(nfeAutorizacaoLoteZipRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteZip(request);
        }

        public nfeMonitoria nfeAutorizacaoLoteZip(string nfeDadosMsgZip, out System.Xml.XmlNode nfeResultMsg)
        {
            nfeAutorizacaoLoteZipRequest inValue = new nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            nfeAutorizacaoLoteZipResponse retVal = ((NFeAutorizacao4Soap)(this)).nfeAutorizacaoLoteZip(inValue);
            nfeResultMsg = retVal.nfeResultMsg;
            return retVal.nfeMonitoria;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<nfeAutorizacaoLoteZipResponse> NFeAutorizacao4Soap.nfeAutorizacaoLoteZipAsync(nfeAutorizacaoLoteZipRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteZipAsync(request);
        }

        public System.Threading.Tasks.Task<nfeAutorizacaoLoteZipResponse> nfeAutorizacaoLoteZipAsync(string nfeDadosMsgZip)
        {
            nfeAutorizacaoLoteZipRequest inValue = new nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            return ((NFeAutorizacao4Soap)(this)).nfeAutorizacaoLoteZipAsync(inValue);
        }
    }
}
