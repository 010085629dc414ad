/*
 * Holds twelve decimal figures supplied by the caller; nothing here adds up items, so each value
 * is only as right as the sum the caller computed.
 */
namespace EvreVik.NFSe {
    public class classTotaisNFSe {
        public decimal vserv { get; set; }
        public decimal vdesc { get; set; }
        public decimal viss { get; set; }
        public decimal vbciss { get; set; }
        public decimal vretinss { get; set; }
        public decimal vretcofins { get; set; }
        public decimal vretcsll { get; set; }
        public decimal vretpispasep { get; set; }
        public decimal totalaproxtribserv { get; set; }
        public decimal vret_ir { get; set; }
        /// <summary>
        /// Ten of these names match properties of classListServicos. vbcstiss and vstiss match
        /// classListNFSCab instead of that class's vbcst and vissst, so code copying values by name
        /// between these types must map those two by hand.
        /// </summary>
        public decimal vbcstiss { get; set; }
        public decimal vstiss { get; set; }

        public classTotaisNFSe(decimal vserv, decimal vdesc, decimal viss, decimal vbciss, decimal vretinss, decimal vretcofins, decimal vretcsll, decimal vretpispasep, decimal totalaproxtribserv, decimal vret_ir, decimal vbcstiss, decimal vstiss) {
            this.vserv = vserv;
            this.vdesc = vdesc;
            this.viss = viss;
            this.vbciss = vbciss;
            this.vretinss = vretinss;
            this.vretcofins = vretcofins;
            this.vretcsll = vretcsll;
            this.vretpispasep = vretpispasep;
            this.totalaproxtribserv = totalaproxtribserv;
            this.vret_ir = vret_ir;
            this.vbcstiss = vbcstiss;
            this.vstiss = vstiss;
        }
    }
}
