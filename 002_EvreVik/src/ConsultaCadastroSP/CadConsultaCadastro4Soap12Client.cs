using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace EvreVik.ConsultaCadastroSP
{
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class CadConsultaCadastro4Soap12Client : ClientBase<CadConsultaCadastro4Soap12>, CadConsultaCadastro4Soap12
    {
        public CadConsultaCadastro4Soap12Client()
        {
        }

        public CadConsultaCadastro4Soap12Client(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public CadConsultaCadastro4Soap12Client(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public CadConsultaCadastro4Soap12Client(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public CadConsultaCadastro4Soap12Client(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        consultaCadastroResponse CadConsultaCadastro4Soap12.consultaCadastro(consultaCadastroRequest request)
        {
            return base.Channel.consultaCadastro(request);
        }

        public XmlNode consultaCadastro(XmlNode nfeDadosMsg)
        {
            consultaCadastroRequest inValue = new consultaCadastroRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            consultaCadastroResponse retVal = ((CadConsultaCadastro4Soap12)(this)).consultaCadastro(inValue);
            return retVal.nfeResultMsg;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<consultaCadastroResponse> CadConsultaCadastro4Soap12.consultaCadastroAsync(consultaCadastroRequest request)
        {
            return base.Channel.consultaCadastroAsync(request);
        }

        public Task<consultaCadastroResponse> consultaCadastroAsync(XmlNode nfeDadosMsg)
        {
            consultaCadastroRequest inValue = new consultaCadastroRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((CadConsultaCadastro4Soap12)(this)).consultaCadastroAsync(inValue);
        }
    }
}
