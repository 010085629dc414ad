namespace EvreVik.HomoNFCeRetAutorizacaoAM {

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
        EvreVik.HomoNFCeRetAutorizacaoAM.nfeRetAutorizacaoLoteResponse EvreVik.HomoNFCeRetAutorizacaoAM.NfeRetAutorizacao4Soap.nfeRetAutorizacaoLote(EvreVik.HomoNFCeRetAutorizacaoAM.nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeRetAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.HomoNFCeRetAutorizacaoAM.nfeRetAutorizacaoLoteRequest inValue = new EvreVik.HomoNFCeRetAutorizacaoAM.nfeRetAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.HomoNFCeRetAutorizacaoAM.nfeRetAutorizacaoLoteResponse retVal = ((EvreVik.HomoNFCeRetAutorizacaoAM.NfeRetAutorizacao4Soap)(this)).nfeRetAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.HomoNFCeRetAutorizacaoAM.nfeRetAutorizacaoLoteResponse> EvreVik.HomoNFCeRetAutorizacaoAM.NfeRetAutorizacao4Soap.nfeRetAutorizacaoLoteAsync(EvreVik.HomoNFCeRetAutorizacaoAM.nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLoteAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.HomoNFCeRetAutorizacaoAM.nfeRetAutorizacaoLoteResponse> nfeRetAutorizacaoLoteAsync(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.HomoNFCeRetAutorizacaoAM.nfeRetAutorizacaoLoteRequest inValue = new EvreVik.HomoNFCeRetAutorizacaoAM.nfeRetAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((EvreVik.HomoNFCeRetAutorizacaoAM.NfeRetAutorizacao4Soap)(this)).nfeRetAutorizacaoLoteAsync(inValue);
        }
    }
}
