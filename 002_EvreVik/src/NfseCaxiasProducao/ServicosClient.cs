namespace EvreVik.NfseCaxiasProducao {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ServicosClient : System.ServiceModel.ClientBase<Servicos>, Servicos {
        public ServicosClient() {
        }
        
        public ServicosClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServicosClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServicosClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServicosClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string anularNotaFiscal(string xml) {
            return base.Channel.anularNotaFiscal(xml);
        }
        
        public System.Threading.Tasks.Task<string> anularNotaFiscalAsync(string xml) {
            return base.Channel.anularNotaFiscalAsync(xml);
        }
        
        public string cancelarLote(string xml) {
            return base.Channel.cancelarLote(xml);
        }
        
        public System.Threading.Tasks.Task<string> cancelarLoteAsync(string xml) {
            return base.Channel.cancelarLoteAsync(xml);
        }
        
        public string cancelarNotaFiscal(string xml) {
            return base.Channel.cancelarNotaFiscal(xml);
        }
        
        public System.Threading.Tasks.Task<string> cancelarNotaFiscalAsync(string xml) {
            return base.Channel.cancelarNotaFiscalAsync(xml);
        }
        
        public string consultarNotaFiscal(string xml) {
            return base.Channel.consultarNotaFiscal(xml);
        }
        
        public System.Threading.Tasks.Task<string> consultarNotaFiscalAsync(string xml) {
            return base.Channel.consultarNotaFiscalAsync(xml);
        }
        
        public string enviarLoteCupom(string xml) {
            return base.Channel.enviarLoteCupom(xml);
        }
        
        public System.Threading.Tasks.Task<string> enviarLoteCupomAsync(string xml) {
            return base.Channel.enviarLoteCupomAsync(xml);
        }
        
        public string enviarLoteDms(string xml) {
            return base.Channel.enviarLoteDms(xml);
        }
        
        public System.Threading.Tasks.Task<string> enviarLoteDmsAsync(string xml) {
            return base.Channel.enviarLoteDmsAsync(xml);
        }
        
        public string enviarLoteNotas(string xml) {
            return base.Channel.enviarLoteNotas(xml);
        }
        
        public System.Threading.Tasks.Task<string> enviarLoteNotasAsync(string xml) {
            return base.Channel.enviarLoteNotasAsync(xml);
        }
        
        public string inutilizacao(string xml) {
            return base.Channel.inutilizacao(xml);
        }
        
        public System.Threading.Tasks.Task<string> inutilizacaoAsync(string xml) {
            return base.Channel.inutilizacaoAsync(xml);
        }
        
        public string obterCriticaLote(string xml) {
            return base.Channel.obterCriticaLote(xml);
        }
        
        public System.Threading.Tasks.Task<string> obterCriticaLoteAsync(string xml) {
            return base.Channel.obterCriticaLoteAsync(xml);
        }
        
        public string obterCriticaLoteDms(string xml) {
            return base.Channel.obterCriticaLoteDms(xml);
        }
        
        public System.Threading.Tasks.Task<string> obterCriticaLoteDmsAsync(string xml) {
            return base.Channel.obterCriticaLoteDmsAsync(xml);
        }
        
        public string obterLoteNotaFiscal(string xml) {
            return base.Channel.obterLoteNotaFiscal(xml);
        }
        
        public System.Threading.Tasks.Task<string> obterLoteNotaFiscalAsync(string xml) {
            return base.Channel.obterLoteNotaFiscalAsync(xml);
        }
        
        public string obterNotaFiscal(string xml) {
            return base.Channel.obterNotaFiscal(xml);
        }
        
        public System.Threading.Tasks.Task<string> obterNotaFiscalAsync(string xml) {
            return base.Channel.obterNotaFiscalAsync(xml);
        }
        
        public string obterNotaFiscalXml(string xml) {
            return base.Channel.obterNotaFiscalXml(xml);
        }
        
        public System.Threading.Tasks.Task<string> obterNotaFiscalXmlAsync(string xml) {
            return base.Channel.obterNotaFiscalXmlAsync(xml);
        }
        
        public string obterNotasEmPDF(string xml) {
            return base.Channel.obterNotasEmPDF(xml);
        }
        
        public System.Threading.Tasks.Task<string> obterNotasEmPDFAsync(string xml) {
            return base.Channel.obterNotasEmPDFAsync(xml);
        }
        
        public string obterNotasEmPNG(string xml) {
            return base.Channel.obterNotasEmPNG(xml);
        }
        
        public System.Threading.Tasks.Task<string> obterNotasEmPNGAsync(string xml) {
            return base.Channel.obterNotasEmPNGAsync(xml);
        }
        
        public string obterNumeracao(string xml) {
            return base.Channel.obterNumeracao(xml);
        }
        
        public System.Threading.Tasks.Task<string> obterNumeracaoAsync(string xml) {
            return base.Channel.obterNumeracaoAsync(xml);
        }
        
        public string obterReciboLote(string xml) {
            return base.Channel.obterReciboLote(xml);
        }
        
        public System.Threading.Tasks.Task<string> obterReciboLoteAsync(string xml) {
            return base.Channel.obterReciboLoteAsync(xml);
        }
        
        public string obterStatusLoteDms(string xml) {
            return base.Channel.obterStatusLoteDms(xml);
        }
        
        public System.Threading.Tasks.Task<string> obterStatusLoteDmsAsync(string xml) {
            return base.Channel.obterStatusLoteDmsAsync(xml);
        }
        
        public string ping(string bd) {
            return base.Channel.ping(bd);
        }
        
        public System.Threading.Tasks.Task<string> pingAsync(string bd) {
            return base.Channel.pingAsync(bd);
        }
    }
}
