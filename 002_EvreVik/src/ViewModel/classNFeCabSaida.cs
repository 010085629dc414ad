/*
 * Holds one NFe header in typed form: recipient id and razaosocial, number, serie, chave, emission
 * date, twenty decimal totals, a cancelado flag and an import date. There is no logic; the
 * constructor copies its 29 arguments into the matching properties.
 */
using System;

namespace EvreVik.ViewModel
{
    public class classNFeCabSaida
    {
        public int id { get; set; }
        public int id_clifor { get; set; }
        public string razaosocial { get; set; }
        /// <summary>
        /// num_nfe is a uint, which tops out at 4294967295. ClassPedidoProdNFe uses ulong for the
        /// same name, and RowNFeCabSaida uses a string.
        /// </summary>
        public uint num_nfe { get; set; }
        public int serie { get; set; }
        public string chave { get; set; }
        public DateTime data_emissao { get; set; }
        /// <summary>
        /// The twenty tot_* totals are independent decimals; nothing here checks that tot_vnf
        /// agrees with the others.
        /// </summary>
        public decimal tot_vbc { get; set; }
        public decimal tot_vicms { get; set; }
        public decimal tot_vicms_deson { get; set; }
        public decimal tot_vbcst { get; set; }
        public decimal tot_vst { get; set; }
        public decimal tot_vprod { get; set; }
        public decimal tot_vfrete { get; set; }
        public decimal tot_vseg { get; set; }
        public decimal tot_vdesc { get; set; }
        public decimal tot_vii { get; set; }
        public decimal tot_vipi { get; set; }
        public decimal tot_vipidevol { get; set; }
        public decimal tot_vpis { get; set; }
        public decimal tot_vcofins { get; set; }
        public decimal tot_voutros { get; set; }
        public decimal tot_vnf { get; set; }
        public decimal tot_vtot_trib { get; set; }
        public decimal tot_vfcp { get; set; }
        public decimal tot_vfcpst { get; set; }
        public decimal tot_vfcpstret { get; set; }
        /// <summary>
        /// cancelado is a bool here, whereas RowNFeCabSaida carries a status string instead.
        /// </summary>
        public bool cancelado { get; set; }
        public DateTime data_importacao { get; set; }



        /// <summary>
        /// Positional order is critical. After data_emissao come twenty decimal parameters in a
        /// row, from tot_vbc to tot_vfcpstret, in the same order as the properties, so any swap
        /// among them compiles and silently puts a total in the wrong property.
        /// </summary>
        public classNFeCabSaida(int id, int id_clifor, string razaosocial, uint num_nfe, int serie, string chave, DateTime data_emissao, decimal tot_vbc, decimal tot_vicms, decimal tot_vicms_deson, decimal tot_vbcst, decimal tot_vst,
            decimal tot_vprod, decimal tot_vfrete, decimal tot_vseg, decimal tot_vdesc, decimal tot_vii, decimal tot_vipi, decimal tot_vipidevol, decimal tot_vpis, decimal tot_vcofins, decimal tot_voutros, decimal tot_vnf,
            decimal tot_vtot_trib, decimal tot_vfcp, decimal tot_vfcpst, decimal tot_vfcpstret, bool cancelado, DateTime data_importacao)
        {
            this.id = id;
            this.id_clifor = id_clifor;
            this.razaosocial = razaosocial;
            this.num_nfe = num_nfe;
            this.serie = serie;
            this.chave = chave;
            this.data_emissao = data_emissao;
            this.tot_vbc = tot_vbc;
            this.tot_vicms = tot_vicms;
            this.tot_vicms_deson = tot_vicms_deson;
            this.tot_vbcst = tot_vbcst;
            this.tot_vst = tot_vst;
            this.tot_vprod = tot_vprod;
            this.tot_vfrete = tot_vfrete;
            this.tot_vseg = tot_vseg;
            this.tot_vdesc = tot_vdesc;
            this.tot_vii = tot_vii;
            this.tot_vipi = tot_vipi;
            this.tot_vipidevol = tot_vipidevol;
            this.tot_vpis = tot_vpis;
            this.tot_vcofins = tot_vcofins;
            this.tot_voutros = tot_voutros;
            this.tot_vnf = tot_vnf;
            this.tot_vtot_trib = tot_vtot_trib;
            this.tot_vfcp = tot_vfcp;
            this.tot_vfcpst = tot_vfcpst;
            this.tot_vfcpstret = tot_vfcpstret;
            this.cancelado = cancelado;
            this.data_importacao = data_importacao;
        }
    }
}
