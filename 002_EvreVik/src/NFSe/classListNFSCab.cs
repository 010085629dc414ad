/*
 * Holds one record of over ninety values in public auto-properties, filled by a single constructor
 * that copies each argument into the property of the same name and does nothing else. No value is
 * checked, trimmed, defaulted or derived from another, so later code sees exactly what the caller
 * passed. The properties fall into runs by prefix (none, emi_, dest_, trans_, then a decimal run
 * and some trailing fields), and the parameter list keeps that order. Every property has a public
 * setter, so any value can change after construction.
 */
using System;

namespace EvreVik.NFSe {
    /// <summary>
    /// There is no parameterless constructor, so building an instance in code means passing every
    /// value in order. Adding a property means adding a parameter here and updating each caller.
    /// </summary>
    public class classListNFSCab {
        public int id { get; set; }
        public string cnfs_e { get; set; }
        public int mod { get; set; }
        public string serie { get; set; }
        /// <summary>
        /// Declared uint, so it cannot hold a negative number. A caller holding an int must cast
        /// explicitly, and an unchecked cast of -1 wraps to 4294967295 instead of failing.
        /// </summary>
        public uint nnfs_e { get; set; }
        /// <summary>
        /// The date and the time-of-day are kept apart as a DateTime and a TimeSpan, and nothing
        /// here joins them. A caller needing one instant adds them itself; for example, demi.Date
        /// plus a hemi of 14:30 gives 14:30 on that day.
        /// </summary>
        public DateTime demi { get; set; }
        public TimeSpan hemi { get; set; }
        public int tpnf { get; set; }
        public string refnf { get; set; }
        public int tpimp { get; set; }
        /// <summary>
        /// tpemis and cancelada are text while their neighbours tpimp and motcanc are int, so any
        /// string, including null or empty, is stored unchanged.
        /// </summary>
        public string tpemis { get; set; }
        public string cancelada { get; set; }
        public int motcanc { get; set; }
        /// <summary>
        /// A plain DateTime, not DateTime?, so the object cannot mark this date as absent. If the
        /// caller passes default(DateTime), DateTime.MinValue is what is stored;
        /// dataemissaorpspapel behaves the same way.
        /// </summary>
        public DateTime datacanc { get; set; }
        public int notasub { get; set; }
        public int canhoto { get; set; }
        public int ambienteemi { get; set; }
        public int formaemi { get; set; }
        public int empreitadaglobal { get; set; }
        public int rps { get; set; }
        public string serierps { get; set; }
        public DateTime dataemissaorpspapel { get; set; }
        /// <summary>
        /// emi_cnpj and emi_cep are strings, so any leading zeros or punctuation in the passed text
        /// are kept as given. emi_cmun is an int and holds only the number.
        /// </summary>
        public string emi_cnpj { get; set; }
        public string emi_xnome { get; set; }
        public string emi_xfant { get; set; }
        public string emi_im { get; set; }
        public string emi_xemail { get; set; }
        public string emi_xsite { get; set; }
        public string emi_xlgr { get; set; }
        public string emi_nro { get; set; }
        public string emi_xcpl { get; set; }
        public string emi_xbairro { get; set; }
        public int emi_cmun { get; set; }
        public string emi_xmun { get; set; }
        public string emi_uf { get; set; }
        public string emi_cep { get; set; }
        public string emi_cpais { get; set; }
        public string emi_xpais { get; set; }
        public string emi_fone { get; set; }
        public string emi_fone2 { get; set; }
        public string emi_ie { get; set; }
        public int emi_regimetrib { get; set; }
        /// <summary>
        /// dest_id and transp_id sit beside text details with the same prefix, but this class looks
        /// nothing up by them. The id and the text can therefore disagree if the caller takes them
        /// from different sources.
        /// </summary>
        public int dest_id { get; set; }
        public string dest_cnpj { get; set; }
        public string dest_xnome { get; set; }
        public string dest_xemail { get; set; }
        public string dest_ie { get; set; }
        public string dest_im { get; set; }
        public string dest_ime { get; set; }
        public string dest_fone { get; set; }
        public string dest_fone2 { get; set; }
        public string dest_xlgr { get; set; }
        public string dest_nro { get; set; }
        public string dest_xcpl { get; set; }
        public string dest_xbairro { get; set; }
        public int dest_cmun { get; set; }
        public string dest_xmun { get; set; }
        public string dest_uf { get; set; }
        public string dest_cep { get; set; }
        public string dest_cpais { get; set; }
        public string dest_xpais { get; set; }
        /// <summary>
        /// This run uses two prefixes, transp_ for transp_id only and trans_ for the rest. Code
        /// that picks properties by prefix has to allow for both spellings.
        /// </summary>
        public int transp_id { get; set; }
        public string trans_xnome { get; set; }
        public string trans_cnpj { get; set; }
        public string trans_xinsc_est { get; set; }
        public string trans_xplaca { get; set; }
        public string trans_xend { get; set; }
        public int trans_cmun { get; set; }
        public string trans_xmun { get; set; }
        public string trans_uf { get; set; }
        public string trans_cpais { get; set; }
        public string trans_xpais { get; set; }
        public int trans_vtipofrete { get; set; }
        /// <summary>
        /// The sixteen values from vserv to vstiss are decimal and are stored in base ten without
        /// binary rounding. None is recomputed from another here; vtliq, for instance, is never
        /// derived from vserv or vdesc, so keeping them consistent is up to the caller.
        /// </summary>
        public decimal vserv { get; set; }
        public decimal vredbccivil { get; set; }
        public decimal vdesc { get; set; }
        public decimal vtnf { get; set; }
        public decimal vtliq { get; set; }
        public decimal totalaproxtrib { get; set; }
        public decimal vret_ir { get; set; }
        public decimal vret_pispasep { get; set; }
        public decimal vret_cofins { get; set; }
        public decimal vret_csll { get; set; }
        public decimal vret_inss { get; set; }
        public decimal vtliqfaturas { get; set; }
        public decimal vbciss { get; set; }
        public decimal viss { get; set; }
        public decimal vbcstiss { get; set; }
        public decimal vstiss { get; set; }
        public int infadiclt { get; set; }
        public string infadic { get; set; }
        public string infadices { get; set; }
        public int infadicat { get; set; }
        /// <summary>
        /// status, tipo_cadastro and manter_no_topo are free text, not enums or bools, so no set of
        /// allowed values is enforced. Any test against them must match the exact stored text.
        /// </summary>
        public string status { get; set; }
        public string tipo_cadastro { get; set; }
        public int clote { get; set; }
        public string manter_no_topo { get; set; }
        public string obs_duplicata { get; set; }

