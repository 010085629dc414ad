/*
 * Pairs a product's code, description, quantity and unit with its tipo and two cost figures,
 * copied from the constructor arguments without change.
 */
namespace ViewModel
{
    public class classProdEstoqCusto
    {
        public string codigo { get; set; }
        public string descricao { get; set; }
        public decimal qtd { get; set; }
        public string unid_uso { get; set; }
        public string tipo { get; set; }
        /// <summary>
        /// Both cost values are stored independently; the class derives neither from the other, so
        /// their relation depends entirely on whoever builds the object.
        /// </summary>
        public decimal custo_com_imp { get; set; }
        public decimal custo_sem_imp { get; set; }

        public classProdEstoqCusto(string codigo, string descricao, decimal qtd, string unid_uso, string tipo, decimal custo_com_imp, decimal custo_sem_imp)
        {
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unid_uso = unid_uso;
            this.tipo = tipo;
            this.custo_com_imp = custo_com_imp;
            this.custo_sem_imp = custo_sem_imp;
        }
    }
}
