namespace EvreVik.NFCeHomoNfeRetAutorizacaoRS {
    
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
        EvreVik.NFCeHomoNfeRetAutorizacaoRS.nfeRetAutorizacaoLoteResponse EvreVik.NFCeHomoNfeRetAutorizacaoRS.NFeRetAutorizacao4Soap.nfeRetAutorizacaoLote(EvreVik.NFCeHomoNfeRetAutorizacaoRS.nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeRetAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.NFCeHomoNfeRetAutorizacaoRS.nfeRetAutorizacaoLoteRequest inValue = new EvreVik.NFCeHomoNfeRetAutorizacaoRS.nfeRetAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.NFCeHomoNfeRetAutorizacaoRS.nfeRetAutorizacaoLoteResponse retVal = ((EvreVik.NFCeHomoNfeRetAutorizacaoRS.NFeRetAutorizacao4Soap)(this)).nfeRetAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
