namespace EvreVik.ProdNFCeRetAutorizacaoMS {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeRetAutorizacaoSoapClient : System.ServiceModel.ClientBase<NFeRetAutorizacaoSoap>, NFeRetAutorizacaoSoap {
        
        public NFeRetAutorizacaoSoapClient() {
        }
        
        public NFeRetAutorizacaoSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeRetAutorizacaoSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRetAutorizacaoSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRetAutorizacaoSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdNFCeRetAutorizacaoMS.nfeRetAutorizacaoLoteResponse EvreVik.ProdNFCeRetAutorizacaoMS.NFeRetAutorizacaoSoap.nfeRetAutorizacaoLote(EvreVik.ProdNFCeRetAutorizacaoMS.nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeRetAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNFCeRetAutorizacaoMS.nfeRetAutorizacaoLoteRequest inValue = new EvreVik.ProdNFCeRetAutorizacaoMS.nfeRetAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNFCeRetAutorizacaoMS.nfeRetAutorizacaoLoteResponse retVal = ((EvreVik.ProdNFCeRetAutorizacaoMS.NFeRetAutorizacaoSoap)(this)).nfeRetAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
