namespace EvreVik.ProdNfeautorizacaoSP {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeAutorizacao4Soap12Client : System.ServiceModel.ClientBase<NFeAutorizacao4Soap12>, NFeAutorizacao4Soap12 {
        
        public NFeAutorizacao4Soap12Client() {
        }
        
        public NFeAutorizacao4Soap12Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeAutorizacao4Soap12Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeAutorizacao4Soap12Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeAutorizacao4Soap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdNfeautorizacaoSP.nfeAutorizacaoLoteResponse EvreVik.ProdNfeautorizacaoSP.NFeAutorizacao4Soap12.nfeAutorizacaoLote(EvreVik.ProdNfeautorizacaoSP.nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ProdNfeautorizacaoSP.nfeAutorizacaoLoteRequest inValue = new EvreVik.ProdNfeautorizacaoSP.nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ProdNfeautorizacaoSP.nfeAutorizacaoLoteResponse retVal = ((EvreVik.ProdNfeautorizacaoSP.NFeAutorizacao4Soap12)(this)).nfeAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
