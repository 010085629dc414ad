namespace EvreVik.ConsultaCadastroCE {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CadConsultaCadastroSoap12Client : System.ServiceModel.ClientBase<CadConsultaCadastroSoap12>, CadConsultaCadastroSoap12 {
        
        public CadConsultaCadastroSoap12Client() {
        }
        
        public CadConsultaCadastroSoap12Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CadConsultaCadastroSoap12Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CadConsultaCadastroSoap12Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CadConsultaCadastroSoap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.ConsultaCadastroCE.consultaCadastroResponse EvreVik.ConsultaCadastroCE.CadConsultaCadastroSoap12.consultaCadastro(EvreVik.ConsultaCadastroCE.consultaCadastroRequest request) {
            return base.Channel.consultaCadastro(request);
        }
        
        public System.Xml.XmlNode consultaCadastro(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.ConsultaCadastroCE.consultaCadastroRequest inValue = new EvreVik.ConsultaCadastroCE.consultaCadastroRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.ConsultaCadastroCE.consultaCadastroResponse retVal = ((EvreVik.ConsultaCadastroCE.CadConsultaCadastroSoap12)(this)).consultaCadastro(inValue);
            return retVal.nfeResultMsg;
        }
    }
}
