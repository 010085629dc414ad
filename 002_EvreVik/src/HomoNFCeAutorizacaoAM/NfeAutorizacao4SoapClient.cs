/*
 * Wraps a WCF ClientBase channel for a SOAP contract with two operations: one takes an XmlNode
 * payload and one takes a string, each in a sync form and a Task-based form. Each public
 * convenience method packs its argument into a request message object. It then calls the matching
 * explicit interface member through a cast of this, and that member forwards to base.Channel. The
 * sync forms unwrap nfeResultMsg from the response, while the async forms return the task of the
 * whole response. The constructors only choose how the endpoint and binding are found.
 */
namespace EvreVik.HomoNFCeAutorizacaoAM {
    
    
    /// <summary>
    /// The class implements the contract interface itself, so an instance can be passed wherever
    /// the interface is expected and still exposes ClientBase members such as Endpoint and Close.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class NfeAutorizacao4SoapClient : System.ServiceModel.ClientBase<NfeAutorizacao4Soap>, NfeAutorizacao4Soap {
        
        /// <summary>
        /// Takes the endpoint and binding from the application configuration, which must hold a
        /// client endpoint for this contract.
        /// </summary>
        public NfeAutorizacao4SoapClient() {
        }
        
        /// <summary>
        /// Selects a named endpoint element from configuration.
        /// </summary>
        public NfeAutorizacao4SoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Uses the named configuration's binding but replaces its address with the given string.
        /// </summary>
        public NfeAutorizacao4SoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NfeAutorizacao4SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Builds the client without configuration, with the binding and address both supplied in
        /// code.
        /// </summary>
        public NfeAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// This explicit member only forwards the message object to the channel, and ClientBase
        /// creates that channel on the first access of Channel.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteResponse EvreVik.HomoNFCeAutorizacaoAM.NfeAutorizacao4Soap.nfeAutorizacaoLote(EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLote(request);
        }
        
        public System.Xml.XmlNode nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteRequest inValue = new EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            // The cast is needed because the overload taking the request object is an explicit
            // interface member, so a plain call would not resolve to it.
            EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteResponse retVal = ((EvreVik.HomoNFCeAutorizacaoAM.NfeAutorizacao4Soap)(this)).nfeAutorizacaoLote(inValue);
            // Returns only the response's nfeResultMsg node, so the caller never sees the response
            // wrapper.
            return retVal.nfeResultMsg;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteResponse> EvreVik.HomoNFCeAutorizacaoAM.NfeAutorizacao4Soap.nfeAutorizacaoLoteAsync(EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLoteAsync(request);
        }
        
        /// <summary>
        /// Unlike the sync form, this returns the task of the full response message, and callers
        /// read nfeResultMsg themselves after awaiting it.
        /// </summary>
        public System.Threading.Tasks.Task<EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteResponse> nfeAutorizacaoLoteAsync(System.Xml.XmlNode nfeDadosMsg) {
            EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteRequest inValue = new EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteRequest();
            inValue.nfeDadosMsg = nfeDadosMsg;
            return ((EvreVik.HomoNFCeAutorizacaoAM.NfeAutorizacao4Soap)(this)).nfeAutorizacaoLoteAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteZipResponse EvreVik.HomoNFCeAutorizacaoAM.NfeAutorizacao4Soap.nfeAutorizacaoLoteZip(EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteZipRequest request) {
            return base.Channel.nfeAutorizacaoLoteZip(request);
        }
        
        /// <summary>
        /// Same flow as the XmlNode form, except the payload is a string that is placed unchanged
        /// in nfeDadosMsgZip.
        /// </summary>
        public System.Xml.XmlNode nfeAutorizacaoLoteZip(string nfeDadosMsgZip) {
            EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteZipRequest inValue = new EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteZipResponse retVal = ((EvreVik.HomoNFCeAutorizacaoAM.NfeAutorizacao4Soap)(this)).nfeAutorizacaoLoteZip(inValue);
            return retVal.nfeResultMsg;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteZipResponse> EvreVik.HomoNFCeAutorizacaoAM.NfeAutorizacao4Soap.nfeAutorizacaoLoteZipAsync(EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteZipRequest request) {
            return base.Channel.nfeAutorizacaoLoteZipAsync(request);
        }
        
        /// <summary>
        /// Returns the task of the full response, as the other async wrapper does.
        /// </summary>
        public System.Threading.Tasks.Task<EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteZipResponse> nfeAutorizacaoLoteZipAsync(string nfeDadosMsgZip) {
            EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteZipRequest inValue = new EvreVik.HomoNFCeAutorizacaoAM.nfeAutorizacaoLoteZipRequest();
            inValue.nfeDadosMsgZip = nfeDadosMsgZip;
            return ((EvreVik.HomoNFCeAutorizacaoAM.NfeAutorizacao4Soap)(this)).nfeAutorizacaoLoteZipAsync(inValue);
        }
    }
}
