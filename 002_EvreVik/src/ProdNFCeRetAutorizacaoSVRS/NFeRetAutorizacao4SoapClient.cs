namespace EvreVik.ProdNFCeRetAutorizacaoSVRS {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeRetAutorizacao4SoapClient : System.ServiceModel.ClientBase<NFeRetAutorizacao4Soap>, NFeRetAutorizacao4Soap {
        
        public NFeRetAutorizacao4SoapClient() {
        }
        
        public NFeRetAutorizacao4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeRetAutorizacao4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRetAutorizacao4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRetAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdNFCeRetAutorizacaoSVRS.nfeRetAutorizacaoLoteResponse EvreVik.ProdNFCeRetAutorizacaoSVRS.NFeRetAutorizacao4Soap.nfeRetAutorizacaoLote(EvreVik.ProdNFCeRetAutorizacaoSVRS.nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeRetAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNFCeRetAutorizacaoSVRS.nfeRetAutorizacaoLoteRequest inValue = new EvreVik.ProdNFCeRetAutorizacaoSVRS.nfeRetAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNFCeRetAutorizacaoSVRS.nfeRetAutorizacaoLoteResponse retVal = ((EvreVik.ProdNFCeRetAutorizacaoSVRS.NFeRetAutorizacao4Soap)(this)).nfeRetAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
