using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace EvreVik.ConsultaCadastroSVRS
{
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class CadConsultaCadastro4SoapClient : ClientBase<CadConsultaCadastro4Soap>, CadConsultaCadastro4Soap
    {
        public CadConsultaCadastro4SoapClient()
        {
        }

        public CadConsultaCadastro4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }

        public CadConsultaCadastro4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public CadConsultaCadastro4SoapClient(string endpointConfigurationName, EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public CadConsultaCadastro4SoapClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        consultaCadastroResponse CadConsultaCadastro4Soap.consultaCadastro(consultaCadastroRequest request)
        {
            return base.Channel.consultaCadastro(request);
        }

        public XElement consultaCadastro(XElement nfeDadosMsg)
        {
            consultaCadastroRequest inValue = new consultaCadastroRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            consultaCadastroResponse retVal = ((CadConsultaCadastro4Soap)(this)).consultaCadastro(inValue);
            return retVal.consultaCadastroResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<consultaCadastroResponse> CadConsultaCadastro4Soap.consultaCadastroAsync(consultaCadastroRequest request)
        {
            return base.Channel.consultaCadastroAsync(request);
        }

        public Task<consultaCadastroResponse> consultaCadastroAsync(XElement nfeDadosMsg)
        {
            consultaCadastroRequest inValue = new consultaCadastroRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((CadConsultaCadastro4Soap)(this)).consultaCadastroAsync(inValue);
        }
    }

}
