namespace EvreVik.HomoNfeAutorizacaoRS {
    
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
        EvreVik.HomoNfeAutorizacaoRS.nfeAutorizacaoLoteResponse EvreVik.HomoNfeAutorizacaoRS.NFeAutorizacao4Soap.nfeAutorizacaoLote(EvreVik.HomoNfeAutorizacaoRS.nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.HomoNfeAutorizacaoRS.nfeAutorizacaoLoteRequest inValue = new EvreVik.HomoNfeAutorizacaoRS.nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.HomoNfeAutorizacaoRS.nfeAutorizacaoLoteResponse retVal = ((EvreVik.HomoNfeAutorizacaoRS.NFeAutorizacao4Soap)(this)).nfeAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
