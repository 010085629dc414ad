/*
 * Matches a payload with a rows array of pending entries, each field held as a string whatever its
 * content.
 */
using System;

namespace EvreVik.ViewModel
{
    public class RootPendencias
    {
        public RowPendencias[] rows {get; set;}
    }

    /// <summary>
    /// Carries pdv_tipo and chave_nfe, while classPDV_Pendencias has no pdv_tipo and holds a chave
    /// field, and it has no cancelado field.
    /// </summary>
    public class RowPendencias
    {
        public String id { get; set; }
        public String status { get; set; }
        public String num_nfce { get; set; }
        public String chave_nfe { get; set; }
        public String data_emissao { get; set; }
        public String id_destinatario { get; set; }
        public String dest_cnpj_cpf { get; set; }
        public String dest_razao_social { get; set; }
        public String pdv_nome_cliente { get; set; }
        public String operador { get; set; }
        public String pdv_tipo { get; set; }
        public String tot_vnf { get; set; }
        public String nprot { get; set; }
        public String xjust { get; set; }
        public String uf_ibge { get; set; }
    }
}
