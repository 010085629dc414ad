namespace EvreVik.brineVan {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://vendor.example/")]
    public class InseriOuEditaServicoRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int ID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Servico;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int Tempo;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public double ValorServ;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public int Id_Lojista;
        
        public InseriOuEditaServicoRequestBody() {
        }
        
        public InseriOuEditaServicoRequestBody(int ID, string Servico, int Tempo, double ValorServ, int Id_Lojista) {
            this.ID = ID;
            this.Servico = Servico;
            this.Tempo = Tempo;
            this.ValorServ = ValorServ;
            this.Id_Lojista = Id_Lojista;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://vendor.example/")]
    public class GravaClienteLogistaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Nome;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Cpf;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Fone;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int Id_Lojista;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Situacao;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string Sexo;
        
        public GravaClienteLogistaRequestBody() {
        }
        
        public GravaClienteLogistaRequestBody(string Nome, string Cpf, string Fone, int Id_Lojista, string Situacao, string Sexo) {
            this.Nome = Nome;
            this.Cpf = Cpf;
            this.Fone = Fone;
            this.Id_Lojista = Id_Lojista;
            this.Situacao = Situacao;
            this.Sexo = Sexo;
        }
    }
}
