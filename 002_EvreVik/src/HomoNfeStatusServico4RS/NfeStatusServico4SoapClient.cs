namespace EvreVik.HomoNfeStatusServico4RS {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NfeStatusServico4SoapClient : System.ServiceModel.ClientBase<NfeStatusServico4Soap>, NfeStatusServico4Soap {
        
        public NfeStatusServico4SoapClient() {
        }
        
        public NfeStatusServico4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NfeStatusServico4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NfeStatusServico4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NfeStatusServico4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.HomoNfeStatusServico4RS.nfeStatusServicoNFResponse EvreVik.HomoNfeStatusServico4RS.NfeStatusServico4Soap.nfeStatusServicoNF(EvreVik.HomoNfeStatusServico4RS.nfeStatusServicoNFRequest request) {
            return base.Channel.nfeStatusServicoNF(request);
        }
        
        public System.Xml.XmlNode nfeStatusServicoNF(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.HomoNfeStatusServico4RS.nfeStatusServicoNFRequest inValue = new EvreVik.HomoNfeStatusServico4RS.nfeStatusServicoNFRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.HomoNfeStatusServico4RS.nfeStatusServicoNFResponse retVal = ((EvreVik.HomoNfeStatusServico4RS.NfeStatusServico4Soap)(this)).nfeStatusServicoNF(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
