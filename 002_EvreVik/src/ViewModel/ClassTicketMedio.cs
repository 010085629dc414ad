/*
 * Plain data holder whose constructor copies its five arguments, tot_vnf, qtd, ticket_medio, mes
 * and ano, unchanged into settable public properties, with no derived values or checks.
 */
namespace EvreVik.ViewModel
{
    public class ClassTicketMedio
    {
        public decimal tot_vnf { get; set; }
        public int qtd { get; set; }
        public decimal ticket_medio { get; set; }
        public int mes { get; set; }
        public int ano { get; set; }

        public ClassTicketMedio(decimal tot_vnf, int qtd, decimal ticket_medio, int mes, int ano)
        {
            this.tot_vnf = tot_vnf; this.qtd = qtd; this.ticket_medio = ticket_medio; this.mes = mes; this.ano = ano;
        }
    }
}
