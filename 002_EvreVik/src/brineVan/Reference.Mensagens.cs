namespace EvreVik.brineVan {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class InsertUUID_CalcRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="InsertUUID_Calc", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.InsertUUID_CalcRequestBody Body;
        
        public InsertUUID_CalcRequest() {
        }
        
        public InsertUUID_CalcRequest(EvreVik.brineVan.InsertUUID_CalcRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class InsertUUID_CalcRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string UUID;
        
        public InsertUUID_CalcRequestBody() {
        }
        
        public InsertUUID_CalcRequestBody(string UUID) {
            this.UUID = UUID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class InsertUUID_CalcResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="InsertUUID_CalcResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.InsertUUID_CalcResponseBody Body;
        
        public InsertUUID_CalcResponse() {
        }
        
        public InsertUUID_CalcResponse(EvreVik.brineVan.InsertUUID_CalcResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class InsertUUID_CalcResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string InsertUUID_CalcResult;
        
        public InsertUUID_CalcResponseBody() {
        }
        
        public InsertUUID_CalcResponseBody(string InsertUUID_CalcResult) {
            this.InsertUUID_CalcResult = InsertUUID_CalcResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class insertUpdateAgRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="insertUpdateAg", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.insertUpdateAgRequestBody Body;
        
        public insertUpdateAgRequest() {
        }
        
        public insertUpdateAgRequest(EvreVik.brineVan.insertUpdateAgRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class insertUpdateAgResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="insertUpdateAgResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.insertUpdateAgResponseBody Body;
        
        public insertUpdateAgResponse() {
        }
        
        public insertUpdateAgResponse(EvreVik.brineVan.insertUpdateAgResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class insertUpdateAgResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string insertUpdateAgResult;
        
        public insertUpdateAgResponseBody() {
        }
        
        public insertUpdateAgResponseBody(string insertUpdateAgResult) {
            this.insertUpdateAgResult = insertUpdateAgResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class CancelarAgendamentoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CancelarAgendamento", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.CancelarAgendamentoRequestBody Body;
        
        public CancelarAgendamentoRequest() {
        }
        
        public CancelarAgendamentoRequest(EvreVik.brineVan.CancelarAgendamentoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class CancelarAgendamentoRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Id_Lojista;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Cod_Agendamento;
        
        public CancelarAgendamentoRequestBody() {
        }
        
        public CancelarAgendamentoRequestBody(int Id_Lojista, string Cod_Agendamento) {
            this.Id_Lojista = Id_Lojista;
            this.Cod_Agendamento = Cod_Agendamento;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class CancelarAgendamentoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CancelarAgendamentoResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.CancelarAgendamentoResponseBody Body;
        
        public CancelarAgendamentoResponse() {
        }
        
        public CancelarAgendamentoResponse(EvreVik.brineVan.CancelarAgendamentoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class CancelarAgendamentoResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool CancelarAgendamentoResult;
        
        public CancelarAgendamentoResponseBody() {
        }
        
        public CancelarAgendamentoResponseBody(bool CancelarAgendamentoResult) {
            this.CancelarAgendamentoResult = CancelarAgendamentoResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class AgendamentoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="Agendamento", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.AgendamentoRequestBody Body;
        
        public AgendamentoRequest() {
        }
        
        public AgendamentoRequest(EvreVik.brineVan.AgendamentoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class AgendamentoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AgendamentoResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.AgendamentoResponseBody Body;
        
        public AgendamentoResponse() {
        }
        
        public AgendamentoResponse(EvreVik.brineVan.AgendamentoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class AgendamentoResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string AgendamentoResult;
        
        public AgendamentoResponseBody() {
        }
        
        public AgendamentoResponseBody(string AgendamentoResult) {
            this.AgendamentoResult = AgendamentoResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class validaChaveRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="validaChave", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.validaChaveRequestBody Body;
        
        public validaChaveRequest() {
        }
        
        public validaChaveRequest(EvreVik.brineVan.validaChaveRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class validaChaveResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="validaChaveResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.validaChaveResponseBody Body;
        
        public validaChaveResponse() {
        }
        
        public validaChaveResponse(EvreVik.brineVan.validaChaveResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class validaChaveResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string validaChaveResult;
        
        public validaChaveResponseBody() {
        }
        
        public validaChaveResponseBody(string validaChaveResult) {
            this.validaChaveResult = validaChaveResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class definiHorariosRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="definiHorarios", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.definiHorariosRequestBody Body;
        
        public definiHorariosRequest() {
        }
        
        public definiHorariosRequest(EvreVik.brineVan.definiHorariosRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class definiHorariosResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="definiHorariosResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.definiHorariosResponseBody Body;
        
        public definiHorariosResponse() {
        }
        
        public definiHorariosResponse(EvreVik.brineVan.definiHorariosResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class definiHorariosResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string definiHorariosResult;
        
        public definiHorariosResponseBody() {
        }
        
        public definiHorariosResponseBody(string definiHorariosResult) {
            this.definiHorariosResult = definiHorariosResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class InseriOuEditaServicoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="InseriOuEditaServico", Namespace="http://vendor.example/", Order=0)]
        public EvreVik.brineVan.InseriOuEditaServicoRequestBody Body;
        
        public InseriOuEditaServicoRequest() {
        }
        
        public InseriOuEditaServicoRequest(EvreVik.brineVan.InseriOuEditaServicoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class InseriOuEditaServicoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="InseriOuEditaServicoResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.InseriOuEditaServicoResponseBody Body;
        
        public InseriOuEditaServicoResponse() {
        }
        
        public InseriOuEditaServicoResponse(EvreVik.brineVan.InseriOuEditaServicoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class InseriOuEditaServicoResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string InseriOuEditaServicoResult;
        
        public InseriOuEditaServicoResponseBody() {
        }
        
        public InseriOuEditaServicoResponseBody(string InseriOuEditaServicoResult) {
            this.InseriOuEditaServicoResult = InseriOuEditaServicoResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class DeletaServicoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="DeletaServico", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.DeletaServicoRequestBody Body;
        
        public DeletaServicoRequest() {
        }
        
        public DeletaServicoRequest(EvreVik.brineVan.DeletaServicoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class DeletaServicoRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int ID;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int Id_Lojista;
        
        public DeletaServicoRequestBody() {
        }
        
        public DeletaServicoRequestBody(int ID, int Id_Lojista) {
            this.ID = ID;
            this.Id_Lojista = Id_Lojista;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class DeletaServicoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="DeletaServicoResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.DeletaServicoResponseBody Body;
        
        public DeletaServicoResponse() {
        }
        
        public DeletaServicoResponse(EvreVik.brineVan.DeletaServicoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class DeletaServicoResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string DeletaServicoResult;
        
        public DeletaServicoResponseBody() {
        }
        
        public DeletaServicoResponseBody(string DeletaServicoResult) {
            this.DeletaServicoResult = DeletaServicoResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class JSONServicoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="JSONServico", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.JSONServicoRequestBody Body;
        
        public JSONServicoRequest() {
        }
        
        public JSONServicoRequest(EvreVik.brineVan.JSONServicoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class JSONServicoRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Id_Lojista;
        
        public JSONServicoRequestBody() {
        }
        
        public JSONServicoRequestBody(int Id_Lojista) {
            this.Id_Lojista = Id_Lojista;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class JSONServicoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="JSONServicoResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.JSONServicoResponseBody Body;
        
        public JSONServicoResponse() {
        }
        
        public JSONServicoResponse(EvreVik.brineVan.JSONServicoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class JSONServicoResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string JSONServicoResult;
        
        public JSONServicoResponseBody() {
        }
        
        public JSONServicoResponseBody(string JSONServicoResult) {
            this.JSONServicoResult = JSONServicoResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class JSONMeusClientesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="JSONMeusClientes", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.JSONMeusClientesRequestBody Body;
        
        public JSONMeusClientesRequest() {
        }
        
        public JSONMeusClientesRequest(EvreVik.brineVan.JSONMeusClientesRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class JSONMeusClientesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Id_Lojista;
        
        public JSONMeusClientesRequestBody() {
        }
        
        public JSONMeusClientesRequestBody(int Id_Lojista) {
            this.Id_Lojista = Id_Lojista;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class JSONMeusClientesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="JSONMeusClientesResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.JSONMeusClientesResponseBody Body;
        
        public JSONMeusClientesResponse() {
        }
        
        public JSONMeusClientesResponse(EvreVik.brineVan.JSONMeusClientesResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class JSONMeusClientesResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string JSONMeusClientesResult;
        
        public JSONMeusClientesResponseBody() {
        }
        
        public JSONMeusClientesResponseBody(string JSONMeusClientesResult) {
            this.JSONMeusClientesResult = JSONMeusClientesResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GravaClienteLogistaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GravaClienteLogista", Namespace="http://vendor.example/", Order=0)]
        public EvreVik.brineVan.GravaClienteLogistaRequestBody Body;
        
        public GravaClienteLogistaRequest() {
        }
        
        public GravaClienteLogistaRequest(EvreVik.brineVan.GravaClienteLogistaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GravaClienteLogistaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GravaClienteLogistaResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.GravaClienteLogistaResponseBody Body;
        
        public GravaClienteLogistaResponse() {
        }
        
        public GravaClienteLogistaResponse(EvreVik.brineVan.GravaClienteLogistaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class GravaClienteLogistaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool GravaClienteLogistaResult;
        
        public GravaClienteLogistaResponseBody() {
        }
        
        public GravaClienteLogistaResponseBody(bool GravaClienteLogistaResult) {
            this.GravaClienteLogistaResult = GravaClienteLogistaResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GravaColaboradorRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GravaColaborador", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.GravaColaboradorRequestBody Body;
        
        public GravaColaboradorRequest() {
        }
        
        public GravaColaboradorRequest(EvreVik.brineVan.GravaColaboradorRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class GravaColaboradorRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int id;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Nome;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int Id_Lojista;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Situacao;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Sexo;
        
        public GravaColaboradorRequestBody() {
        }
        
        public GravaColaboradorRequestBody(int id, string Nome, int Id_Lojista, string Situacao, string Sexo) {
            this.id = id;
            this.Nome = Nome;
            this.Id_Lojista = Id_Lojista;
            this.Situacao = Situacao;
            this.Sexo = Sexo;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GravaColaboradorResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GravaColaboradorResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.GravaColaboradorResponseBody Body;
        
        public GravaColaboradorResponse() {
        }
        
        public GravaColaboradorResponse(EvreVik.brineVan.GravaColaboradorResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class GravaColaboradorResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool GravaColaboradorResult;
        
        public GravaColaboradorResponseBody() {
        }
        
        public GravaColaboradorResponseBody(bool GravaColaboradorResult) {
            this.GravaColaboradorResult = GravaColaboradorResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class JSONtodosColaboradorRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="JSONtodosColaborador", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.JSONtodosColaboradorRequestBody Body;
        
        public JSONtodosColaboradorRequest() {
        }
        
        public JSONtodosColaboradorRequest(EvreVik.brineVan.JSONtodosColaboradorRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class JSONtodosColaboradorRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Id_Lojista;
        
        public JSONtodosColaboradorRequestBody() {
        }
        
        public JSONtodosColaboradorRequestBody(int Id_Lojista) {
            this.Id_Lojista = Id_Lojista;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class JSONtodosColaboradorResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="JSONtodosColaboradorResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.JSONtodosColaboradorResponseBody Body;
        
        public JSONtodosColaboradorResponse() {
        }
        
        public JSONtodosColaboradorResponse(EvreVik.brineVan.JSONtodosColaboradorResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class JSONtodosColaboradorResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string JSONtodosColaboradorResult;
        
        public JSONtodosColaboradorResponseBody() {
        }
        
        public JSONtodosColaboradorResponseBody(string JSONtodosColaboradorResult) {
            this.JSONtodosColaboradorResult = JSONtodosColaboradorResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class JSONColaboradorAtivoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="JSONColaboradorAtivo", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.JSONColaboradorAtivoRequestBody Body;
        
        public JSONColaboradorAtivoRequest() {
        }
        
        public JSONColaboradorAtivoRequest(EvreVik.brineVan.JSONColaboradorAtivoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class JSONColaboradorAtivoRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Id_Lojista;
        
        public JSONColaboradorAtivoRequestBody() {
        }
        
        public JSONColaboradorAtivoRequestBody(int Id_Lojista) {
            this.Id_Lojista = Id_Lojista;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class JSONColaboradorAtivoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="JSONColaboradorAtivoResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.JSONColaboradorAtivoResponseBody Body;
        
        public JSONColaboradorAtivoResponse() {
        }
        
        public JSONColaboradorAtivoResponse(EvreVik.brineVan.JSONColaboradorAtivoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class JSONColaboradorAtivoResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string JSONColaboradorAtivoResult;
        
        public JSONColaboradorAtivoResponseBody() {
        }
        
        public JSONColaboradorAtivoResponseBody(string JSONColaboradorAtivoResult) {
            this.JSONColaboradorAtivoResult = JSONColaboradorAtivoResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SelectBoletosRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SelectBoletos", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.SelectBoletosRequestBody Body;
        
        public SelectBoletosRequest() {
        }
        
        public SelectBoletosRequest(EvreVik.brineVan.SelectBoletosRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class SelectBoletosRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CNPJ;
        
        public SelectBoletosRequestBody() {
        }
        
        public SelectBoletosRequestBody(string CNPJ) {
            this.CNPJ = CNPJ;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SelectBoletosResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SelectBoletosResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.SelectBoletosResponseBody Body;
        
        public SelectBoletosResponse() {
        }
        
        public SelectBoletosResponse(EvreVik.brineVan.SelectBoletosResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class SelectBoletosResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string SelectBoletosResult;
        
        public SelectBoletosResponseBody() {
        }
        
        public SelectBoletosResponseBody(string SelectBoletosResult) {
            this.SelectBoletosResult = SelectBoletosResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SelectInfoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SelectInfo", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.SelectInfoRequestBody Body;
        
        public SelectInfoRequest() {
        }
        
        public SelectInfoRequest(EvreVik.brineVan.SelectInfoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class SelectInfoRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CNPJ;
        
        public SelectInfoRequestBody() {
        }
        
        public SelectInfoRequestBody(string CNPJ) {
            this.CNPJ = CNPJ;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SelectInfoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SelectInfoResponse", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.SelectInfoResponseBody Body;
        
        public SelectInfoResponse() {
        }
        
        public SelectInfoResponse(EvreVik.brineVan.SelectInfoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class SelectInfoResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string SelectInfoResult;
        
        public SelectInfoResponseBody() {
        }
        
        public SelectInfoResponseBody(string SelectInfoResult) {
            this.SelectInfoResult = SelectInfoResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class JSON_CliforInsertRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="JSON_CliforInsert", Namespace="http://torvino.org/", Order=0)]
        public EvreVik.brineVan.JSON_CliforInsertRequestBody Body;
        
        public JSON_CliforInsertRequest() {
        }
        
        public JSON_CliforInsertRequest(EvreVik.brineVan.JSON_CliforInsertRequestBody Body) {
            this.Body = Body;
        }
    }
}
