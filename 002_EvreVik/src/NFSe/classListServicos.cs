/*
 * Holds one row of forty values, each copied by the constructor into the same-named public
 * property with no checks or arithmetic. The int fields come first, with xserv and utrib as text
 * among them, followed by a run of decimals that the parameter list keeps in the same order.
 */
namespace EvreVik.NFSe {
    public class classListServicos {
        /// <summary>
        /// id, id_nfs, id_prod and id_servico are all int and sit close together, so the compiler
        /// does not catch one passed in another's place.
        /// </summary>
        public int id { get; set; }
        public int id_nfs { get; set; }
        public int id_prod { get; set; }
        public int nitem { get; set; }
        public int cserv { get; set; }
        public int clcserv { get; set; }
        public int id_servico { get; set; }
        public string xserv { get; set; }
        public int localtributacao { get; set; }
        public int localverifresserv { get; set; }
        public string utrib { get; set; }
        /// <summary>
        /// qtrib, vunit and vserv are stored separately, and nothing multiplies qtrib by vunit. A
        /// row with qtrib 2 and vunit 10 can carry whatever vserv the caller passes.
        /// </summary>
        public decimal qtrib { get; set; }
        public decimal vunit { get; set; }
        public decimal vserv { get; set; }
        public decimal vdesc { get; set; }
        /// <summary>
        /// Many figures come in threes with a shared suffix, such as vbciss, piss, viss or
        /// vbccofins, pretcofins, vretcofins. The class never derives the third from the other two,
        /// so keeping them in step falls to whoever builds the row.
        /// </summary>
        public decimal vbciss { get; set; }
        public decimal piss { get; set; }
        public decimal viss { get; set; }
        public decimal vbcinss { get; set; }
        public decimal pretinss { get; set; }
        public decimal vretinss { get; set; }
        public decimal vred { get; set; }
        public decimal vbcret_ir { get; set; }
        public decimal pret_ir { get; set; }
        public decimal vret_ir { get; set; }
        public decimal vbccofins { get; set; }
        public decimal pretcofins { get; set; }
        public decimal vretcofins { get; set; }
        public decimal vbccsll { get; set; }
        public decimal pretcsll { get; set; }
        public decimal vretcsll { get; set; }
        public decimal vbcpispasep { get; set; }
        public decimal pretpispasep { get; set; }
        public decimal vretpispasep { get; set; }
        public decimal totalaproxtribserv { get; set; }
        public decimal vredbcst { get; set; }
        public decimal vbcst { get; set; }
        public decimal pissst { get; set; }
        public decimal vissst { get; set; }
        /// <summary>
        /// presp_issqn is the only int after the decimal run, so it is the last argument in a
        /// constructor call.
        /// </summary>
        public int presp_issqn { get; set; }

        /// <summary>
        /// The twenty-eight adjacent decimals from qtrib to vissst are matched by position. A swap
        /// among them still compiles, so named arguments are the safer way to call this.
        /// </summary>
        public classListServicos(int id, int id_nfs, int id_prod, int nitem, int cserv, int clcserv, int id_servico, string xserv, int localtributacao, int localverifresserv, string utrib, decimal qtrib, decimal vunit, decimal vserv, decimal vdesc, decimal vbciss, decimal piss, decimal viss, decimal vbcinss, decimal pretinss, decimal vretinss, decimal vred, decimal vbcret_ir, decimal pret_ir, decimal vret_ir, decimal vbccofins, decimal pretcofins, decimal vretcofins, decimal vbccsll, decimal pretcsll, decimal vretcsll, decimal vbcpispasep, decimal pretpispasep, decimal vretpispasep, decimal totalaproxtribserv, decimal vredbcst, decimal vbcst, decimal pissst, decimal vissst, int presp_issqn) {
            this.id = id;
            this.id_nfs = id_nfs;
            this.id_prod = id_prod;
            this.nitem = nitem;
            this.cserv = cserv;
            this.clcserv = clcserv;
            this.id_servico = id_servico;
            this.xserv = xserv;
            this.localtributacao = localtributacao;
            this.localverifresserv = localverifresserv;
            this.utrib = utrib;
            this.qtrib = qtrib;
            this.vunit = vunit;
            this.vserv = vserv;
            this.vdesc = vdesc;
            this.vbciss = vbciss;
            this.piss = piss;
            this.viss = viss;
            this.vbcinss = vbcinss;
            this.pretinss = pretinss;
            this.vretinss = vretinss;
            this.vred = vred;
            this.vbcret_ir = vbcret_ir;
            this.pret_ir = pret_ir;
            this.vret_ir = vret_ir;
            this.vbccofins = vbccofins;
            this.pretcofins = pretcofins;
            this.vretcofins = vretcofins;
            this.vbccsll = vbccsll;
            this.pretcsll = pretcsll;
            this.vretcsll = vretcsll;
            this.vbcpispasep = vbcpispasep;
            this.pretpispasep = pretpispasep;
            this.vretpispasep = vretpispasep;
            this.totalaproxtribserv = totalaproxtribserv;
            this.vredbcst = vredbcst;
            this.vbcst = vbcst;
            this.pissst = pissst;
            this.vissst = vissst;
            this.presp_issqn = presp_issqn;
        }
    }
}
