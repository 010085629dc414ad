namespace EvreVik.ProdNFCeRetAutorizacaoGO {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeRetAutorizacao4ServiceClient : System.ServiceModel.ClientBase<NFeRetAutorizacao4Service>, NFeRetAutorizacao4Service {
        
        public NFeRetAutorizacao4ServiceClient() {
        }
        
        public NFeRetAutorizacao4ServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeRetAutorizacao4ServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRetAutorizacao4ServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRetAutorizacao4ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdNFCeRetAutorizacaoGO.nfeRetAutorizacaoLoteResponse EvreVik.ProdNFCeRetAutorizacaoGO.NFeRetAutorizacao4Service.nfeRetAutorizacaoLote(EvreVik.ProdNFCeRetAutorizacaoGO.nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeRetAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNFCeRetAutorizacaoGO.nfeRetAutorizacaoLoteRequest inValue = new EvreVik.ProdNFCeRetAutorizacaoGO.nfeRetAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNFCeRetAutorizacaoGO.nfeRetAutorizacaoLoteResponse retVal = ((EvreVik.ProdNFCeRetAutorizacaoGO.NFeRetAutorizacao4Service)(this)).nfeRetAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
