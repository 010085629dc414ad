namespace EvreVik.ProdNFeRecepcaoEventoAN {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeRecepcaoEvento4SoapClient : System.ServiceModel.ClientBase<NFeRecepcaoEvento4Soap>, NFeRecepcaoEvento4Soap {
        
        public NFeRecepcaoEvento4SoapClient() {
        }
        
        public NFeRecepcaoEvento4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeRecepcaoEvento4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRecepcaoEvento4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRecepcaoEvento4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdNFeRecepcaoEventoAN.nfeRecepcaoEventoNFResponse EvreVik.ProdNFeRecepcaoEventoAN.NFeRecepcaoEvento4Soap.nfeRecepcaoEventoNF(EvreVik.ProdNFeRecepcaoEventoAN.nfeRecepcaoEventoNFRequest request) {
            return base.Channel.nfeRecepcaoEventoNF(request);
        }
        
        public System.Xml.XmlNode nfeRecepcaoEventoNF(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNFeRecepcaoEventoAN.nfeRecepcaoEventoNFRequest inValue = new EvreVik.ProdNFeRecepcaoEventoAN.nfeRecepcaoEventoNFRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNFeRecepcaoEventoAN.nfeRecepcaoEventoNFResponse retVal = ((EvreVik.ProdNFeRecepcaoEventoAN.NFeRecepcaoEvento4Soap)(this)).nfeRecepcaoEventoNF(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
