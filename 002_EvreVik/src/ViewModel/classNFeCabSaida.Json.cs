/*
 * Shapes for deserializing a rows array of NFe header records in which every value is a string,
 * numbers and dates included. RowNFeCabSaida covers more than classNFeCabSaida: it adds modelo,
 * num_nfce, status and data_saida, and names the recipient id_destinatario and dest_razao_social.
 */
namespace EvreVik.ViewModel
{
    public class RootNFeCabSaida
    {
        public RowNFeCabSaida[] rows { get; set; }
    }

    public class RowNFeCabSaida
    {
        /// <summary>
        /// Because every field is text, the tot_* amounts and the dates must be parsed with their
        /// number and date formats before they can fill classNFeCabSaida.
        /// </summary>
        public string id { get; set; }
        public string modelo { get; set; }
        public string num_nfe { get; set; }
        public string num_nfce { get; set; }
        public string serie { get; set; }
        public string chave_nfe { get; set; }
        public string id_destinatario { get; set; }
        public string dest_razao_social { get; set; }
        public string data_emissao { get; set; }
        public string tot_vbc { get; set; }
        public string tot_vicms { get; set; }
        public string tot_vicms_deson { get; set; }
        public string tot_vbcst { get; set; }
        public string tot_vst { get; set; }
        public string tot_vprod { get; set; }
        public string tot_vfrete { get; set; }
        public string tot_vseg { get; set; }
        public string tot_vdesc { get; set; }
        public string tot_vii { get; set; }
        public string tot_vipi { get; set; }
        public string tot_vipidevol { get; set; }
        public string tot_vpis { get; set; }
        public string tot_vcofins { get; set; }
        public string tot_voutros { get; set; }
        public string tot_vnf { get; set; }
        public string tot_vtot_trib { get; set; }
        public string tot_vfcp { get; set; }
        public string tot_vfcpst { get; set; }
        public string tot_vfcpstret { get; set; }
        public string status { get; set; }
        public string data_saida { get; set; }
    }
}
