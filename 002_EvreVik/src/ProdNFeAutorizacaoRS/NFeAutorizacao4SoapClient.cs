namespace EvreVik.ProdNFeAutorizacaoRS {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeAutorizacao4SoapClient : System.ServiceModel.ClientBase<NFeAutorizacao4Soap>, NFeAutorizacao4Soap {
        
        public NFeAutorizacao4SoapClient() {
        }
        
        public NFeAutorizacao4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeAutorizacao4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeAutorizacao4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdNFeAutorizacaoRS.nfeAutorizacaoLoteResponse EvreVik.ProdNFeAutorizacaoRS.NFeAutorizacao4Soap.nfeAutorizacaoLote(EvreVik.ProdNFeAutorizacaoRS.nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNFeAutorizacaoRS.nfeAutorizacaoLoteRequest inValue = new EvreVik.ProdNFeAutorizacaoRS.nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNFeAutorizacaoRS.nfeAutorizacaoLoteResponse retVal = ((EvreVik.ProdNFeAutorizacaoRS.NFeAutorizacao4Soap)(this)).nfeAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