        /// <summary>
        /// Arguments are matched only by position, and same-typed parameters sit in long runs such
        /// as the sixteen decimals. Two swapped arguments still compile and land in the wrong
        /// properties; named arguments avoid this.
        /// </summary>
        public classListNFSCab(int id, string cnfs_e, int mod, string serie, uint nnfs_e, DateTime demi, TimeSpan hemi, int tpnf, string refnf, int tpimp, string tpemis, string cancelada, int motcanc, DateTime datacanc, int notasub, int canhoto, int ambienteemi, int formaemi, int empreitadaglobal, int rps, string serierps, DateTime dataemissaorpspapel, string emi_cnpj, string emi_xnome, string emi_xfant, string emi_im, string emi_xemail, string emi_xsite, string emi_xlgr, string emi_nro, string emi_xcpl, string emi_xbairro, int emi_cmun, string emi_xmun, string emi_uf, string emi_cep, string emi_cpais, string emi_xpais, string emi_fone, string emi_fone2, string emi_ie, int emi_regimetrib, int dest_id, string dest_cnpj, string dest_xnome, string dest_xemail, string dest_ie, string dest_im, string dest_ime, string dest_fone, string dest_fone2, string dest_xlgr, string dest_nro, string dest_xcpl, string dest_xbairro, int dest_cmun, string dest_xmun, string dest_uf, string dest_cep, string dest_cpais, string dest_xpais, int transp_id, string trans_xnome, string trans_cnpj, string trans_xinsc_est, string trans_xplaca, string trans_xend, int trans_cmun, string trans_xmun, string trans_uf, string trans_cpais, string trans_xpais, int trans_vtipofrete, decimal vserv, decimal vredbccivil, decimal vdesc, decimal vtnf, decimal vtliq, decimal totalaproxtrib, decimal vret_ir, decimal vret_pispasep, decimal vret_cofins, decimal vret_csll, decimal vret_inss, decimal vtliqfaturas, decimal vbciss, decimal viss, decimal vbcstiss, decimal vstiss, int infadiclt, string infadic, string infadices, int infadicat, string status, string tipo_cadastro, int clote, string manter_no_topo, string obs_duplicata) {
            // Each parameter shadows the property of the same name, so "this." is required on the
            // left. Without it, the parameter would be assigned to itself and the property would
            // keep its default.
            this.id = id;
            this.cnfs_e = cnfs_e;
            this.mod = mod;
            this.serie = serie;
            this.nnfs_e = nnfs_e;
            this.demi = demi;
            this.hemi = hemi;
            this.tpnf = tpnf;
            this.refnf = refnf;
            this.tpimp = tpimp;
            this.tpemis = tpemis;
            this.cancelada = cancelada;
            this.motcanc = motcanc;
            this.datacanc = datacanc;
            this.notasub = notasub;
            this.canhoto = canhoto;
            this.ambienteemi = ambienteemi;
            this.formaemi = formaemi;
            this.empreitadaglobal = empreitadaglobal;
            this.rps = rps;
            this.serierps = serierps;
            this.dataemissaorpspapel = dataemissaorpspapel;
            this.emi_cnpj = emi_cnpj;
            this.emi_xnome = emi_xnome;
            this.emi_xfant = emi_xfant;
            this.emi_im = emi_im;
            this.emi_xemail = emi_xemail;
            this.emi_xsite = emi_xsite;
            this.emi_xlgr = emi_xlgr;
            this.emi_nro = emi_nro;
            this.emi_xcpl = emi_xcpl;
            this.emi_xbairro = emi_xbairro;
            this.emi_cmun = emi_cmun;
            this.emi_xmun = emi_xmun;
            this.emi_uf = emi_uf;
            this.emi_cep = emi_cep;
            this.emi_cpais = emi_cpais;
            this.emi_xpais = emi_xpais;
            this.emi_fone = emi_fone;
            this.emi_fone2 = emi_fone2;
            this.emi_ie = emi_ie;
            this.emi_regimetrib = emi_regimetrib;
            this.dest_id = dest_id;
            this.dest_cnpj = dest_cnpj;
            this.dest_xnome = dest_xnome;
            this.dest_xemail = dest_xemail;
            this.dest_ie = dest_ie;
            this.dest_im = dest_im;
            this.dest_ime = dest_ime;
            this.dest_fone = dest_fone;
            this.dest_fone2 = dest_fone2;
            this.dest_xlgr = dest_xlgr;
            this.dest_nro = dest_nro;
            this.dest_xcpl = dest_xcpl;
            this.dest_xbairro = dest_xbairro;
            this.dest_cmun = dest_cmun;
            this.dest_xmun = dest_xmun;
            this.dest_uf = dest_uf;
            this.dest_cep = dest_cep;
            this.dest_cpais = dest_cpais;
            this.dest_xpais = dest_xpais;
            this.transp_id = transp_id;
            this.trans_xnome = trans_xnome;
            this.trans_cnpj = trans_cnpj;
            this.trans_xinsc_est = trans_xinsc_est;
            this.trans_xplaca = trans_xplaca;
            this.trans_xend = trans_xend;
            this.trans_cmun = trans_cmun;
            this.trans_xmun = trans_xmun;
            this.trans_uf = trans_uf;
            this.trans_cpais = trans_cpais;
            this.trans_xpais = trans_xpais;
            this.trans_vtipofrete = trans_vtipofrete;
            this.vserv = vserv;
            this.vredbccivil = vredbccivil;
            this.vdesc = vdesc;
            this.vtnf = vtnf;
            this.vtliq = vtliq;
            this.totalaproxtrib = totalaproxtrib;
            this.vret_ir = vret_ir;
            this.vret_pispasep = vret_pispasep;
            this.vret_cofins = vret_cofins;
            this.vret_csll = vret_csll;
            this.vret_inss = vret_inss;
            this.vtliqfaturas = vtliqfaturas;
            this.vbciss = vbciss;
            this.viss = viss;
            this.vbcstiss = vbcstiss;
            this.vstiss = vstiss;
            this.infadiclt = infadiclt;
            this.infadic = infadic;
            this.infadices = infadices;
            this.infadicat = infadicat;
            this.status = status;
            this.tipo_cadastro = tipo_cadastro;
            this.clote = clote;
            this.manter_no_topo = manter_no_topo;
            // A property added to the class but not assigned here silently keeps its type's
            // default: null, 0 or DateTime.MinValue.
            this.obs_duplicata = obs_duplicata;
        }
    }
}
