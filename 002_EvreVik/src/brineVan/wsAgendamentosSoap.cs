namespace EvreVik.brineVan
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://webservice.example/", ConfigurationName = "brineVan.wsAgendamentosSoap")]
    public interface wsAgendamentosSoap
    {

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/InsertUUID_Calc", ReplyAction = "*")]
        InsertUUID_CalcResponse InsertUUID_Calc(InsertUUID_CalcRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/InsertUUID_Calc", ReplyAction = "*")]
        System.Threading.Tasks.Task<InsertUUID_CalcResponse> InsertUUID_CalcAsync(InsertUUID_CalcRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/insertUpdateAg", ReplyAction = "*")]
        insertUpdateAgResponse insertUpdateAg(insertUpdateAgRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/insertUpdateAg", ReplyAction = "*")]
        System.Threading.Tasks.Task<insertUpdateAgResponse> insertUpdateAgAsync(insertUpdateAgRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/CancelarAgendamento", ReplyAction = "*")]
        CancelarAgendamentoResponse CancelarAgendamento(CancelarAgendamentoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/CancelarAgendamento", ReplyAction = "*")]
        System.Threading.Tasks.Task<CancelarAgendamentoResponse> CancelarAgendamentoAsync(CancelarAgendamentoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/Agendamento", ReplyAction = "*")]
        AgendamentoResponse Agendamento(AgendamentoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/Agendamento", ReplyAction = "*")]
        System.Threading.Tasks.Task<AgendamentoResponse> AgendamentoAsync(AgendamentoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/validaChave", ReplyAction = "*")]
        validaChaveResponse validaChave(validaChaveRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/validaChave", ReplyAction = "*")]
        System.Threading.Tasks.Task<validaChaveResponse> validaChaveAsync(validaChaveRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/definiHorarios", ReplyAction = "*")]
        definiHorariosResponse definiHorarios(definiHorariosRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/definiHorarios", ReplyAction = "*")]
        System.Threading.Tasks.Task<definiHorariosResponse> definiHorariosAsync(definiHorariosRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/InseriOuEditaServico", ReplyAction = "*")]
        InseriOuEditaServicoResponse InseriOuEditaServico(InseriOuEditaServicoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/InseriOuEditaServico", ReplyAction = "*")]
        System.Threading.Tasks.Task<InseriOuEditaServicoResponse> InseriOuEditaServicoAsync(InseriOuEditaServicoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/DeletaServico", ReplyAction = "*")]
        DeletaServicoResponse DeletaServico(DeletaServicoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/DeletaServico", ReplyAction = "*")]
        System.Threading.Tasks.Task<DeletaServicoResponse> DeletaServicoAsync(DeletaServicoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/JSONServico", ReplyAction = "*")]
        JSONServicoResponse JSONServico(JSONServicoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/JSONServico", ReplyAction = "*")]
        System.Threading.Tasks.Task<JSONServicoResponse> JSONServicoAsync(JSONServicoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/JSONMeusClientes", ReplyAction = "*")]
        JSONMeusClientesResponse JSONMeusClientes(JSONMeusClientesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/JSONMeusClientes", ReplyAction = "*")]
        System.Threading.Tasks.Task<JSONMeusClientesResponse> JSONMeusClientesAsync(JSONMeusClientesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/GravaClienteLogista", ReplyAction = "*")]
        GravaClienteLogistaResponse GravaClienteLogista(GravaClienteLogistaRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/GravaClienteLogista", ReplyAction = "*")]
        System.Threading.Tasks.Task<GravaClienteLogistaResponse> GravaClienteLogistaAsync(GravaClienteLogistaRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/GravaColaborador", ReplyAction = "*")]
        GravaColaboradorResponse GravaColaborador(GravaColaboradorRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/GravaColaborador", ReplyAction = "*")]
        System.Threading.Tasks.Task<GravaColaboradorResponse> GravaColaboradorAsync(GravaColaboradorRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/JSONtodosColaborador", ReplyAction = "*")]
        JSONtodosColaboradorResponse JSONtodosColaborador(JSONtodosColaboradorRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/JSONtodosColaborador", ReplyAction = "*")]
        System.Threading.Tasks.Task<JSONtodosColaboradorResponse> JSONtodosColaboradorAsync(JSONtodosColaboradorRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/JSONColaboradorAtivo", ReplyAction = "*")]
        JSONColaboradorAtivoResponse JSONColaboradorAtivo(JSONColaboradorAtivoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/JSONColaboradorAtivo", ReplyAction = "*")]
        System.Threading.Tasks.Task<JSONColaboradorAtivoResponse> JSONColaboradorAtivoAsync(JSONColaboradorAtivoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/SelectBoletos", ReplyAction = "*")]
        SelectBoletosResponse SelectBoletos(SelectBoletosRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/SelectBoletos", ReplyAction = "*")]
        System.Threading.Tasks.Task<SelectBoletosResponse> SelectBoletosAsync(SelectBoletosRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/SelectInfo", ReplyAction = "*")]
        SelectInfoResponse SelectInfo(SelectInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/SelectInfo", ReplyAction = "*")]
        System.Threading.Tasks.Task<SelectInfoResponse> SelectInfoAsync(SelectInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/JSON_CliforInsert", ReplyAction = "*")]
        JSON_CliforInsertResponse JSON_CliforInsert(JSON_CliforInsertRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.example/JSON_CliforInsert", ReplyAction = "*")]
        System.Threading.Tasks.Task<JSON_CliforInsertResponse> JSON_CliforInsertAsync(JSON_CliforInsertRequest request);
    }
}
