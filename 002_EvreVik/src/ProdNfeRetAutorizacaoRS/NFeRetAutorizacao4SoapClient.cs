namespace EvreVik.ProdNfeRetAutorizacaoRS {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeRetAutorizacao4SoapClient : System.ServiceModel.ClientBase<NFeRetAutorizacao4Soap>, NFeRetAutorizacao4Soap {
        
        public NFeRetAutorizacao4SoapClient() {
        }
        
        public NFeRetAutorizacao4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeRetAutorizacao4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRetAutorizacao4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRetAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdNfeRetAutorizacaoRS.nfeRetAutorizacaoLoteResponse EvreVik.ProdNfeRetAutorizacaoRS.NFeRetAutorizacao4Soap.nfeRetAutorizacaoLote(EvreVik.ProdNfeRetAutorizacaoRS.nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeRetAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNfeRetAutorizacaoRS.nfeRetAutorizacaoLoteRequest inValue = new EvreVik.ProdNfeRetAutorizacaoRS.nfeRetAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNfeRetAutorizacaoRS.nfeRetAutorizacaoLoteResponse retVal = ((EvreVik.ProdNfeRetAutorizacaoRS.NFeRetAutorizacao4Soap)(this)).nfeRetAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
