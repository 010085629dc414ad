namespace EvreVik.NFeDistribuicaoDFeAN {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeDistribuicaoDFeSoapClient : System.ServiceModel.ClientBase<NFeDistribuicaoDFeSoap>, NFeDistribuicaoDFeSoap {
        
        public NFeDistribuicaoDFeSoapClient() {
        }
        
        public NFeDistribuicaoDFeSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeDistribuicaoDFeSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeDistribuicaoDFeSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeDistribuicaoDFeSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.NFeDistribuicaoDFeAN.nfeDistDFeInteresseResponse EvreVik.NFeDistribuicaoDFeAN.NFeDistribuicaoDFeSoap.nfeDistDFeInteresse(EvreVik.NFeDistribuicaoDFeAN.nfeDistDFeInteresseRequest request) {
            return base.Channel.nfeDistDFeInteresse(request);
        }
        
        public System.Xml.Linq.XElement nfeDistDFeInteresse(System.Xml.Linq.XElement nfeDadosMsg) {
            EvreVik.NFeDistribuicaoDFeAN.nfeDistDFeInteresseRequest inValue = new EvreVik.NFeDistribuicaoDFeAN.nfeDistDFeInteresseRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.NFeDistribuicaoDFeAN.nfeDistDFeInteresseResponse retVal = ((EvreVik.NFeDistribuicaoDFeAN.NFeDistribuicaoDFeSoap)(this)).nfeDistDFeInteresse(inValue);
            return retVal.nfeDistDFeInteresseResult;
        }
    }
}
