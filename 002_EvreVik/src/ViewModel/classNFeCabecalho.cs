/*
 * Defines two shapes of one header record. classNFeCabecalho holds typed values (int, uint,
 * decimal, DateTime, byte[], bool), and its constructor takes each one by position and assigns it
 * unchanged. RootNFeCab wraps an array of RowNFeCab under the name rows, and RowNFeCab carries the
 * fields as strings only. These classes contain no conversion, so building a classNFeCabecalho
 * from a row means parsing each string into the matching property type. The two member sets
 * overlap but differ: each class has members the other lacks, and some shared members are declared
 * in a different order.
 */
using System;

namespace EvreVik.ViewModel
{
    public partial class classNFeCabecalho
    {
        /// <summary>
        /// Every property has a public setter, so any value the constructor sets can be overwritten
        /// later. Nothing recomputes or cross-checks one property against another.
        /// </summary>
        public int id { get; set; }
        public int cuf { get; set; }
        /// <summary>
        /// Unsigned, so it holds 0 through 4294967295 and cannot hold a negative number. A source
        /// value of -1, or one above that ceiling, cannot be stored here and fails any uint
        /// conversion.
        /// </summary>
        public uint num_nfe { get; set; }
        /// <summary>
        /// cnf and chave_nfe are strings rather than numbers, so leading zeros and the exact
        /// character length survive unchanged.
        /// </summary>
        public string cnf { get; set; }
        public string chave_nfe { get; set; }
        public int tpamb { get; set; }
        public string tipo_nf { get; set; }
        public int serie { get; set; }
        public int modelo { get; set; }
        /// <summary>
        /// Declared after modelo here, but RowNFeCab declares c_dv after tpimp.
        /// </summary>
        public int c_dv { get; set; }
        public int cfop_nf { get; set; }
        public string desc_cfop { get; set; }
        public string nat_operacao { get; set; }
        public int indpag { get; set; }
        public int ind_pres { get; set; }
        public int id_dest { get; set; }
        public int tpemis { get; set; }
        public int tpimp { get; set; }
        /// <summary>
        /// fin_nfe is a string while most neighbouring indicator-style members are int, so a
        /// numeric source value must be kept as text here.
        /// </summary>
        public string fin_nfe { get; set; }
        public string ref_nfe { get; set; }
        public int ind_final { get; set; }
        public string ver_proc { get; set; }
        /// <summary>
        /// DateTime is a value type, so neither date can be null. A caller with no date must still
        /// pass a value, and default(DateTime) yields DateTime.MinValue.
        /// </summary>
        public DateTime data_emissao { get; set; }
        public DateTime data_saida { get; set; }
        /// <summary>
        /// The emi_ group keeps identifiers, postal codes and phone numbers as strings, which
        /// preserves punctuation and leading zeros. Only emi_ibge, emi_idpais, emi_crt and emi_cnae
        /// are int.
        /// </summary>
        public string emi_cnpj { get; set; }
        public string emi_xnome { get; set; }
        public string emi_xfantasia { get; set; }
        public string emi_logradouro { get; set; }
        public string emi_num { get; set; }
        public string emi_complemento { get; set; }
        public string emi_bairro { get; set; }
        public int emi_ibge { get; set; }
        public string emi_cidade { get; set; }
        public string emi_uf { get; set; }
        public string emi_cep { get; set; }
        public int emi_idpais { get; set; }
        public string emi_xpais { get; set; }
        public string emi_fone { get; set; }
        public string emi_email { get; set; }
        public string emi_ie { get; set; }
        public string emi_iest { get; set; }
        public string emi_im { get; set; }
        public int emi_crt { get; set; }
        public int emi_cnae { get; set; }
        /// <summary>
        /// id_destinatario is an int key. The dest_ group after it mirrors the emi_ layout, with
        /// dest_ibge and dest_cpais as its only int members.
        /// </summary>
        public int id_destinatario { get; set; }
        public string dest_razao_social { get; set; }
        public string dest_nome_fantasia { get; set; }
        public string dest_cnpj_cpf { get; set; }
        public string dest_ie { get; set; }
        public string dest_im { get; set; }
        public string dest_logradouro { get; set; }
        public string dest_numero { get; set; }
        public string dest_complemento { get; set; }
        public string dest_bairro { get; set; }
        public string dest_cep { get; set; }
        public string dest_uf { get; set; }
        public int dest_ibge { get; set; }
        public string dest_cidade { get; set; }
        public int dest_cpais { get; set; }
        public string dest_xpais { get; set; }
        public string dest_fone { get; set; }
        public string dest_email { get; set; }
        /// <summary>
        /// ind_ie_dest is an int, while the matching RowNFeCab member is a string.
        /// </summary>
        public int ind_ie_dest { get; set; }
        /// <summary>
        /// All tot_ amounts are decimal, which stores base-10 fractions exactly: 0.1m + 0.2m equals
        /// 0.3m, whereas the same sum in double does not. None of these totals is derived from the
        /// others.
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
        public decimal tot_vicms_ufdest { get; set; }
        public decimal tot_vicms_ufremet { get; set; }
        /// <summary>
        /// transp_id, transp_modfrete and transp_qvol are int, and transp_pesol and transp_pesob
        /// are decimal. Every other transp_ member is a string stored as given.
        /// </summary>
        public int transp_id { get; set; }
        public int transp_modfrete { get; set; }
        public string transp_cnpj { get; set; }
        public string transp_xname { get; set; }
        public string transp_ie { get; set; }
        public string transp_ender { get; set; }
        public string transp_xmun { get; set; }
        public string transp_uf { get; set; }
        public string transp_placa { get; set; }
        public string transp_placa_uf { get; set; }
        public string transp_rntc { get; set; }
        public int transp_qvol { get; set; }
        public string transp_especie { get; set; }
        public decimal transp_pesol { get; set; }
        public decimal transp_pesob { get; set; }
        /// <summary>
        /// cobr_nfat is text, and the three amounts are decimal. No rule ties them together:
        /// cobr_vorig 100, cobr_vdesc 10 and cobr_vliq 95 are stored exactly as passed.
        /// </summary>
        public string cobr_nfat { get; set; }
        public decimal cobr_vorig { get; set; }
        public decimal cobr_vdesc { get; set; }
        public decimal cobr_vliq { get; set; }
        public string status { get; set; }
        /// <summary>
        /// img and imgbarra exist only in this class and have no RowNFeCab counterpart, so a row
        /// supplies no value for them.
        /// </summary>
        public string img { get; set; }
        public decimal tot_vfcp_ufdest { get; set; }
        public int tipo_pis { get; set; }
        public string infcpl { get; set; }
        /// <summary>
        /// The only binary member. Any byte array, including null, is accepted.
        /// </summary>
        public byte[] imgbarra { get; set; }
        public string tipo_cadastro { get; set; }
        public string infadfisco { get; set; }
        public string nprot { get; set; }
        public int id_lote { get; set; }
        public int canc_nseqevento { get; set; }
        public int carta_nseqevento { get; set; }
        public string xjust { get; set; }
        /// <summary>
        /// dhrecbto is a DateTime here but a string in RowNFeCab. RowNFeCab also has a
        /// dhrecbto_cancelamento member, which has no counterpart in this class.
        /// </summary>
        public DateTime dhrecbto { get; set; }
        public string carta_correcao { get; set; }
        public int id_csc { get; set; }
        public string csc_token { get; set; }
        public decimal vtroco { get; set; }
        /// <summary>
        /// Unsigned like num_nfe, with the same 0 to 4294967295 range. Its series, serie_nfce, is a
        /// plain int.
        /// </summary>
        public uint num_nfce { get; set; }
        public int serie_nfce { get; set; }
        public int id_representante { get; set; }
        public decimal comissao { get; set; }
        public string pdv_tipo { get; set; }
        public string obs_duplicata { get; set; }
        /// <summary>
        /// A bool here but a string in RowNFeCab. If the string is read with bool.Parse, "True" or
        /// "false" in any letter case is accepted, while "1" or an empty string throws
        /// FormatException.
        /// </summary>
        public bool num_reserv { get; set; }

