namespace EvreVik.ProdNFCeRecepcaoeventoRS {
    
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
        EvreVik.ProdNFCeRecepcaoeventoRS.nfeRecepcaoEventoResponse EvreVik.ProdNFCeRecepcaoeventoRS.NFeRecepcaoEvento4Soap.nfeRecepcaoEvento(EvreVik.ProdNFCeRecepcaoeventoRS.nfeRecepcaoEventoRequest request) {
            return base.Channel.nfeRecepcaoEvento(request);
        }
        
        public System.Xml.XmlNode nfeRecepcaoEvento(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNFCeRecepcaoeventoRS.nfeRecepcaoEventoRequest inValue = new EvreVik.ProdNFCeRecepcaoeventoRS.nfeRecepcaoEventoRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNFCeRecepcaoeventoRS.nfeRecepcaoEventoResponse retVal = ((EvreVik.ProdNFCeRecepcaoeventoRS.NFeRecepcaoEvento4Soap)(this)).nfeRecepcaoEvento(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
