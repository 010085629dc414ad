namespace EvreVik.ProdRecepcaoEventoMT {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class RecepcaoEvento4SoapClient : System.ServiceModel.ClientBase<RecepcaoEvento4Soap>, RecepcaoEvento4Soap {
        
        public RecepcaoEvento4SoapClient() {
        }
        
        public RecepcaoEvento4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public RecepcaoEvento4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RecepcaoEvento4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RecepcaoEvento4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdRecepcaoEventoMT.nfeRecepcaoEventoResponse EvreVik.ProdRecepcaoEventoMT.RecepcaoEvento4Soap.nfeRecepcaoEvento(EvreVik.ProdRecepcaoEventoMT.nfeRecepcaoEventoRequest request) {
            return base.Channel.nfeRecepcaoEvento(request);
        }
        
        public System.Xml.XmlNode nfeRecepcaoEvento(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdRecepcaoEventoMT.nfeRecepcaoEventoRequest inValue = new EvreVik.ProdRecepcaoEventoMT.nfeRecepcaoEventoRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdRecepcaoEventoMT.nfeRecepcaoEventoResponse retVal = ((EvreVik.ProdRecepcaoEventoMT.RecepcaoEvento4Soap)(this)).nfeRecepcaoEvento(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
