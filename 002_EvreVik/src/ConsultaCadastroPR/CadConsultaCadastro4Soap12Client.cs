namespace EvreVik.ConsultaCadastroPR {
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Xml;
    using System.Threading.Tasks;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class CadConsultaCadastro4Soap12Client : System.ServiceModel.ClientBase<CadConsultaCadastro4Soap12>, CadConsultaCadastro4Soap12 {
        public CadConsultaCadastro4Soap12Client() {
        }

        public CadConsultaCadastro4Soap12Client(string endpointConfigurationName) :  base(endpointConfigurationName) {
        }

        public CadConsultaCadastro4Soap12Client(string endpointConfigurationName, string remoteAddress) :  base(endpointConfigurationName, remoteAddress) {
        }

        public CadConsultaCadastro4Soap12Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :  base(endpointConfigurationName, remoteAddress) {
        }

        public CadConsultaCadastro4Soap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :  base(binding, remoteAddress) {
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        consultaCadastroResponse CadConsultaCadastro4Soap12.consultaCadastro(consultaCadastroRequest request) {
            return base.Channel.consultaCadastro(request);
        }
        
        public XmlNode consultaCadastro(XmlNode nfeDadosMsg) {
            consultaCadastroRequest inValue = new consultaCadastroRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            consultaCadastroResponse retVal = ((CadConsultaCadastro4Soap12)(this)).consultaCadastro(inValue);
            return retVal.nfeResultMsg;
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<consultaCadastroResponse> CadConsultaCadastro4Soap12.consultaCadastroAsync(consultaCadastroRequest request) {
            return base.Channel.consultaCadastroAsync(request);
        }
        
        public System.Threading.Tasks.Task<consultaCadastroResponse> consultaCadastroAsync(XmlNode nfeDadosMsg) {
            consultaCadastroRequest inValue = new consultaCadastroRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((CadConsultaCadastro4Soap12)(this)).consultaCadastroAsync(inValue);
        }
    }
}
