namespace EvreVik.ConsultaCadastroMS {
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Xml;
    using System.Threading.Tasks;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class CadConsultaCadastroSoapClient : System.ServiceModel.ClientBase<CadConsultaCadastroSoap>, CadConsultaCadastroSoap {
        public CadConsultaCadastroSoapClient() {
        }

        public CadConsultaCadastroSoapClient(string endpointConfigurationName) :  base(endpointConfigurationName) {
        }

        public CadConsultaCadastroSoapClient(string endpointConfigurationName, string remoteAddress) :  base(endpointConfigurationName, remoteAddress) {
        }

        public CadConsultaCadastroSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :  base(endpointConfigurationName, remoteAddress) {
        }

        public CadConsultaCadastroSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :  base(binding, remoteAddress) {
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        consultaCadastroResponse CadConsultaCadastroSoap.consultaCadastro(consultaCadastroRequest request) {
            return base.Channel.consultaCadastro(request);
        }
        
        public XmlNode consultaCadastro(XmlNode nfeDadosMsg) {
            consultaCadastroRequest inValue = new consultaCadastroRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            consultaCadastroResponse retVal = ((CadConsultaCadastroSoap)(this)).consultaCadastro(inValue);
            return retVal.nfeResultMsg;
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<consultaCadastroResponse> CadConsultaCadastroSoap.consultaCadastroAsync(consultaCadastroRequest request) {
            return base.Channel.consultaCadastroAsync(request);
        }
        
        public System.Threading.Tasks.Task<consultaCadastroResponse> consultaCadastroAsync(XmlNode nfeDadosMsg) {
            consultaCadastroRequest inValue = new consultaCadastroRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((CadConsultaCadastroSoap)(this)).consultaCadastroAsync(inValue);
        }
    }
}
