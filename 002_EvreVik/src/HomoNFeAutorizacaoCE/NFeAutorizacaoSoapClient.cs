using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;

namespace EvreVik.HomoNFeAutorizacaoCE
{
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NFeAutorizacaoSoapClient : System.ServiceModel.ClientBase<NFeAutorizacaoSoap>, NFeAutorizacaoSoap
    {
        public NFeAutorizacaoSoapClient()
        {
        }

        public NFeAutorizacaoSoapClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public NFeAutorizacaoSoapClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public NFeAutorizacaoSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public NFeAutorizacaoSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        HomoNFeAutorizacaoCE.nfeAutorizacaoLoteResponse HomoNFeAutorizacaoCE.NFeAutorizacaoSoap.nfeAutorizacaoLote(HomoNFeAutorizacaoCE.nfeAutorizacaoLoteRequest request)
        {
            return base.Channel.nfeAutorizacaoLote(request);
        }

        public System.Xml.XmlNode nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg)
        {
            HomoNFeAutorizacaoCE.nfeAutorizacaoLoteRequest inValue = new HomoNFeAutorizacaoCE.nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            HomoNFeAutorizacaoCE.nfeAutorizacaoLoteResponse retVal = ((HomoNFeAutorizacaoCE.NFeAutorizacaoSoap)(this)).nfeAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<HomoNFeAutorizacaoCE.nfeAutorizacaoLoteResponse> HomoNFeAutorizacaoCE.NFeAutorizacaoSoap.nfeAutorizacaoLoteAsync(HomoNFeAutorizacaoCE.nfeAutorizacaoLoteRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteAsync(request);
        }

        public System.Threading.Tasks.Task<HomoNFeAutorizacaoCE.nfeAutorizacaoLoteResponse> nfeAutorizacaoLoteAsync(System.Xml.XmlNode nfeDadosMsg)
        {
            HomoNFeAutorizacaoCE.nfeAutorizacaoLoteRequest inValue = new HomoNFeAutorizacaoCE.nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((HomoNFeAutorizacaoCE.NFeAutorizacaoSoap)(this)).nfeAutorizacaoLoteAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        HomoNFeAutorizacaoCE.nfeAutorizacaoLoteZipResponse HomoNFeAutorizacaoCE.NFeAutorizacaoSoap.nfeAutorizacaoLoteZip(HomoNFeAutorizacaoCE.nfeAutorizacaoLoteZipRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteZip(request);
        }

        public System.Xml.XmlNode nfeAutorizacaoLoteZip(string nfeDadosMsgZip)
        {
            HomoNFeAutorizacaoCE.nfeAutorizacaoLoteZipRequest inValue = new HomoNFeAutorizacaoCE.nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            HomoNFeAutorizacaoCE.nfeAutorizacaoLoteZipResponse retVal = ((HomoNFeAutorizacaoCE.NFeAutorizacaoSoap)(this)).nfeAutorizacaoLoteZip(inValue);
            return retVal.nfeAutorizacaoLoteZipResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<HomoNFeAutorizacaoCE.nfeAutorizacaoLoteZipResponse> HomoNFeAutorizacaoCE.NFeAutorizacaoSoap.nfeAutorizacaoLoteZipAsync(HomoNFeAutorizacaoCE.nfeAutorizacaoLoteZipRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteZipAsync(request);
        }

        public System.Threading.Tasks.Task<HomoNFeAutorizacaoCE.nfeAutorizacaoLoteZipResponse> nfeAutorizacaoLoteZipAsync(string nfeDadosMsgZip)
        {
            HomoNFeAutorizacaoCE.nfeAutorizacaoLoteZipRequest inValue = new HomoNFeAutorizacaoCE.nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            return ((HomoNFeAutorizacaoCE.NFeAutorizacaoSoap)(this)).nfeAutorizacaoLoteZipAsync(inValue);
        }
    }
}