        /// <summary>
        /// Takes one argument per property, declared in the same order as the properties above, and
        /// performs no validation. Many neighbouring parameters share a type, for example the long
        /// run of decimal tot_ values and the consecutive string address fields. An argument passed
        /// out of order therefore still compiles but lands in the wrong property. Named arguments
        /// at the call site rule that out.
        /// </summary>
        public classNFeCabecalho(int id, int cuf, uint num_nfe, string cnf, string chave_nfe, int tpamb, string tipo_nf, int serie, int modelo, int c_dv, int cfop_nf, string desc_cfop,
            string nat_operacao, int indpag, int ind_pres, int id_dest, int tpemis, int tpimp, string fin_nfe, string ref_nfe, int ind_final, string ver_proc, DateTime data_emissao,
            DateTime data_saida, string emi_cnpj, string emi_xnome, string emi_xfantasia, string emi_logradouro, string emi_num, string emi_complemento, string emi_bairro, int emi_ibge,
            string emi_cidade, string emi_uf, string emi_cep, int emi_idpais, string emi_xpais, string emi_fone, string emi_email, string emi_ie, string emi_iest, string emi_im, int emi_crt,
            int emi_cnae, int id_destinatario, string dest_razao_social, string dest_nome_fantasia, string dest_cnpj_cpf, string dest_ie, string dest_im, string dest_logradouro,
            string dest_numero, string dest_complemento, string dest_bairro, string dest_cep, string dest_uf, int dest_ibge, string dest_cidade, int dest_cpais, string dest_xpais,
            string dest_fone, string dest_email, int ind_ie_dest, decimal tot_vbc, decimal tot_vicms, decimal tot_vicms_deson, decimal tot_vbcst, decimal tot_vst, decimal tot_vprod, decimal tot_vfrete,
            decimal tot_vseg, decimal tot_vdesc, decimal tot_vii, decimal tot_vipi, decimal tot_vipidevol, decimal tot_vpis, decimal tot_vcofins, decimal tot_voutros, decimal tot_vnf,
            decimal tot_vtot_trib, decimal tot_vfcp, decimal tot_vfcpst, decimal tot_vfcpstret, decimal tot_vicms_ufdest, decimal tot_vicms_ufremet, int transp_id, int transp_modfrete,
            string transp_cnpj, string transp_xname, string transp_ie, string transp_ender, string transp_xmun, string transp_uf, string transp_placa, string transp_placa_uf, string transp_rntc,
            int transp_qvol, string transp_especie, decimal transp_pesol, decimal transp_pesob, string cobr_nfat, decimal cobr_vorig, decimal cobr_vdesc, decimal cobr_vliq, string status, string img,
            decimal tot_vfcp_ufdest, int tipo_pis, string infcpl, byte[] imgbarra, string tipo_cadastro, string infadfisco, string nprot, int id_lote, int canc_nseqevento, int carta_nseqevento, string xjust,
            DateTime dhrecbto, string carta_correcao, int id_csc, string csc_token, decimal vtroco, uint num_nfce, int serie_nfce, int id_representante, decimal comissao, string pdv_tipo, string obs_duplicata,
            bool num_reserv)
        {
            // The this. prefix is needed on every assignment because each parameter has the same
            // name as its property. Writing id = id would assign the parameter to itself and leave
            // the property at 0.
            this.id = id;
            this.cuf = cuf;
            this.num_nfe = num_nfe;
            this.cnf = cnf;
            this.chave_nfe = chave_nfe;
            this.tpamb = tpamb;
            this.tipo_nf = tipo_nf;
            this.serie = serie;
            this.modelo = modelo;
            this.c_dv = c_dv;
            this.cfop_nf = cfop_nf;
            this.desc_cfop = desc_cfop;
            this.nat_operacao = nat_operacao;
            this.indpag = indpag;
            this.ind_pres = ind_pres;
            this.id_dest = id_dest;
            this.tpemis = tpemis;
            this.tpimp = tpimp;
            this.fin_nfe = fin_nfe;
            this.ref_nfe = ref_nfe;
            this.ind_final = ind_final;
            this.ver_proc = ver_proc;
            this.data_emissao = data_emissao;
            this.data_saida = data_saida;
            this.emi_cnpj = emi_cnpj;
            this.emi_xnome = emi_xnome;
            this.emi_xfantasia = emi_xfantasia;
            this.emi_logradouro = emi_logradouro;
            this.emi_num = emi_num;
            this.emi_complemento = emi_complemento;
            this.emi_bairro = emi_bairro;
            this.emi_ibge = emi_ibge;
            this.emi_cidade = emi_cidade;
            this.emi_uf = emi_uf;
            this.emi_cep = emi_cep;
            this.emi_idpais = emi_idpais;
            this.emi_xpais = emi_xpais;
            this.emi_fone = emi_fone;
            this.emi_email = emi_email;
            this.emi_ie = emi_ie;
            this.emi_iest = emi_iest;
            this.emi_im = emi_im;
            this.emi_crt = emi_crt;
            this.emi_cnae = emi_cnae;
            this.id_destinatario = id_destinatario;
            this.dest_razao_social = dest_razao_social;
            this.dest_nome_fantasia = dest_nome_fantasia;
            this.dest_cnpj_cpf = dest_cnpj_cpf;
            this.dest_ie = dest_ie;
            this.dest_im = dest_im;
            this.dest_logradouro = dest_logradouro;
            this.dest_numero = dest_numero;
            this.dest_complemento = dest_complemento;
            this.dest_bairro = dest_bairro;
            this.dest_cep = dest_cep;
            this.dest_uf = dest_uf;
            this.dest_ibge = dest_ibge;
            this.dest_cidade = dest_cidade;
            this.dest_cpais = dest_cpais;
            this.dest_xpais = dest_xpais;
            this.dest_fone = dest_fone;
            this.dest_email = dest_email;
            this.ind_ie_dest = ind_ie_dest;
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
            this.tot_vicms_ufdest = tot_vicms_ufdest;
            this.tot_vicms_ufremet = tot_vicms_ufremet;
            this.transp_id = transp_id;
            this.transp_modfrete = transp_modfrete;
            this.transp_cnpj = transp_cnpj;
            this.transp_xname = transp_xname;
            this.transp_ie = transp_ie;
            this.transp_ender = transp_ender;
            this.transp_xmun = transp_xmun;
            this.transp_uf = transp_uf;
            this.transp_placa = transp_placa;
            this.transp_placa_uf = transp_placa_uf;
            this.transp_rntc = transp_rntc;
            this.transp_qvol = transp_qvol;
            this.transp_especie = transp_especie;
            this.transp_pesol = transp_pesol;
            this.transp_pesob = transp_pesob;
            this.cobr_nfat = cobr_nfat;
            this.cobr_vorig = cobr_vorig;
            this.cobr_vdesc = cobr_vdesc;
            this.cobr_vliq = cobr_vliq;
            this.status = status;
            this.img = img;
            this.tot_vfcp_ufdest = tot_vfcp_ufdest;
            this.tipo_pis = tipo_pis;
            this.infcpl = infcpl;
            // Arrays are reference types, so this stores the caller's array itself rather than a
            // copy. Later changes the caller makes to those bytes show through imgbarra.
            this.imgbarra = imgbarra;
            this.tipo_cadastro = tipo_cadastro;
            this.infadfisco = infadfisco;
            this.nprot = nprot;
            this.id_lote = id_lote;
            this.canc_nseqevento = canc_nseqevento;
            this.carta_nseqevento = carta_nseqevento;
            this.xjust = xjust;
            this.dhrecbto = dhrecbto;
            this.carta_correcao = carta_correcao;
            this.id_csc = id_csc;
            this.csc_token = csc_token;
            this.vtroco = vtroco;
            this.num_nfce = num_nfce;
            this.serie_nfce = serie_nfce;
            this.id_representante = id_representante;
            this.comissao = comissao;
            this.pdv_tipo = pdv_tipo;
            this.obs_duplicata = obs_duplicata;
            // The last assignment. No value is derived after the copies, so the object holds
            // exactly what was passed in.
            this.num_reserv = num_reserv;
        }
    }

