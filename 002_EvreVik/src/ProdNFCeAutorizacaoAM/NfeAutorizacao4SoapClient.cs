namespace EvreVik.ProdNFCeAutorizacaoAM {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NfeAutorizacao4SoapClient : System.ServiceModel.ClientBase<NfeAutorizacao4Soap>, NfeAutorizacao4Soap {
        public NfeAutorizacao4SoapClient() {
        }
        
        public NfeAutorizacao4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NfeAutorizacao4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NfeAutorizacao4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NfeAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        nfeAutorizacaoLoteResponse EvreVik.ProdNFCeAutorizacaoAM.NfeAutorizacao4Soap.nfeAutorizacaoLote(nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            nfeAutorizacaoLoteResponse retVal = ((NfeAutorizacao4Soap)(this)).nfeAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<nfeAutorizacaoLoteResponse> EvreVik.ProdNFCeAutorizacaoAM.NfeAutorizacao4Soap.nfeAutorizacaoLoteAsync(nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLoteAsync(request);
        }
        
        public System.Threading.Tasks.Task<nfeAutorizacaoLoteResponse> nfeAutorizacaoLoteAsync(System.Xml.XmlNode nfeDadosMsg) {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((NfeAutorizacao4Soap)(this)).nfeAutorizacaoLoteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        nfeAutorizacaoLoteZipResponse EvreVik.ProdNFCeAutorizacaoAM.NfeAutorizacao4Soap.nfeAutorizacaoLoteZip(nfeAutorizacaoLoteZipRequest request) {
            return base.Channel.nfeAutorizacaoLoteZip(request);
        }
        
        public System.Xml.XmlNode nfeAutorizacaoLoteZip(string nfeDadosMsgZip) {
            nfeAutorizacaoLoteZipRequest inValue = new nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            nfeAutorizacaoLoteZipResponse retVal = ((NfeAutorizacao4Soap)(this)).nfeAutorizacaoLoteZip(inValue);
            return retVal.nfeResultMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<nfeAutorizacaoLoteZipResponse> EvreVik.ProdNFCeAutorizacaoAM.NfeAutorizacao4Soap.nfeAutorizacaoLoteZipAsync(nfeAutorizacaoLoteZipRequest request) {
            return base.Channel.nfeAutorizacaoLoteZipAsync(request);
        }
        
        public System.Threading.Tasks.Task<nfeAutorizacaoLoteZipResponse> nfeAutorizacaoLoteZipAsync(string nfeDadosMsgZip) {
            nfeAutorizacaoLoteZipRequest inValue = new nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            return ((NfeAutorizacao4Soap)(this)).nfeAutorizacaoLoteZipAsync(inValue);
        }
    }
}
