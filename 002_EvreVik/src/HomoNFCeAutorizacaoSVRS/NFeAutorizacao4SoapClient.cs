using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;

namespace EvreVik.HomoNFCeAutorizacaoSVRS
{
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeAutorizacao4SoapClient : System.ServiceModel.ClientBase<NFeAutorizacao4Soap>, NFeAutorizacao4Soap
    {
        public NFeAutorizacao4SoapClient()
        {
        }

        public NFeAutorizacao4SoapClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public NFeAutorizacao4SoapClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public NFeAutorizacao4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public NFeAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteResponse HomoNFCeAutorizacaoSVRS.NFeAutorizacao4Soap.nfeAutorizacaoLote(HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteRequest request)
        {
            return base.Channel.nfeAutorizacaoLote(request);
        }

        public System.Xml.XmlNode nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg)
        {
            HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteRequest inValue = new HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteResponse retVal = ((HomoNFCeAutorizacaoSVRS.NFeAutorizacao4Soap)(this)).nfeAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteResponse> HomoNFCeAutorizacaoSVRS.NFeAutorizacao4Soap.nfeAutorizacaoLoteAsync(HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteAsync(request);
        }

        public System.Threading.Tasks.Task<HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteResponse> nfeAutorizacaoLoteAsync(System.Xml.XmlNode nfeDadosMsg)
        {
            HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteRequest inValue = new HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((HomoNFCeAutorizacaoSVRS.NFeAutorizacao4Soap)(this)).nfeAutorizacaoLoteAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteZipResponse HomoNFCeAutorizacaoSVRS.NFeAutorizacao4Soap.nfeAutorizacaoLoteZip(HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteZipRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteZip(request);
        }

        public System.Xml.XmlNode nfeAutorizacaoLoteZip(string nfeDadosMsgZip)
        {
            HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteZipRequest inValue = new HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteZipResponse retVal = ((HomoNFCeAutorizacaoSVRS.NFeAutorizacao4Soap)(this)).nfeAutorizacaoLoteZip(inValue);
            return retVal.nfeResultMsg;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteZipResponse> HomoNFCeAutorizacaoSVRS.NFeAutorizacao4Soap.nfeAutorizacaoLoteZipAsync(HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteZipRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteZipAsync(request);
        }

        public System.Threading.Tasks.Task<HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteZipResponse> nfeAutorizacaoLoteZipAsync(string nfeDadosMsgZip)
        {
            HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteZipRequest inValue = new HomoNFCeAutorizacaoSVRS.nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            return ((HomoNFCeAutorizacaoSVRS.NFeAutorizacao4Soap)(this)).nfeAutorizacaoLoteZipAsync(inValue);
        }
    }
}
