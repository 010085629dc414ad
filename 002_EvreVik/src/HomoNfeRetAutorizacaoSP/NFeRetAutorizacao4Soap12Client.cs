namespace EvreVik.HomoNfeRetAutorizacaoSP {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeRetAutorizacao4Soap12Client : System.ServiceModel.ClientBase<NFeRetAutorizacao4Soap12>, NFeRetAutorizacao4Soap12 {
        
        public NFeRetAutorizacao4Soap12Client() {
        }
        
        public NFeRetAutorizacao4Soap12Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeRetAutorizacao4Soap12Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRetAutorizacao4Soap12Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeRetAutorizacao4Soap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.HomoNfeRetAutorizacaoSP.nfeRetAutorizacaoLoteResponse EvreVik.HomoNfeRetAutorizacaoSP.NFeRetAutorizacao4Soap12.nfeRetAutorizacaoLote(EvreVik.HomoNfeRetAutorizacaoSP.nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeRetAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.HomoNfeRetAutorizacaoSP.nfeRetAutorizacaoLoteRequest inValue = new EvreVik.HomoNfeRetAutorizacaoSP.nfeRetAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.HomoNfeRetAutorizacaoSP.nfeRetAutorizacaoLoteResponse retVal = ((EvreVik.HomoNfeRetAutorizacaoSP.NFeRetAutorizacao4Soap12)(this)).nfeRetAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
