namespace EvreVik.ProdNFCeAutorizacaoMS {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeAutorizacaoSoapClient : System.ServiceModel.ClientBase<NFeAutorizacaoSoap>, NFeAutorizacaoSoap {
        public NFeAutorizacaoSoapClient() {
        }
        
        public NFeAutorizacaoSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NFeAutorizacaoSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeAutorizacaoSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NFeAutorizacaoSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        nfeAutorizacaoLoteResponse EvreVik.ProdNFCeAutorizacaoMS.NFeAutorizacaoSoap.nfeAutorizacaoLote(nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLote(request);
        }
        
        public EvreVik.ProdNFCeAutorizacaoMS.nfeResultMsg1 nfeAutorizacaoLote(EvreVik.ProdNFCeAutorizacaoMS.nfeResultMsg nfeDadosMsg) {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            nfeAutorizacaoLoteResponse retVal = ((NFeAutorizacaoSoap)(this)).nfeAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<nfeAutorizacaoLoteResponse> EvreVik.ProdNFCeAutorizacaoMS.NFeAutorizacaoSoap.nfeAutorizacaoLoteAsync(nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLoteAsync(request);
        }
        
        public System.Threading.Tasks.Task<nfeAutorizacaoLoteResponse> nfeAutorizacaoLoteAsync(EvreVik.ProdNFCeAutorizacaoMS.nfeResultMsg nfeDadosMsg) {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((NFeAutorizacaoSoap)(this)).nfeAutorizacaoLoteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ProdNFCeAutorizacaoMS.nfeAutorizacaoLoteZIPResponse EvreVik.ProdNFCeAutorizacaoMS.NFeAutorizacaoSoap.nfeAutorizacaoLoteZIP(EvreVik.ProdNFCeAutorizacaoMS.nfeAutorizacaoLoteZIPRequest request) {
            return base.Channel.nfeAutorizacaoLoteZIP(request);
        }
        
        public EvreVik.ProdNFCeAutorizacaoMS.nfeResultMsg1 nfeAutorizacaoLoteZIP(string nfeDadosMsgZip) {
            nfeAutorizacaoLoteZIPRequest inValue = new nfeAutorizacaoLoteZIPRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            nfeAutorizacaoLoteZIPResponse retVal = ((NFeAutorizacaoSoap)(this)).nfeAutorizacaoLoteZIP(inValue);
            return retVal.nfeResultMsg;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<nfeAutorizacaoLoteZIPResponse> EvreVik.ProdNFCeAutorizacaoMS.NFeAutorizacaoSoap.nfeAutorizacaoLoteZIPAsync(nfeAutorizacaoLoteZIPRequest request) {
            return base.Channel.nfeAutorizacaoLoteZIPAsync(request);
        }
        
        public System.Threading.Tasks.Task<nfeAutorizacaoLoteZIPResponse> nfeAutorizacaoLoteZIPAsync(string nfeDadosMsgZip) {
            nfeAutorizacaoLoteZIPRequest inValue = new nfeAutorizacaoLoteZIPRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            return ((NFeAutorizacaoSoap)(this)).nfeAutorizacaoLoteZIPAsync(inValue);
        }
    }
}
