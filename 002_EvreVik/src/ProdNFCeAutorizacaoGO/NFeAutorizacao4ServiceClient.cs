namespace EvreVik.ProdNFCeAutorizacaoGO {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeAutorizacao4ServiceClient : System.ServiceModel.ClientBase<NFeAutorizacao4Service>, NFeAutorizacao4Service {
        public NFeAutorizacao4ServiceClient() {
        }
        
        public NFeAutorizacao4ServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeAutorizacao4ServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeAutorizacao4ServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeAutorizacao4ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        nfeAutorizacaoLoteResponse EvreVik.ProdNFCeAutorizacaoGO.NFeAutorizacao4Service.nfeAutorizacaoLote(nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            nfeAutorizacaoLoteResponse retVal = ((NFeAutorizacao4Service)(this)).nfeAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<nfeAutorizacaoLoteResponse> EvreVik.ProdNFCeAutorizacaoGO.NFeAutorizacao4Service.nfeAutorizacaoLoteAsync(nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLoteAsync(request);
        }
        
        public System.Threading.Tasks.Task<nfeAutorizacaoLoteResponse> nfeAutorizacaoLoteAsync(System.Xml.XmlNode nfeDadosMsg) {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((NFeAutorizacao4Service)(this)).nfeAutorizacaoLoteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        nfeAutorizacaoLoteZIPResponse EvreVik.ProdNFCeAutorizacaoGO.NFeAutorizacao4Service.nfeAutorizacaoLoteZIP(nfeAutorizacaoLoteZIPRequest request) {
            return base.Channel.nfeAutorizacaoLoteZIP(request);
        }
        
        public System.Xml.XmlNode nfeAutorizacaoLoteZIP(System.Xml.XmlNode nfeDadosMsgZip) {
            nfeAutorizacaoLoteZIPRequest inValue = new nfeAutorizacaoLoteZIPRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            nfeAutorizacaoLoteZIPResponse retVal = ((NFeAutorizacao4Service)(this)).nfeAutorizacaoLoteZIP(inValue);
            return retVal.nfeResultMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<nfeAutorizacaoLoteZIPResponse> EvreVik.ProdNFCeAutorizacaoGO.NFeAutorizacao4Service.nfeAutorizacaoLoteZIPAsync(nfeAutorizacaoLoteZIPRequest request) {
            return base.Channel.nfeAutorizacaoLoteZIPAsync(request);
        }
        
        public System.Threading.Tasks.Task<nfeAutorizacaoLoteZIPResponse> nfeAutorizacaoLoteZIPAsync(System.Xml.XmlNode nfeDadosMsgZip) {
            nfeAutorizacaoLoteZIPRequest inValue = new nfeAutorizacaoLoteZIPRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            return ((NFeAutorizacao4Service)(this)).nfeAutorizacaoLoteZIPAsync(inValue);
        }
    }
}
