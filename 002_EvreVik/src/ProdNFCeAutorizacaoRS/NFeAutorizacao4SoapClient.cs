using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;

namespace EvreVik.ProdNFCeAutorizacaoRS
{
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class NFeAutorizacao4SoapClient : ClientBase<NFeAutorizacao4Soap>, NFeAutorizacao4Soap
    {
        public NFeAutorizacao4SoapClient()
        {
        }

        public NFeAutorizacao4SoapClient(string endpointConfigurationName) 
            : base(endpointConfigurationName)
        {
        }

        public NFeAutorizacao4SoapClient(string endpointConfigurationName, string remoteAddress) 
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public NFeAutorizacao4SoapClient(string endpointConfigurationName, EndpointAddress remoteAddress) 
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public NFeAutorizacao4SoapClient(Binding binding, EndpointAddress remoteAddress) 
            : base(binding, remoteAddress)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        nfeAutorizacaoLoteResponse NFeAutorizacao4Soap.nfeAutorizacaoLote(nfeAutorizacaoLoteRequest request)
        {
            return base.Channel.nfeAutorizacaoLote(request);
        }

        public XmlNode nfeAutorizacaoLote(XmlNode nfeDadosMsg)
        {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            nfeAutorizacaoLoteResponse retVal = ((NFeAutorizacao4Soap)(this)).nfeAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<nfeAutorizacaoLoteResponse> NFeAutorizacao4Soap.nfeAutorizacaoLoteAsync(nfeAutorizacaoLoteRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteAsync(request);
        }

        public Task<nfeAutorizacaoLoteResponse> nfeAutorizacaoLoteAsync(XmlNode nfeDadosMsg)
        {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((NFeAutorizacao4Soap)(this)).nfeAutorizacaoLoteAsync(inValue);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        nfeAutorizacaoLoteZipResponse NFeAutorizacao4Soap.nfeAutorizacaoLoteZip(nfeAutorizacaoLoteZipRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteZip(request);
        }

        public XmlNode nfeAutorizacaoLoteZip(string nfeDadosMsgZip)
        {
            nfeAutorizacaoLoteZipRequest inValue = new nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            nfeAutorizacaoLoteZipResponse retVal = ((NFeAutorizacao4Soap)(this)).nfeAutorizacaoLoteZip(inValue);
            return retVal.nfeResultMsg;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<nfeAutorizacaoLoteZipResponse> NFeAutorizacao4Soap.nfeAutorizacaoLoteZipAsync(nfeAutorizacaoLoteZipRequest request)
        {
            return base.Channel.nfeAutorizacaoLoteZipAsync(request);
        }

        public Task<nfeAutorizacaoLoteZipResponse> nfeAutorizacaoLoteZipAsync(string nfeDadosMsgZip)
        {
            nfeAutorizacaoLoteZipRequest inValue = new nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            return ((NFeAutorizacao4Soap)(this)).nfeAutorizacaoLoteZipAsync(inValue);
        }
    }
}
