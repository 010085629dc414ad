namespace EvreVik.wsCorreios {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AtendeClienteClient : System.ServiceModel.ClientBase<AtendeCliente>, AtendeCliente {
        
        public AtendeClienteClient() {
        }
        
        public AtendeClienteClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AtendeClienteClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AtendeClienteClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AtendeClienteClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.wsCorreios.consultaCEPResponse EvreVik.wsCorreios.AtendeCliente.consultaCEP(EvreVik.wsCorreios.consultaCEPRequest request) {
            return base.Channel.consultaCEP(request);
        }
        
        public EvreVik.wsCorreios.enderecoERP consultaCEP(string cep) {
            EvreVik.wsCorreios.consultaCEPRequest inValue = new EvreVik.wsCorreios.consultaCEPRequest();
            inValue.cep = cep;
            EvreVik.wsCorreios.consultaCEPResponse retVal = ((EvreVik.wsCorreios.AtendeCliente)(this)).consultaCEP(inValue);
            return retVal.@return;
        }
    }
}
