namespace EvreVik.ProdNFeRecepcaoEventoPE {
    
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
        EvreVik.ProdNFeRecepcaoEventoPE.nfeRecepcaoEventoResponse EvreVik.ProdNFeRecepcaoEventoPE.NFeRecepcaoEvento4Soap12.nfeRecepcaoEvento(EvreVik.ProdNFeRecepcaoEventoPE.nfeRecepcaoEventoRequest request) {
            return base.Channel.nfeRecepcaoEvento(request);
        }
        
        public System.Xml.XmlNode nfeRecepcaoEvento(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNFeRecepcaoEventoPE.nfeRecepcaoEventoRequest inValue = new EvreVik.ProdNFeRecepcaoEventoPE.nfeRecepcaoEventoRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNFeRecepcaoEventoPE.nfeRecepcaoEventoResponse retVal = ((EvreVik.ProdNFeRecepcaoEventoPE.NFeRecepcaoEvento4Soap12)(this)).nfeRecepcaoEvento(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
