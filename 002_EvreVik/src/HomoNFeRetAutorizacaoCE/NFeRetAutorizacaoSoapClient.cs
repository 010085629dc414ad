using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;

namespace EvreVik.HomoNFeRetAutorizacaoCE {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeRetAutorizacaoSoapClient : System.ServiceModel.ClientBase<NFeRetAutorizacaoSoap>, NFeRetAutorizacaoSoap {
        
        public NFeRetAutorizacaoSoapClient() {
        }

        public NFeRetAutorizacaoSoapClient(string endpointConfigurationName) : base(endpointConfigurationName) {
        }

        public NFeRetAutorizacaoSoapClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress) {
        }

        public NFeRetAutorizacaoSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress) {
        }

        public NFeRetAutorizacaoSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        HomoNFeRetAutorizacaoCE.nfeRetAutorizacaoLoteResponse HomoNFeRetAutorizacaoCE.NFeRetAutorizacaoSoap.nfeRetAutorizacaoLote(HomoNFeRetAutorizacaoCE.nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeRetAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            HomoNFeRetAutorizacaoCE.nfeRetAutorizacaoLoteRequest inValue = new HomoNFeRetAutorizacaoCE.nfeRetAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            HomoNFeRetAutorizacaoCE.nfeRetAutorizacaoLoteResponse retVal = ((HomoNFeRetAutorizacaoCE.NFeRetAutorizacaoSoap)(this)).nfeRetAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<HomoNFeRetAutorizacaoCE.nfeRetAutorizacaoLoteResponse> HomoNFeRetAutorizacaoCE.NFeRetAutorizacaoSoap.nfeRetAutorizacaoLoteAsync(HomoNFeRetAutorizacaoCE.nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLoteAsync(request);
        }
        
        public System.Threading.Tasks.Task<HomoNFeRetAutorizacaoCE.nfeRetAutorizacaoLoteResponse> nfeRetAutorizacaoLoteAsync(System.Xml.XmlNode nfeDadosMsg) {
            HomoNFeRetAutorizacaoCE.nfeRetAutorizacaoLoteRequest inValue = new HomoNFeRetAutorizacaoCE.nfeRetAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((HomoNFeRetAutorizacaoCE.NFeRetAutorizacaoSoap)(this)).nfeRetAutorizacaoLoteAsync(inValue);
        }
    }
}
