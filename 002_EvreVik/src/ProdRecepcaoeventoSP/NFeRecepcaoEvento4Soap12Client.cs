namespace EvreVik.ProdRecepcaoeventoSP {
    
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
        EvreVik.ProdRecepcaoeventoSP.nfeRecepcaoEventoResponse EvreVik.ProdRecepcaoeventoSP.NFeRecepcaoEvento4Soap12.nfeRecepcaoEvento(EvreVik.ProdRecepcaoeventoSP.nfeRecepcaoEventoRequest request) {
            return base.Channel.nfeRecepcaoEvento(request);
        }
        
        public System.Xml.XmlNode nfeRecepcaoEvento(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdRecepcaoeventoSP.nfeRecepcaoEventoRequest inValue = new EvreVik.ProdRecepcaoeventoSP.nfeRecepcaoEventoRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdRecepcaoeventoSP.nfeRecepcaoEventoResponse retVal = ((EvreVik.ProdRecepcaoeventoSP.NFeRecepcaoEvento4Soap12)(this)).nfeRecepcaoEvento(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
