namespace EvreVik.ProdNfeAutorizacaoMT {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NfeAutorizacao4SoapClient : System.ServiceModel.ClientBase<NfeAutorizacao4Soap>, NfeAutorizacao4Soap {
        
        public NfeAutorizacao4SoapClient() {
        }
        
        public NfeAutorizacao4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NfeAutorizacao4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NfeAutorizacao4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NfeAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdNfeAutorizacaoMT.nfeAutorizacaoLoteResponse EvreVik.ProdNfeAutorizacaoMT.NfeAutorizacao4Soap.nfeAutorizacaoLote(EvreVik.ProdNfeAutorizacaoMT.nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNfeAutorizacaoMT.nfeAutorizacaoLoteRequest inValue = new EvreVik.ProdNfeAutorizacaoMT.nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNfeAutorizacaoMT.nfeAutorizacaoLoteResponse retVal = ((EvreVik.ProdNfeAutorizacaoMT.NfeAutorizacao4Soap)(this)).nfeAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
