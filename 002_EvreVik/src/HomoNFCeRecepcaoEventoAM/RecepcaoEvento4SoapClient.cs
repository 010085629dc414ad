namespace EvreVik.HomoNFCeRecepcaoEventoAM {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class RecepcaoEvento4SoapClient : System.ServiceModel.ClientBase<RecepcaoEvento4Soap>, RecepcaoEvento4Soap {

        public RecepcaoEvento4SoapClient() {
        }

        public RecepcaoEvento4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public RecepcaoEvento4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public RecepcaoEvento4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public RecepcaoEvento4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.HomoNFCeRecepcaoEventoAM.nfeRecepcaoEventoResponse EvreVik.HomoNFCeRecepcaoEventoAM.RecepcaoEvento4Soap.nfeRecepcaoEvento(EvreVik.HomoNFCeRecepcaoEventoAM.nfeRecepcaoEventoRequest request) {
            return base.Channel.nfeRecepcaoEvento(request);
        }

        public System.Xml.XmlNode nfeRecepcaoEvento(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.HomoNFCeRecepcaoEventoAM.nfeRecepcaoEventoRequest inValue = new EvreVik.HomoNFCeRecepcaoEventoAM.nfeRecepcaoEventoRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            EvreVik.HomoNFCeRecepcaoEventoAM.nfeRecepcaoEventoResponse retVal = ((EvreVik.HomoNFCeRecepcaoEventoAM.RecepcaoEvento4Soap)(this)).nfeRecepcaoEvento(inValue);
            return retVal.nfeResultMsg;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.HomoNFCeRecepcaoEventoAM.nfeRecepcaoEventoResponse> EvreVik.HomoNFCeRecepcaoEventoAM.RecepcaoEvento4Soap.nfeRecepcaoEventoAsync(EvreVik.HomoNFCeRecepcaoEventoAM.nfeRecepcaoEventoRequest request) {
            return base.Channel.nfeRecepcaoEventoAsync(request);
        }

        public System.Threading.Tasks.Task<EvreVik.HomoNFCeRecepcaoEventoAM.nfeRecepcaoEventoResponse> nfeRecepcaoEventoAsync(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.HomoNFCeRecepcaoEventoAM.nfeRecepcaoEventoRequest inValue = new EvreVik.HomoNFCeRecepcaoEventoAM.nfeRecepcaoEventoRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((EvreVik.HomoNFCeRecepcaoEventoAM.RecepcaoEvento4Soap)(this)).nfeRecepcaoEventoAsync(inValue);
        }
    }
}
