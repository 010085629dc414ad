namespace EvreVik.ConsultaCadastroRS {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4", ConfigurationName="ConsultaCadastroRS.CadConsultaCadastro4Soap12")]
    public interface CadConsultaCadastro4Soap12 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4/consultaCadastro", ReplyAction="*")]
        EvreVik.ConsultaCadastroRS.consultaCadastroResponse consultaCadastro(EvreVik.ConsultaCadastroRS.consultaCadastroRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4/consultaCadastro", ReplyAction="*")]
        System.Threading.Tasks.Task<EvreVik.ConsultaCadastroRS.consultaCadastroResponse> consultaCadastroAsync(EvreVik.ConsultaCadastroRS.consultaCadastroRequest request);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="consultaCadastro", WrapperNamespace="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4", IsWrapped=true)]
    public partial class consultaCadastroRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4", Order=0)]
        public System.Xml.Linq.XElement nfeDadosMsg;
        
        public consultaCadastroRequest() {
        }
        
        public consultaCadastroRequest(System.Xml.Linq.XElement nfeDadosMsg) {
            this.nfeDadosMsg = nfeDadosMsg;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="consultaCadastroResponse", WrapperNamespace="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4", IsWrapped=true)]
    public partial class consultaCadastroResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4", Order=0)]
        public System.Xml.Linq.XElement consultaCadastroResult;
        
        public consultaCadastroResponse() {
        }
        
        public consultaCadastroResponse(System.Xml.Linq.XElement consultaCadastroResult) {
            this.consultaCadastroResult = consultaCadastroResult;
        }
    }
}
