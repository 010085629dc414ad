#pragma warning disable 1591

namespace EvreVik.brineVan {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class insertUpdateAgRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int id_Lojista;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int dia;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int mes;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int ano;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public int colaborador;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public int pessoas;
        
        public insertUpdateAgRequestBody() {
        }
        
        public insertUpdateAgRequestBody(int id_Lojista, int dia, int mes, int ano, int colaborador, int pessoas) {
            this.id_Lojista = id_Lojista;
            this.dia = dia;
            this.mes = mes;
            this.ano = ano;
            this.colaborador = colaborador;
            this.pessoas = pessoas;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class AgendamentoRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int _ID_;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Hora;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string NomeCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string cpf;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Fone;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string Servico;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=6)]
        public int dia;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=7)]
        public int mes;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=8)]
        public int ano;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=9)]
        public int Tempo;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=10)]
        public int Id_Lojista;
        
        public AgendamentoRequestBody() {
        }
        
        public AgendamentoRequestBody(int _ID_, string Hora, string NomeCliente, string cpf, string Fone, string Servico, int dia, int mes, int ano, int Tempo, int Id_Lojista) {
            this._ID_ = _ID_;
            this.Hora = Hora;
            this.NomeCliente = NomeCliente;
            this.cpf = cpf;
            this.Fone = Fone;
            this.Servico = Servico;
            this.dia = dia;
            this.mes = mes;
            this.ano = ano;
            this.Tempo = Tempo;
            this.Id_Lojista = Id_Lojista;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class validaChaveRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string UUID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Lat;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Log;
        
        public validaChaveRequestBody() {
        }
        
        public validaChaveRequestBody(string UUID, string Lat, string Log) {
            this.UUID = UUID;
            this.Lat = Lat;
            this.Log = Log;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://torvino.org/")]
    public class definiHorariosRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Id_Lojista;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string ini_matutino;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string final_matutino;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string ini_vespertino;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string final_vespertino;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public int distancia;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=6)]
        public bool dom;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=7)]
        public bool seg;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=8)]
        public bool ter;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=9)]
        public bool qua;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=10)]
        public bool qui;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=11)]
        public bool sex;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=12)]
        public bool sab;
        
        public definiHorariosRequestBody() {
        }
        
        public definiHorariosRequestBody(int Id_Lojista, string ini_matutino, string final_matutino, string ini_vespertino, string final_vespertino, int distancia, bool dom, bool seg, bool ter, bool qua, bool qui, bool sex, bool sab) {
            this.Id_Lojista = Id_Lojista;
            this.ini_matutino = ini_matutino;
            this.final_matutino = final_matutino;
            this.ini_vespertino = ini_vespertino;
            this.final_vespertino = final_vespertino;
            this.distancia = distancia;
            this.dom = dom;
            this.seg = seg;
            this.ter = ter;
            this.qua = qua;
            this.qui = qui;
            this.sex = sex;
            this.sab = sab;
        }
    }
}

#pragma warning restore 1591
