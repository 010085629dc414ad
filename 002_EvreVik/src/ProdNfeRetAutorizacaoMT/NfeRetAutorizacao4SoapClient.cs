namespace EvreVik.ProdNfeRetAutorizacaoMT {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NfeRetAutorizacao4SoapClient : System.ServiceModel.ClientBase<NfeRetAutorizacao4Soap>, NfeRetAutorizacao4Soap {
        
        public NfeRetAutorizacao4SoapClient() {
        }
        
        public NfeRetAutorizacao4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NfeRetAutorizacao4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NfeRetAutorizacao4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NfeRetAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdNfeRetAutorizacaoMT.nfeRetAutorizacaoLoteResponse EvreVik.ProdNfeRetAutorizacaoMT.NfeRetAutorizacao4Soap.nfeRetAutorizacaoLote(EvreVik.ProdNfeRetAutorizacaoMT.nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeRetAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNfeRetAutorizacaoMT.nfeRetAutorizacaoLoteRequest inValue = new EvreVik.ProdNfeRetAutorizacaoMT.nfeRetAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNfeRetAutorizacaoMT.nfeRetAutorizacaoLoteResponse retVal = ((EvreVik.ProdNfeRetAutorizacaoMT.NfeRetAutorizacao4Soap)(this)).nfeRetAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
