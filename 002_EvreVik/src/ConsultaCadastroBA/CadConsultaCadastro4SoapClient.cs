namespace EvreVik.ConsultaCadastroBA {
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Xml;
    using System.Threading.Tasks;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class CadConsultaCadastro4SoapClient : System.ServiceModel.ClientBase<CadConsultaCadastro4Soap>, CadConsultaCadastro4Soap {
        public CadConsultaCadastro4SoapClient() {
        }

        public CadConsultaCadastro4SoapClient(string endpointConfigurationName) :  base(endpointConfigurationName) {
        }

        public CadConsultaCadastro4SoapClient(string endpointConfigurationName, string remoteAddress) :  base(endpointConfigurationName, remoteAddress) {
        }

        public CadConsultaCadastro4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :  base(endpointConfigurationName, remoteAddress) {
        }

        public CadConsultaCadastro4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :  base(binding, remoteAddress) {
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        consultaCadastroResponse CadConsultaCadastro4Soap.consultaCadastro(consultaCadastroRequest request) {
            return base.Channel.consultaCadastro(request);
        }
        
        public XmlNode consultaCadastro(XmlNode nfeDadosMsg) {
            consultaCadastroRequest inValue = new consultaCadastroRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            consultaCadastroResponse retVal = ((CadConsultaCadastro4Soap)(this)).consultaCadastro(inValue);
            return retVal.nfeResultMsg;
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<consultaCadastroResponse> CadConsultaCadastro4Soap.consultaCadastroAsync(consultaCadastroRequest request) {
            return base.Channel.consultaCadastroAsync(request);
        }
        
        public System.Threading.Tasks.Task<consultaCadastroResponse> consultaCadastroAsync(XmlNode nfeDadosMsg) {
            consultaCadastroRequest inValue = new consultaCadastroRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((CadConsultaCadastro4Soap)(this)).consultaCadastroAsync(inValue);
        }
    }
}