    /// <summary>
    /// rows is null until something assigns it, so code reading it must handle both null and an
    /// empty array. Array order is kept as supplied.
    /// </summary>
    public class RootNFeCab
    {
        public RowNFeCab[] rows { get; set; }
    }

    /// <summary>
    /// Every member is a string, which accepts any text, including values that will not parse into
    /// classNFeCabecalho's typed properties. It adds proc_emi, npot_cancelamento,
    /// dhrecbto_cancelamento, id_usuario, qrcode and pdv_nome_cliente, and it lacks img and
    /// imgbarra.
    /// </summary>
    public class RowNFeCab
    {
        /// <summary>
        /// classNFeCabecalho types this as int, so text such as "12a", an empty string or null must
        /// be handled before int.Parse, which throws on each of them.
        /// </summary>
        public string id { get; set; }
        public string cuf { get; set; }
        /// <summary>
        /// Must become a uint. With uint.Parse, "-5" throws OverflowException rather than producing
        /// a negative number.
        /// </summary>
        public string num_nfe { get; set; }
        public string cnf { get; set; }
        public string chave_nfe { get; set; }
        public string tpamb { get; set; }
        public string tipo_nf { get; set; }
        public string serie { get; set; }
        public string modelo { get; set; }
        public string cfop_nf { get; set; }
        public string desc_cfop { get; set; }
        public string nat_operacao { get; set; }
        public string indpag { get; set; }
        public string ind_pres { get; set; }
        public string id_dest { get; set; }
        public string tpemis { get; set; }
        public string tpimp { get; set; }
        /// <summary>
        /// Sits after tpimp here but after modelo in classNFeCabecalho. Copying members by position
        /// instead of by name would therefore put values into the wrong properties.
        /// </summary>
        public string c_dv { get; set; }
        public string fin_nfe { get; set; }
        public string ind_final { get; set; }
        /// <summary>
        /// Has no counterpart in classNFeCabecalho, so any mapping to that class drops it.
        /// </summary>
        public string proc_emi { get; set; }
        public string ver_proc { get; set; }
        /// <summary>
        /// Both dates become DateTime in classNFeCabecalho. This class fixes no date format, so
        /// parsing depends on the format and culture the reading code chooses.
        /// </summary>
        public string data_emissao { get; set; }
        public string data_saida { get; set; }
        public string emi_cnpj { get; set; }
        public string emi_xnome { get; set; }
        public string emi_xfantasia { get; set; }
        public string emi_logradouro { get; set; }
        public string emi_num { get; set; }
        public string emi_complemento { get; set; }
        public string emi_bairro { get; set; }
        public string emi_ibge { get; set; }
        public string emi_cidade { get; set; }
        public string emi_uf { get; set; }
        public string emi_cep { get; set; }
        public string emi_idpais { get; set; }
        public string emi_xpais { get; set; }
        public string emi_fone { get; set; }
        public string emi_email { get; set; }
        public string emi_ie { get; set; }
        public string emi_iest { get; set; }
        public string emi_im { get; set; }
        public string emi_crt { get; set; }
        public string emi_cnae { get; set; }
        public string id_destinatario { get; set; }
        public string dest_razao_social { get; set; }
        public string dest_nome_fantasia { get; set; }
        public string dest_cnpj_cpf { get; set; }
        public string dest_ie { get; set; }
        public string dest_im { get; set; }
        public string dest_logradouro { get; set; }
        public string dest_numero { get; set; }
        public string dest_complemento { get; set; }
        public string dest_bairro { get; set; }
        public string dest_cep { get; set; }
        public string dest_uf { get; set; }
        public string dest_ibge { get; set; }
        public string dest_cidade { get; set; }
        public string dest_cpais { get; set; }
        public string dest_xpais { get; set; }
        public string dest_fone { get; set; }
        public string dest_email { get; set; }
        public string ind_ie_dest { get; set; }
        /// <summary>
        /// Each tot_ string becomes a decimal, and the result depends on culture.
        /// decimal.Parse("1,5", CultureInfo.InvariantCulture) yields 15, because the comma is read
        /// as a group separator, while a culture that uses a comma for decimals yields 1.5.
        /// </summary>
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
        public string tot_vicms_ufdest { get; set; }
        public string tot_vicms_ufremet { get; set; }
        public string transp_id { get; set; }
        public string transp_modfrete { get; set; }
        public string transp_cnpj { get; set; }
        public string transp_xname { get; set; }
        public string transp_ie { get; set; }
        public string transp_ender { get; set; }
        public string transp_xmun { get; set; }
        public string transp_uf { get; set; }
        public string transp_placa { get; set; }
        public string transp_placa_uf { get; set; }
        public string transp_rntc { get; set; }
        /// <summary>
        /// transp_qvol maps to an int. transp_pesol and transp_pesob map to decimal and follow the
        /// same culture rule as the tot_ amounts.
        /// </summary>
        public string transp_qvol { get; set; }
        public string transp_especie { get; set; }
        public string transp_pesol { get; set; }
        public string transp_pesob { get; set; }
        public string cobr_nfat { get; set; }
        public string cobr_vorig { get; set; }
        public string cobr_vdesc { get; set; }
        public string cobr_vliq { get; set; }
        /// <summary>
        /// status maps straight to a string, so it needs no conversion. The img member that follows
        /// status in classNFeCabecalho has no source here.
        /// </summary>
        public string status { get; set; }
        public string tot_vfcp_ufdest { get; set; }
        public string tipo_pis { get; set; }
        public string infcpl { get; set; }
        public string tipo_cadastro { get; set; }
        public string infadfisco { get; set; }
        public string nprot { get; set; }
        public string id_lote { get; set; }
        public string canc_nseqevento { get; set; }
        public string carta_nseqevento { get; set; }
        public string xjust { get; set; }
        public string dhrecbto { get; set; }
        /// <summary>
        /// npot_cancelamento and dhrecbto_cancelamento have no members in classNFeCabecalho.
        /// </summary>
        public string npot_cancelamento { get; set; }
        public string dhrecbto_cancelamento { get; set; }
        /// <summary>
        /// Declared near the end here, while classNFeCabecalho places ref_nfe right after fin_nfe.
        /// </summary>
        public string ref_nfe { get; set; }
        public string carta_correcao { get; set; }
        /// <summary>
        /// Has no counterpart in classNFeCabecalho.
        /// </summary>
        public string id_usuario { get; set; }
        public string id_csc { get; set; }
        public string csc_token { get; set; }
        public string vtroco { get; set; }
        /// <summary>
        /// qrcode and pdv_nome_cliente have no counterpart in classNFeCabecalho.
        /// </summary>
        public string qrcode { get; set; }
        public string pdv_nome_cliente { get; set; }
        /// <summary>
        /// num_nfce must fit a uint, while serie_nfce, id_representante and comissao map to int,
        /// int and decimal.
        /// </summary>
        public string num_nfce { get; set; }
        public string serie_nfce { get; set; }
        public string id_representante { get; set; }
        public string comissao { get; set; }
        public string pdv_tipo { get; set; }
        public string obs_duplicata { get; set; }
        /// <summary>
        /// Maps to the bool num_reserv, so the text has to be a form the chosen bool parser
        /// accepts.
        /// </summary>
        public string num_reserv { get; set; }
    }
}
