namespace EvreVik.brineVan
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class JSON_CliforInsertRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Cadastro;

        public JSON_CliforInsertRequestBody()
        {
        }

        public JSON_CliforInsertRequestBody(string Cadastro)
        {
            this.Cadastro = Cadastro;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class JSON_CliforInsertResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="JSON_CliforInsertResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.JSON_CliforInsertResponseBody Body;
        
        public JSON_CliforInsertResponse()
        {
        }
        
        public JSON_CliforInsertResponse(EvreVik.brineVan.JSON_CliforInsertResponseBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class JSON_CliforInsertResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string JSON_CliforInsertResult;

        public JSON_CliforInsertResponseBody()
        {
        }

        public JSON_CliforInsertResponseBody(string JSON_CliforInsertResult)
        {
            this.JSON_CliforInsertResult = JSON_CliforInsertResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class wsAgendamentosSoapClient : System.ServiceModel.ClientBase<EvreVik.brineVan.wsAgendamentosSoap>, EvreVik.brineVan.wsAgendamentosSoap
    {
        
        public wsAgendamentosSoapClient()
        {
        }
        
        public wsAgendamentosSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public wsAgendamentosSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public wsAgendamentosSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public wsAgendamentosSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.InsertUUID_CalcResponse EvreVik.brineVan.wsAgendamentosSoap.InsertUUID_Calc(EvreVik.brineVan.InsertUUID_CalcRequest request)
        {
            return base.Channel.InsertUUID_Calc(request);
        }
        
        public string InsertUUID_Calc(string UUID)
        {
            EvreVik.brineVan.InsertUUID_CalcRequest inValue = new EvreVik.brineVan.InsertUUID_CalcRequest();
            inValue.Body = new EvreVik.brineVan.InsertUUID_CalcRequestBody();
            inValue.Body.UUID = UUID;
            EvreVik.brineVan.InsertUUID_CalcResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).InsertUUID_Calc(inValue);
            return retVal.Body.InsertUUID_CalcResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.InsertUUID_CalcResponse> EvreVik.brineVan.wsAgendamentosSoap.InsertUUID_CalcAsync(EvreVik.brineVan.InsertUUID_CalcRequest request)
        {
            return base.Channel.InsertUUID_CalcAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.InsertUUID_CalcResponse> InsertUUID_CalcAsync(string UUID)
        {
            EvreVik.brineVan.InsertUUID_CalcRequest inValue = new EvreVik.brineVan.InsertUUID_CalcRequest();
            inValue.Body = new EvreVik.brineVan.InsertUUID_CalcRequestBody();
            inValue.Body.UUID = UUID;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).InsertUUID_CalcAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.insertUpdateAgResponse EvreVik.brineVan.wsAgendamentosSoap.insertUpdateAg(EvreVik.brineVan.insertUpdateAgRequest request)
        {
            return base.Channel.insertUpdateAg(request);
        }
        
        public string insertUpdateAg(int id_Lojista, int dia, int mes, int ano, int colaborador, int pessoas)
        {
            EvreVik.brineVan.insertUpdateAgRequest inValue = new EvreVik.brineVan.insertUpdateAgRequest();
            inValue.Body = new EvreVik.brineVan.insertUpdateAgRequestBody();
            inValue.Body.id_Lojista = id_Lojista;
            inValue.Body.dia = dia;
            inValue.Body.mes = mes;
            inValue.Body.ano = ano;
            inValue.Body.colaborador = colaborador;
            inValue.Body.pessoas = pessoas;
            EvreVik.brineVan.insertUpdateAgResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).insertUpdateAg(inValue);
            return retVal.Body.insertUpdateAgResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.insertUpdateAgResponse> EvreVik.brineVan.wsAgendamentosSoap.insertUpdateAgAsync(EvreVik.brineVan.insertUpdateAgRequest request)
        {
            return base.Channel.insertUpdateAgAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.insertUpdateAgResponse> insertUpdateAgAsync(int id_Lojista, int dia, int mes, int ano, int colaborador, int pessoas)
        {
            EvreVik.brineVan.insertUpdateAgRequest inValue = new EvreVik.brineVan.insertUpdateAgRequest();
            inValue.Body = new EvreVik.brineVan.insertUpdateAgRequestBody();
            inValue.Body.id_Lojista = id_Lojista;
            inValue.Body.dia = dia;
            inValue.Body.mes = mes;
            inValue.Body.ano = ano;
            inValue.Body.colaborador = colaborador;
            inValue.Body.pessoas = pessoas;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).insertUpdateAgAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.CancelarAgendamentoResponse EvreVik.brineVan.wsAgendamentosSoap.CancelarAgendamento(EvreVik.brineVan.CancelarAgendamentoRequest request)
        {
            return base.Channel.CancelarAgendamento(request);
        }
        
        public bool CancelarAgendamento(int Id_Lojista, string Cod_Agendamento)
        {
            EvreVik.brineVan.CancelarAgendamentoRequest inValue = new EvreVik.brineVan.CancelarAgendamentoRequest();
            inValue.Body = new EvreVik.brineVan.CancelarAgendamentoRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            inValue.Body.Cod_Agendamento = Cod_Agendamento;
            EvreVik.brineVan.CancelarAgendamentoResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).CancelarAgendamento(inValue);
            return retVal.Body.CancelarAgendamentoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.CancelarAgendamentoResponse> EvreVik.brineVan.wsAgendamentosSoap.CancelarAgendamentoAsync(EvreVik.brineVan.CancelarAgendamentoRequest request)
        {
            return base.Channel.CancelarAgendamentoAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.CancelarAgendamentoResponse> CancelarAgendamentoAsync(int Id_Lojista, string Cod_Agendamento)
        {
            EvreVik.brineVan.CancelarAgendamentoRequest inValue = new EvreVik.brineVan.CancelarAgendamentoRequest();
            inValue.Body = new EvreVik.brineVan.CancelarAgendamentoRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            inValue.Body.Cod_Agendamento = Cod_Agendamento;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).CancelarAgendamentoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.AgendamentoResponse EvreVik.brineVan.wsAgendamentosSoap.Agendamento(EvreVik.brineVan.AgendamentoRequest request)
        {
            return base.Channel.Agendamento(request);
        }
        
        public string Agendamento(int _ID_, string Hora, string NomeCliente, string cpf, string Fone, string Servico, int dia, int mes, int ano, int Tempo, int Id_Lojista)
        {
            EvreVik.brineVan.AgendamentoRequest inValue = new EvreVik.brineVan.AgendamentoRequest();
            inValue.Body = new EvreVik.brineVan.AgendamentoRequestBody();
            inValue.Body._ID_ = _ID_;
            inValue.Body.Hora = Hora;
            inValue.Body.NomeCliente = NomeCliente;
            inValue.Body.cpf = cpf;
            inValue.Body.Fone = Fone;
            inValue.Body.Servico = Servico;
            inValue.Body.dia = dia;
            inValue.Body.mes = mes;
            inValue.Body.ano = ano;
            inValue.Body.Tempo = Tempo;
            inValue.Body.Id_Lojista = Id_Lojista;
            EvreVik.brineVan.AgendamentoResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).Agendamento(inValue);
            return retVal.Body.AgendamentoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.AgendamentoResponse> EvreVik.brineVan.wsAgendamentosSoap.AgendamentoAsync(EvreVik.brineVan.AgendamentoRequest request)
        {
            return base.Channel.AgendamentoAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.AgendamentoResponse> AgendamentoAsync(int _ID_, string Hora, string NomeCliente, string cpf, string Fone, string Servico, int dia, int mes, int ano, int Tempo, int Id_Lojista)
        {
            EvreVik.brineVan.AgendamentoRequest inValue = new EvreVik.brineVan.AgendamentoRequest();
            inValue.Body = new EvreVik.brineVan.AgendamentoRequestBody();
            inValue.Body._ID_ = _ID_;
            inValue.Body.Hora = Hora;
            inValue.Body.NomeCliente = NomeCliente;
            inValue.Body.cpf = cpf;
            inValue.Body.Fone = Fone;
            inValue.Body.Servico = Servico;
            inValue.Body.dia = dia;
            inValue.Body.mes = mes;
            inValue.Body.ano = ano;
            inValue.Body.Tempo = Tempo;
            inValue.Body.Id_Lojista = Id_Lojista;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).AgendamentoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.validaChaveResponse EvreVik.brineVan.wsAgendamentosSoap.validaChave(EvreVik.brineVan.validaChaveRequest request)
        {
            return base.Channel.validaChave(request);
        }
        
        public string validaChave(string UUID, string Lat, string Log)
        {
            EvreVik.brineVan.validaChaveRequest inValue = new EvreVik.brineVan.validaChaveRequest();
            inValue.Body = new EvreVik.brineVan.validaChaveRequestBody();
            inValue.Body.UUID = UUID;
            inValue.Body.Lat = Lat;
            inValue.Body.Log = Log;
            EvreVik.brineVan.validaChaveResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).validaChave(inValue);
            return retVal.Body.validaChaveResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.validaChaveResponse> EvreVik.brineVan.wsAgendamentosSoap.validaChaveAsync(EvreVik.brineVan.validaChaveRequest request)
        {
            return base.Channel.validaChaveAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.validaChaveResponse> validaChaveAsync(string UUID, string Lat, string Log)
        {
            EvreVik.brineVan.validaChaveRequest inValue = new EvreVik.brineVan.validaChaveRequest();
            inValue.Body = new EvreVik.brineVan.validaChaveRequestBody();
            inValue.Body.UUID = UUID;
            inValue.Body.Lat = Lat;
            inValue.Body.Log = Log;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).validaChaveAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.definiHorariosResponse EvreVik.brineVan.wsAgendamentosSoap.definiHorarios(EvreVik.brineVan.definiHorariosRequest request)
        {
            return base.Channel.definiHorarios(request);
        }
        
        public string definiHorarios(int Id_Lojista, string ini_matutino, string final_matutino, string ini_vespertino, string final_vespertino, int distancia, bool dom, bool seg, bool ter, bool qua, bool qui, bool sex, bool sab)
        {
            EvreVik.brineVan.definiHorariosRequest inValue = new EvreVik.brineVan.definiHorariosRequest();
            inValue.Body = new EvreVik.brineVan.definiHorariosRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            inValue.Body.ini_matutino = ini_matutino;
            inValue.Body.final_matutino = final_matutino;
            inValue.Body.ini_vespertino = ini_vespertino;
            inValue.Body.final_vespertino = final_vespertino;
            inValue.Body.distancia = distancia;
            inValue.Body.dom = dom;
            inValue.Body.seg = seg;
            inValue.Body.ter = ter;
            inValue.Body.qua = qua;
            inValue.Body.qui = qui;
            inValue.Body.sex = sex;
            inValue.Body.sab = sab;
            EvreVik.brineVan.definiHorariosResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).definiHorarios(inValue);
            return retVal.Body.definiHorariosResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.definiHorariosResponse> EvreVik.brineVan.wsAgendamentosSoap.definiHorariosAsync(EvreVik.brineVan.definiHorariosRequest request)
        {
            return base.Channel.definiHorariosAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.definiHorariosResponse> definiHorariosAsync(int Id_Lojista, string ini_matutino, string final_matutino, string ini_vespertino, string final_vespertino, int distancia, bool dom, bool seg, bool ter, bool qua, bool qui, bool sex, bool sab)
        {
            EvreVik.brineVan.definiHorariosRequest inValue = new EvreVik.brineVan.definiHorariosRequest();
            inValue.Body = new EvreVik.brineVan.definiHorariosRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            inValue.Body.ini_matutino = ini_matutino;
            inValue.Body.final_matutino = final_matutino;
            inValue.Body.ini_vespertino = ini_vespertino;
            inValue.Body.final_vespertino = final_vespertino;
            inValue.Body.distancia = distancia;
            inValue.Body.dom = dom;
            inValue.Body.seg = seg;
            inValue.Body.ter = ter;
            inValue.Body.qua = qua;
            inValue.Body.qui = qui;
            inValue.Body.sex = sex;
            inValue.Body.sab = sab;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).definiHorariosAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.InseriOuEditaServicoResponse EvreVik.brineVan.wsAgendamentosSoap.InseriOuEditaServico(EvreVik.brineVan.InseriOuEditaServicoRequest request)
        {
            return base.Channel.InseriOuEditaServico(request);
        }
        
        public string InseriOuEditaServico(int ID, string Servico, int Tempo, double ValorServ, int Id_Lojista)
        {
            EvreVik.brineVan.InseriOuEditaServicoRequest inValue = new EvreVik.brineVan.InseriOuEditaServicoRequest();
            inValue.Body = new EvreVik.brineVan.InseriOuEditaServicoRequestBody();
            inValue.Body.ID = ID;
            inValue.Body.Servico = Servico;
            inValue.Body.Tempo = Tempo;
            inValue.Body.ValorServ = ValorServ;
            inValue.Body.Id_Lojista = Id_Lojista;
            EvreVik.brineVan.InseriOuEditaServicoResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).InseriOuEditaServico(inValue);
            return retVal.Body.InseriOuEditaServicoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.InseriOuEditaServicoResponse> EvreVik.brineVan.wsAgendamentosSoap.InseriOuEditaServicoAsync(EvreVik.brineVan.InseriOuEditaServicoRequest request)
        {
            return base.Channel.InseriOuEditaServicoAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.InseriOuEditaServicoResponse> InseriOuEditaServicoAsync(int ID, string Servico, int Tempo, double ValorServ, int Id_Lojista)
        {
            EvreVik.brineVan.InseriOuEditaServicoRequest inValue = new EvreVik.brineVan.InseriOuEditaServicoRequest();
            inValue.Body = new EvreVik.brineVan.InseriOuEditaServicoRequestBody();
            inValue.Body.ID = ID;
            inValue.Body.Servico = Servico;
            inValue.Body.Tempo = Tempo;
            inValue.Body.ValorServ = ValorServ;
            inValue.Body.Id_Lojista = Id_Lojista;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).InseriOuEditaServicoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.DeletaServicoResponse EvreVik.brineVan.wsAgendamentosSoap.DeletaServico(EvreVik.brineVan.DeletaServicoRequest request)
        {
            return base.Channel.DeletaServico(request);
        }
        
        public string DeletaServico(int ID, int Id_Lojista)
        {
            EvreVik.brineVan.DeletaServicoRequest inValue = new EvreVik.brineVan.DeletaServicoRequest();
            inValue.Body = new EvreVik.brineVan.DeletaServicoRequestBody();
            inValue.Body.ID = ID;
            inValue.Body.Id_Lojista = Id_Lojista;
            EvreVik.brineVan.DeletaServicoResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).DeletaServico(inValue);
            return retVal.Body.DeletaServicoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.DeletaServicoResponse> EvreVik.brineVan.wsAgendamentosSoap.DeletaServicoAsync(EvreVik.brineVan.DeletaServicoRequest request)
        {
            return base.Channel.DeletaServicoAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.DeletaServicoResponse> DeletaServicoAsync(int ID, int Id_Lojista)
        {
            EvreVik.brineVan.DeletaServicoRequest inValue = new EvreVik.brineVan.DeletaServicoRequest();
            inValue.Body = new EvreVik.brineVan.DeletaServicoRequestBody();
            inValue.Body.ID = ID;
            inValue.Body.Id_Lojista = Id_Lojista;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).DeletaServicoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.JSONServicoResponse EvreVik.brineVan.wsAgendamentosSoap.JSONServico(EvreVik.brineVan.JSONServicoRequest request)
        {
            return base.Channel.JSONServico(request);
        }
        
        public string JSONServico(int Id_Lojista)
        {
            EvreVik.brineVan.JSONServicoRequest inValue = new EvreVik.brineVan.JSONServicoRequest();
            inValue.Body = new EvreVik.brineVan.JSONServicoRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            EvreVik.brineVan.JSONServicoResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).JSONServico(inValue);
            return retVal.Body.JSONServicoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.JSONServicoResponse> EvreVik.brineVan.wsAgendamentosSoap.JSONServicoAsync(EvreVik.brineVan.JSONServicoRequest request)
        {
            return base.Channel.JSONServicoAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.JSONServicoResponse> JSONServicoAsync(int Id_Lojista)
        {
            EvreVik.brineVan.JSONServicoRequest inValue = new EvreVik.brineVan.JSONServicoRequest();
            inValue.Body = new EvreVik.brineVan.JSONServicoRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).JSONServicoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.JSONMeusClientesResponse EvreVik.brineVan.wsAgendamentosSoap.JSONMeusClientes(EvreVik.brineVan.JSONMeusClientesRequest request)
        {
            return base.Channel.JSONMeusClientes(request);
        }
        
        public string JSONMeusClientes(int Id_Lojista)
        {
            EvreVik.brineVan.JSONMeusClientesRequest inValue = new EvreVik.brineVan.JSONMeusClientesRequest();
            inValue.Body = new EvreVik.brineVan.JSONMeusClientesRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            EvreVik.brineVan.JSONMeusClientesResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).JSONMeusClientes(inValue);
            return retVal.Body.JSONMeusClientesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.JSONMeusClientesResponse> EvreVik.brineVan.wsAgendamentosSoap.JSONMeusClientesAsync(EvreVik.brineVan.JSONMeusClientesRequest request)
        {
            return base.Channel.JSONMeusClientesAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.JSONMeusClientesResponse> JSONMeusClientesAsync(int Id_Lojista)
        {
            EvreVik.brineVan.JSONMeusClientesRequest inValue = new EvreVik.brineVan.JSONMeusClientesRequest();
            inValue.Body = new EvreVik.brineVan.JSONMeusClientesRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).JSONMeusClientesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.GravaClienteLogistaResponse EvreVik.brineVan.wsAgendamentosSoap.GravaClienteLogista(EvreVik.brineVan.GravaClienteLogistaRequest request)
        {
            return base.Channel.GravaClienteLogista(request);
        }
        
        public bool GravaClienteLogista(string Nome, string Cpf, string Fone, int Id_Lojista, string Situacao, string Sexo)
        {
            EvreVik.brineVan.GravaClienteLogistaRequest inValue = new EvreVik.brineVan.GravaClienteLogistaRequest();
            inValue.Body = new EvreVik.brineVan.GravaClienteLogistaRequestBody();
            inValue.Body.Nome = Nome;
            inValue.Body.Cpf = Cpf;
            inValue.Body.Fone = Fone;
            inValue.Body.Id_Lojista = Id_Lojista;
            inValue.Body.Situacao = Situacao;
            inValue.Body.Sexo = Sexo;
            EvreVik.brineVan.GravaClienteLogistaResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).GravaClienteLogista(inValue);
            return retVal.Body.GravaClienteLogistaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.GravaClienteLogistaResponse> EvreVik.brineVan.wsAgendamentosSoap.GravaClienteLogistaAsync(EvreVik.brineVan.GravaClienteLogistaRequest request)
        {
            return base.Channel.GravaClienteLogistaAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.GravaClienteLogistaResponse> GravaClienteLogistaAsync(string Nome, string Cpf, string Fone, int Id_Lojista, string Situacao, string Sexo)
        {
            EvreVik.brineVan.GravaClienteLogistaRequest inValue = new EvreVik.brineVan.GravaClienteLogistaRequest();
            inValue.Body = new EvreVik.brineVan.GravaClienteLogistaRequestBody();
            inValue.Body.Nome = Nome;
            inValue.Body.Cpf = Cpf;
            inValue.Body.Fone = Fone;
            inValue.Body.Id_Lojista = Id_Lojista;
            inValue.Body.Situacao = Situacao;
            inValue.Body.Sexo = Sexo;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).GravaClienteLogistaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.GravaColaboradorResponse EvreVik.brineVan.wsAgendamentosSoap.GravaColaborador(EvreVik.brineVan.GravaColaboradorRequest request)
        {
            return base.Channel.GravaColaborador(request);
        }
        
        public bool GravaColaborador(int id, string Nome, int Id_Lojista, string Situacao, string Sexo)
        {
            EvreVik.brineVan.GravaColaboradorRequest inValue = new EvreVik.brineVan.GravaColaboradorRequest();
            inValue.Body = new EvreVik.brineVan.GravaColaboradorRequestBody();
            inValue.Body.id = id;
            inValue.Body.Nome = Nome;
            inValue.Body.Id_Lojista = Id_Lojista;
            inValue.Body.Situacao = Situacao;
            inValue.Body.Sexo = Sexo;
            EvreVik.brineVan.GravaColaboradorResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).GravaColaborador(inValue);
            return retVal.Body.GravaColaboradorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.GravaColaboradorResponse> EvreVik.brineVan.wsAgendamentosSoap.GravaColaboradorAsync(EvreVik.brineVan.GravaColaboradorRequest request)
        {
            return base.Channel.GravaColaboradorAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.GravaColaboradorResponse> GravaColaboradorAsync(int id, string Nome, int Id_Lojista, string Situacao, string Sexo)
        {
            EvreVik.brineVan.GravaColaboradorRequest inValue = new EvreVik.brineVan.GravaColaboradorRequest();
            inValue.Body = new EvreVik.brineVan.GravaColaboradorRequestBody();
            inValue.Body.id = id;
            inValue.Body.Nome = Nome;
            inValue.Body.Id_Lojista = Id_Lojista;
            inValue.Body.Situacao = Situacao;
            inValue.Body.Sexo = Sexo;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).GravaColaboradorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.JSONtodosColaboradorResponse EvreVik.brineVan.wsAgendamentosSoap.JSONtodosColaborador(EvreVik.brineVan.JSONtodosColaboradorRequest request)
        {
            return base.Channel.JSONtodosColaborador(request);
        }
        
        public string JSONtodosColaborador(int Id_Lojista)
        {
            EvreVik.brineVan.JSONtodosColaboradorRequest inValue = new EvreVik.brineVan.JSONtodosColaboradorRequest();
            inValue.Body = new EvreVik.brineVan.JSONtodosColaboradorRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            EvreVik.brineVan.JSONtodosColaboradorResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).JSONtodosColaborador(inValue);
            return retVal.Body.JSONtodosColaboradorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.JSONtodosColaboradorResponse> EvreVik.brineVan.wsAgendamentosSoap.JSONtodosColaboradorAsync(EvreVik.brineVan.JSONtodosColaboradorRequest request)
        {
            return base.Channel.JSONtodosColaboradorAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.JSONtodosColaboradorResponse> JSONtodosColaboradorAsync(int Id_Lojista)
        {
            EvreVik.brineVan.JSONtodosColaboradorRequest inValue = new EvreVik.brineVan.JSONtodosColaboradorRequest();
            inValue.Body = new EvreVik.brineVan.JSONtodosColaboradorRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).JSONtodosColaboradorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.JSONColaboradorAtivoResponse EvreVik.brineVan.wsAgendamentosSoap.JSONColaboradorAtivo(EvreVik.brineVan.JSONColaboradorAtivoRequest request)
        {
            return base.Channel.JSONColaboradorAtivo(request);
        }
        
        public string JSONColaboradorAtivo(int Id_Lojista)
        {
            EvreVik.brineVan.JSONColaboradorAtivoRequest inValue = new EvreVik.brineVan.JSONColaboradorAtivoRequest();
            inValue.Body = new EvreVik.brineVan.JSONColaboradorAtivoRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            EvreVik.brineVan.JSONColaboradorAtivoResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).JSONColaboradorAtivo(inValue);
            return retVal.Body.JSONColaboradorAtivoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.JSONColaboradorAtivoResponse> EvreVik.brineVan.wsAgendamentosSoap.JSONColaboradorAtivoAsync(EvreVik.brineVan.JSONColaboradorAtivoRequest request)
        {
            return base.Channel.JSONColaboradorAtivoAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.JSONColaboradorAtivoResponse> JSONColaboradorAtivoAsync(int Id_Lojista)
        {
            EvreVik.brineVan.JSONColaboradorAtivoRequest inValue = new EvreVik.brineVan.JSONColaboradorAtivoRequest();
            inValue.Body = new EvreVik.brineVan.JSONColaboradorAtivoRequestBody();
            inValue.Body.Id_Lojista = Id_Lojista;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).JSONColaboradorAtivoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.SelectBoletosResponse EvreVik.brineVan.wsAgendamentosSoap.SelectBoletos(EvreVik.brineVan.SelectBoletosRequest request)
        {
            return base.Channel.SelectBoletos(request);
        }
        
        public string SelectBoletos(string CNPJ)
        {
            EvreVik.brineVan.SelectBoletosRequest inValue = new EvreVik.brineVan.SelectBoletosRequest();
            inValue.Body = new EvreVik.brineVan.SelectBoletosRequestBody();
            inValue.Body.CNPJ = CNPJ;
            EvreVik.brineVan.SelectBoletosResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).SelectBoletos(inValue);
            return retVal.Body.SelectBoletosResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.SelectBoletosResponse> EvreVik.brineVan.wsAgendamentosSoap.SelectBoletosAsync(EvreVik.brineVan.SelectBoletosRequest request)
        {
            return base.Channel.SelectBoletosAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.SelectBoletosResponse> SelectBoletosAsync(string CNPJ)
        {
            EvreVik.brineVan.SelectBoletosRequest inValue = new EvreVik.brineVan.SelectBoletosRequest();
            inValue.Body = new EvreVik.brineVan.SelectBoletosRequestBody();
            inValue.Body.CNPJ = CNPJ;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).SelectBoletosAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.SelectInfoResponse EvreVik.brineVan.wsAgendamentosSoap.SelectInfo(EvreVik.brineVan.SelectInfoRequest request)
        {
            return base.Channel.SelectInfo(request);
        }
        
        public string SelectInfo(string CNPJ)
        {
            EvreVik.brineVan.SelectInfoRequest inValue = new EvreVik.brineVan.SelectInfoRequest();
            inValue.Body = new EvreVik.brineVan.SelectInfoRequestBody();
            inValue.Body.CNPJ = CNPJ;
            EvreVik.brineVan.SelectInfoResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).SelectInfo(inValue);
            return retVal.Body.SelectInfoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.SelectInfoResponse> EvreVik.brineVan.wsAgendamentosSoap.SelectInfoAsync(EvreVik.brineVan.SelectInfoRequest request)
        {
            return base.Channel.SelectInfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.SelectInfoResponse> SelectInfoAsync(string CNPJ)
        {
            EvreVik.brineVan.SelectInfoRequest inValue = new EvreVik.brineVan.SelectInfoRequest();
            inValue.Body = new EvreVik.brineVan.SelectInfoRequestBody();
            inValue.Body.CNPJ = CNPJ;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).SelectInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EvreVik.brineVan.JSON_CliforInsertResponse EvreVik.brineVan.wsAgendamentosSoap.JSON_CliforInsert(EvreVik.brineVan.JSON_CliforInsertRequest request)
        {
            return base.Channel.JSON_CliforInsert(request);
        }
        
        public string JSON_CliforInsert(string Cadastro)
        {
            EvreVik.brineVan.JSON_CliforInsertRequest inValue = new EvreVik.brineVan.JSON_CliforInsertRequest();
            inValue.Body = new EvreVik.brineVan.JSON_CliforInsertRequestBody();
            inValue.Body.Cadastro = Cadastro;
            EvreVik.brineVan.JSON_CliforInsertResponse retVal = ((EvreVik.brineVan.wsAgendamentosSoap)(this)).JSON_CliforInsert(inValue);
            return retVal.Body.JSON_CliforInsertResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EvreVik.brineVan.JSON_CliforInsertResponse> EvreVik.brineVan.wsAgendamentosSoap.JSON_CliforInsertAsync(EvreVik.brineVan.JSON_CliforInsertRequest request)
        {
            return base.Channel.JSON_CliforInsertAsync(request);
        }
        
        public System.Threading.Tasks.Task<EvreVik.brineVan.JSON_CliforInsertResponse> JSON_CliforInsertAsync(string Cadastro)
        {
            EvreVik.brineVan.JSON_CliforInsertRequest inValue = new EvreVik.brineVan.JSON_CliforInsertRequest();
            inValue.Body = new EvreVik.brineVan.JSON_CliforInsertRequestBody();
            inValue.Body.Cadastro = Cadastro;
            return ((EvreVik.brineVan.wsAgendamentosSoap)(this)).JSON_CliforInsertAsync(inValue);
        }
    }
}
