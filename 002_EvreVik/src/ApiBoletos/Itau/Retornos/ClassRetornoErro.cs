using System.Collections.Generic;

namespace EvreVik.ApiBoletos.Itau.Retornos
{
    /// <summary>
    /// Error answer of the slip registration. codigo is null when the answer is not an error;
    /// for "validation_error" campos lists the rejected fields.
    /// </summary>
    public class ClassRetornoErro
    {
        public string codigo { get; set; }
        public string mensagem { get; set; }
        public List<Campo> campos { get; set; }

        public class Campo
        {
            public string campo { get; set; }
            public string valor { get; set; }
            public string mensagem { get; set; }
        }
    }
}
