namespace EvreVik.ProdNFCeRecepcaoeventoPR {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeRecepcaoEvento4Soap12Client : System.ServiceModel.ClientBase<NFeRecepcaoEvento4Soap12>, NFeRecepcaoEvento4Soap12 {
        
        public NFeRecepcaoEvento4Soap12Client() {
        }
        
        public NFeRecepcaoEvento4Soap12Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeRecepcaoEvento4Soap12Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRecepcaoEvento4Soap12Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRecepcaoEvento4Soap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdNFCeRecepcaoeventoPR.nfeRecepcaoEventoNFResponse EvreVik.ProdNFCeRecepcaoeventoPR.NFeRecepcaoEvento4Soap12.nfeRecepcaoEventoNF(EvreVik.ProdNFCeRecepcaoeventoPR.nfeRecepcaoEventoNFRequest request) {
            return base.Channel.nfeRecepcaoEventoNF(request);
        }
        
        public System.Xml.XmlNode nfeRecepcaoEventoNF(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNFCeRecepcaoeventoPR.nfeRecepcaoEventoNFRequest inValue = new EvreVik.ProdNFCeRecepcaoeventoPR.nfeRecepcaoEventoNFRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNFCeRecepcaoeventoPR.nfeRecepcaoEventoNFResponse retVal = ((EvreVik.ProdNFCeRecepcaoeventoPR.NFeRecepcaoEvento4Soap12)(this)).nfeRecepcaoEventoNF(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
