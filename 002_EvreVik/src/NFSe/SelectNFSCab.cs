/*
 * Reads header rows from the PostgreSQL table nfs_cabecalho into an observable collection of
 * classListNFSCab objects, and returns the table's highest id. ListaNFSeCab works in one of two
 * modes. It either runs four status-filtered queries in turn and appends all their rows to one
 * list, or, when the search mode is "ID", runs one query for a single id. For each row, the
 * nullable columns are first copied into locals with fallback values, then passed along with the
 * directly read columns into the classListNFSCab constructor. Both methods open and dispose their
 * own connection and show exceptions in a message box instead of throwing.
 */
using Npgsql;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace EvreVik.NFSe
{
    /// <summary>
    /// Holds the last loaded header list and gives the two read operations on nfs_cabecalho;
    /// neither method depends on the other.
    /// </summary>
    public class SelectNFSCab
    {
        /// <summary>
        /// Set to a new collection on every ListaNFSeCab call once the connection opens, and also
        /// returned by that call, so it always reflects the most recent successful or partial load.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<classListNFSCab> ListNFSeCab { get; set; }

        /// <summary>
        /// StrCnn is the Npgsql connection string; Pesquisa selects the mode ("ID" for a single
        /// record, anything else for the grouped status listing); Parametro is the id text, used
        /// only in "ID" mode.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<classListNFSCab> ListaNFSeCab(string StrCnn, string Pesquisa, string Parametro)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    conn.Open();

                    // Created after the connection opens, so a failed Open leaves the property
                    // holding whatever an earlier call stored.
                    ListNFSeCab = new System.Collections.ObjectModel.ObservableCollection<classListNFSCab>();
                    string strconsult = "SELECT * from nfs_cabecalho where status = 'D' order by id desc";
                    // Each pass appends to the same list, so rows come out grouped by status in
                    // pass order E, D, T, C; for example 2 rows with status E, none with D and 1
                    // with T give the order E, E, T.
                    for (int i = 0; i < 4; i++)
                    {

                        // The comparison is case-sensitive, so "id" or an empty string runs the
                        // status listing; a null Pesquisa throws here, is caught below, and the
                        // method returns the empty list just created.
                        if (!Pesquisa.Equals("ID"))
                        {
                            if (i == 0) { strconsult = "SELECT * from nfs_cabecalho where status = 'E' order by manter_no_topo, nnfs_e desc"; }
                            if (i == 1) { strconsult = "SELECT * from nfs_cabecalho where status = 'D' order by nnfs_e desc"; }
                            if (i == 2) { strconsult = "SELECT * from nfs_cabecalho where status = 'T' order by manter_no_topo, nnfs_e desc"; }
                            if (i == 3) { strconsult = "SELECT * from nfs_cabecalho where status = 'C' order by manter_no_topo, nnfs_e desc"; }
                        }
                        else
                        {
                            // Forces a single pass: after this body the loop's i++ makes i 5,
                            // which fails i < 4.
                            i = 4;
                            // The id is sent as a text parameter and converted to integer inside
                            // the SQL, so a value that is not a whole number fails on the server
                            // and lands in the catch block.
                            strconsult = "SELECT * from nfs_cabecalho where id = CAST(@id AS integer) order by manter_no_topo";

                        }

                        using (NpgsqlCommand command = new NpgsqlCommand(strconsult, conn))
                        {
                            // Only the ID query contains the @id placeholder, so the parameter is
                            // added only in that mode; a null Parametro is sent as an empty
                            // string.
                            if (Pesquisa.Equals("ID")) { command.Parameters.AddWithValue("@id", Parametro ?? ""); }
                            using (NpgsqlDataReader dr = command.ExecuteReader(CommandBehavior.Default))
                            {

                                if (dr.HasRows)
                                {

                                    while (dr.Read())
                                    {
                                       
                                        // Declared inside the read loop, so every row starts from
                                        // these defaults and a NULL column never inherits the
                                        // previous row's value; mes starts as "C" and
                                        // manter_obs_topo as "Z".
                                        uint nnfse = 0; int motcancnfse = 0, notasubnfse = 0, rpsnfse = 0, tipocadastronfse = 0, manter_no_topo = 0,regimetribemi = 0, desteid=0, transpid=0, transpcmun=0, lotenfse = 0, ibptax=0, trans_cmunnfse = 0; decimal vserv = 0, vredbccivil = 0, vdesc = 0, vtnf = 0, vtliq = 0, totalaproxtrib=0, vreduIR = 0, vreduPisPaSep = 0, vreduCofins = 0, vreduCSLL = 0, vreduINSS = 0, vtliqfaturas = 0, vbciss = 0, viss = 0, vbcstiss=0, vstiss=0; System.DateTime dhcanfse = default(System.DateTime), honorariosnfse = default(System.DateTime); string refnfenfse = "", obscanfse = "", refnferps = "", serierpsnfse = "", emi_cnpjnfse = "", emi_xnomenfse = "", emi_xfantnfse = "", emi_imnfse = "", emi_xemailnfse = "", emi_xsitenfse = "", emi_xlgrnfse = "", emi_nronfse = "", emi_xcplnfse = "", emi_xbairronfse = "", emi_cmunnfse = "", emi_xmunnfse = "", emi_ufnfse = "", emi_cepnfse = "", emi_cpaisnfse = "", emi_xpaisnfse = "", emi_fone1nfse = "", emi_fone2nfse = "", emi_xfonenfse = "", emi_ienfse = "", dest_idnfse = "", dest_cnpjnfse = "", dest_xnomenfse = "", dest_xemailnfse = "", dest_ienfse = "", dest_imcpfnfse = "", dest_imenfse = "", dest_fonenfse= "", dest_fone2nfse= "", dest_xlgrnfse = "", dest_nronfse = "", dest_xcplnfse = "", dest_xbairronfse = "", dest_cmunnfse = "", dest_xmunnfse = "", dest_ufnfse = "", dest_pais_nomenfse = "", dest_paisnfse = "", dest_cepnfse= "", trans_cnpjnfse = "", trans_cpfnfse = "", trans_xnomenfse = "", trans_xinsc_estnfse = "", trans_xplacanfse = "", trans_ufnfse = "", trans_xendnfse = "", trans_xmunnfse = "", trans_cpaisnfse = "", trans_xpaisnfse = "", infadiclnfse = "", infadiclnfse1 = "", infadicesnfse = "", infadicesnfse1 = "", infadicatnfse = "", infadicatnfse1 = "", manter_obs_topo = "Z", mes = "C", obs_dupl = "";
                                        // No else branch: a NULL number keeps 0. The int is cast
                                        // to an unsigned value, so 1234 stays 1234.
                                        if (!dr.IsDBNull(dr.GetOrdinal("nnfs_e"))) nnfse = (UInt32)dr.GetInt32(dr.GetOrdinal("nnfs_e"));
                                        if (!dr.IsDBNull(dr.GetOrdinal("serie"))) { refnfenfse = dr.GetString(dr.GetOrdinal("serie")); } else { refnfenfse = ""; }
                                        // A NULL date becomes DateTime.MinValue (default), which
                                        // consumers of the list have to read as "no date".
                                        if (!dr.IsDBNull(dr.GetOrdinal("datacanc"))) { dhcanfse = dr.GetDateTime(dr.GetOrdinal("datacanc")); } else { dhcanfse = default(System.DateTime); }
                                        if (!dr.IsDBNull(dr.GetOrdinal("dataemissaorpspapel"))) { honorariosnfse = dr.GetDateTime(dr.GetOrdinal("dataemissaorpspapel")); } else { honorariosnfse = default(System.DateTime); }
                                        if (!dr.IsDBNull(dr.GetOrdinal("refnf"))) { refnferps = dr.GetString(dr.GetOrdinal("refnf")); } else { refnferps = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("motcanc"))) { motcancnfse = dr.GetInt16(dr.GetOrdinal("motcanc")); } else { motcancnfse = 0; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("notasub"))) { notasubnfse = dr.GetInt16(dr.GetOrdinal("notasub")); } else { notasubnfse = 0; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("rps"))) { rpsnfse = dr.GetInt16(dr.GetOrdinal("rps")); } else { rpsnfse = 0; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("serierps"))) { serierpsnfse = dr.GetString(dr.GetOrdinal("serierps")); } else { serierpsnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("emi_xfant"))) { emi_xfantnfse = dr.GetString(dr.GetOrdinal("emi_xfant")); } else { emi_xfantnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("emi_im"))) { emi_imnfse = dr.GetString(dr.GetOrdinal("emi_im")); } else { emi_imnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("emi_xemail"))) { emi_xemailnfse = dr.GetString(dr.GetOrdinal("emi_xemail")); } else { emi_xemailnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("emi_xsite"))) { emi_xsitenfse = dr.GetString(dr.GetOrdinal("emi_xsite")); } else { emi_xsitenfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("emi_xcpl"))) { emi_xcplnfse = dr.GetString(dr.GetOrdinal("emi_xcpl")); } else { emi_xcplnfse = ""; }
                                        // A missing street number falls back to "SN" rather than
                                        // an empty string; dest_nro below does the same.
                                        if (!dr.IsDBNull(dr.GetOrdinal("emi_nro"))) { emi_nronfse = dr.GetString(dr.GetOrdinal("emi_nro")); } else { emi_nronfse = "SN"; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("emi_xbairro"))) { emi_xbairronfse = dr.GetString(dr.GetOrdinal("emi_xbairro")); } else { emi_xbairronfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("emi_cep"))) { emi_cepnfse = dr.GetString(dr.GetOrdinal("emi_cep")); } else { emi_cepnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("emi_fone2"))) { emi_fone2nfse = dr.GetString(dr.GetOrdinal("emi_fone2")); } else { emi_fone2nfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("emi_ie"))) { emi_ienfse = dr.GetString(dr.GetOrdinal("emi_ie")); } else { emi_ienfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("emi_regimetrib"))) { regimetribemi = dr.GetInt16(dr.GetOrdinal("emi_regimetrib")); } else { regimetribemi = 0; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("dest_xemail"))) { dest_xemailnfse = dr.GetString(dr.GetOrdinal("dest_xemail")); } else { dest_xemailnfse = ""; }
                                        // The dest_ie, dest_im and dest_ime columns are copied
                                        // into the locals in the mapping shown here and passed to
                                        // the constructor in that order, so changing one line
                                        // means checking the matching constructor argument.
                                        if (!dr.IsDBNull(dr.GetOrdinal("dest_ie"))) { dest_imcpfnfse = dr.GetString(dr.GetOrdinal("dest_ie")); } else { dest_imcpfnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("dest_im"))) { dest_imenfse = dr.GetString(dr.GetOrdinal("dest_im")); } else { dest_imenfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("dest_ime"))) { dest_ienfse = dr.GetString(dr.GetOrdinal("dest_ime")); } else { dest_ienfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("dest_fone"))) { dest_fonenfse = dr.GetString(dr.GetOrdinal("dest_fone")); } else { dest_fonenfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("dest_fone2"))) { dest_fone2nfse = dr.GetString(dr.GetOrdinal("dest_fone2")); } else { dest_fone2nfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("dest_nro"))) { dest_nronfse = dr.GetString(dr.GetOrdinal("dest_nro")); } else { dest_nronfse = "SN"; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("dest_xcpl"))) { dest_xcplnfse = dr.GetString(dr.GetOrdinal("dest_xcpl")); } else { dest_xcplnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("dest_xbairro"))) { dest_xbairronfse = dr.GetString(dr.GetOrdinal("dest_xbairro")); } else { dest_xbairronfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("dest_cep"))) { dest_cepnfse = dr.GetString(dr.GetOrdinal("dest_cep")); } else { dest_cepnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("dest_xpais"))) { dest_paisnfse = dr.GetString(dr.GetOrdinal("dest_xpais")); } else { dest_paisnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("trans_xnome"))) { trans_xnomenfse = dr.GetString(dr.GetOrdinal("trans_xnome")); } else { trans_xnomenfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("trans_cnpj"))) { trans_cnpjnfse = dr.GetString(dr.GetOrdinal("trans_cnpj")); } else { trans_cnpjnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("trans_xinsc_est"))) { trans_xinsc_estnfse = dr.GetString(dr.GetOrdinal("trans_xinsc_est")); } else { trans_xinsc_estnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("trans_xplaca"))) { trans_xplacanfse = dr.GetString(dr.GetOrdinal("trans_xplaca")); } else { trans_xplacanfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("trans_xend"))) { trans_xendnfse = dr.GetString(dr.GetOrdinal("trans_xend")); } else { trans_xendnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("trans_cmun"))) { trans_cmunnfse = dr.GetInt32(dr.GetOrdinal("trans_cmun")); } else { trans_cmunnfse = 0; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("trans_xmun"))) { trans_xmunnfse = dr.GetString(dr.GetOrdinal("trans_xmun")); } else { trans_xmunnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("trans_uf"))) { trans_ufnfse = dr.GetString(dr.GetOrdinal("trans_uf")); } else { trans_ufnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("trans_xpais"))) { trans_xpaisnfse = dr.GetString(dr.GetOrdinal("trans_xpais")); } else { trans_xpaisnfse = ""; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("trans_vtipofrete"))) { tipocadastronfse = dr.GetInt16(dr.GetOrdinal("trans_vtipofrete")); } else { tipocadastronfse = 0; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("infadic"))) { infadiclnfse = dr.GetString(dr.GetOrdinal("infadic")); } else { infadiclnfse = ""; }
                                        // Unlike the neighbouring reads there is no else, so a
                                        // NULL tipo_cadastro keeps the "C" set in the declaration.
                                        if (!dr.IsDBNull(dr.GetOrdinal("tipo_cadastro"))) { mes = dr.GetString(dr.GetOrdinal("tipo_cadastro")); }
                                        if (!dr.IsDBNull(dr.GetOrdinal("transp_id"))) { transpcmun = dr.GetInt32(dr.GetOrdinal("transp_id")); } else { transpcmun = 0; }
                                        // The column is read as text and NULL is replaced with
                                        // "Z"; in the SQL above, PostgreSQL's ascending ORDER BY
                                        // places NULL manter_no_topo rows after non-null ones
                                        // within the E, T and C groups.
                                        if (!dr.IsDBNull(dr.GetOrdinal("manter_no_topo"))) { manter_obs_topo = dr.GetString(dr.GetOrdinal("manter_no_topo")); } else { manter_obs_topo = "Z"; }
                                        if (!dr.IsDBNull(dr.GetOrdinal("obs_duplicata"))) { obs_dupl = dr.GetString(dr.GetOrdinal("obs_duplicata")); } else { obs_dupl = ""; }

                                      // Columns read directly in this call (id, cnfs_e, demi,
                                      // hemi, emi_cnpj, the monetary totals and others) have no
                                      // NULL check. A NULL or type mismatch throws, which jumps to
                                      // the catch block and leaves earlier rows in the list.
                                      // Arguments are positional, so their order must match the
                                      // classListNFSCab constructor exactly.
                                      ListNFSeCab.Add(new classListNFSCab(dr.GetInt16(dr.GetOrdinal("id")), dr.GetString(dr.GetOrdinal("cnfs_e")), dr.GetInt16(dr.GetOrdinal("mod")), refnfenfse, nnfse, dr.GetDateTime(dr.GetOrdinal("demi")), dr.GetTimeSpan(dr.GetOrdinal("hemi")),
                                               dr.GetInt16(dr.GetOrdinal("tpnf")), refnferps, dr.GetInt16(dr.GetOrdinal("tpimp")), dr.GetString(dr.GetOrdinal("tpemis")), dr.GetString(dr.GetOrdinal("cancelada")), motcancnfse, dhcanfse, notasubnfse, dr.GetInt16(dr.GetOrdinal("canhoto")),
                                               dr.GetInt16(dr.GetOrdinal("ambienteemi")), dr.GetInt16(dr.GetOrdinal("formaemi")), dr.GetInt16(dr.GetOrdinal("empreitadaglobal")), rpsnfse, serierpsnfse, honorariosnfse, dr.GetString(dr.GetOrdinal("emi_cnpj")), dr.GetString(dr.GetOrdinal("emi_xnome")), emi_xfantnfse, emi_imnfse, emi_xemailnfse,
                                               emi_xsitenfse, dr.GetString(dr.GetOrdinal("emi_xlgr")), emi_nronfse, emi_xcplnfse, emi_xbairronfse, dr.GetInt32(dr.GetOrdinal("emi_cmun")), dr.GetString(dr.GetOrdinal("emi_xmun")), dr.GetString(dr.GetOrdinal("emi_uf")), emi_cepnfse, dr.GetString(dr.GetOrdinal("emi_cpais")),
                                               dr.GetString(dr.GetOrdinal("emi_xpais")), dr.GetString(dr.GetOrdinal("emi_fone")), emi_fone2nfse, emi_ienfse, regimetribemi, dr.GetInt32(dr.GetOrdinal("dest_id")), dr.GetString(dr.GetOrdinal("dest_cnpj")), dr.GetString(dr.GetOrdinal("dest_xnome")), dest_xemailnfse, dest_imcpfnfse,
                                               dest_imenfse, dest_ienfse, dest_fonenfse, dest_fone2nfse, dr.GetString(dr.GetOrdinal("dest_xlgr")), dest_nronfse, dest_xcplnfse, dest_xbairronfse, dr.GetInt32(dr.GetOrdinal("dest_cmun")), dr.GetString(dr.GetOrdinal("dest_xmun")), dr.GetString(dr.GetOrdinal("dest_uf")),
                                               dest_cepnfse, dr.GetString(dr.GetOrdinal("dest_cpais")), dest_paisnfse, transpcmun, trans_xnomenfse, trans_cnpjnfse, trans_xinsc_estnfse, trans_xplacanfse, trans_xendnfse, trans_cmunnfse,
                                               trans_xmunnfse, trans_ufnfse, dr.GetString(dr.GetOrdinal("trans_cpais")), trans_xpaisnfse, tipocadastronfse, dr.GetDecimal(dr.GetOrdinal("vserv")), dr.GetDecimal(dr.GetOrdinal("vredbccivil")), dr.GetDecimal(dr.GetOrdinal("vdesc")), dr.GetDecimal(dr.GetOrdinal("vtnf")),
                                               dr.GetDecimal(dr.GetOrdinal("vtliq")), dr.GetDecimal(dr.GetOrdinal("totalaproxtrib")), dr.GetDecimal(dr.GetOrdinal("vret_ir")), dr.GetDecimal(dr.GetOrdinal("vret_pispasep")), dr.GetDecimal(dr.GetOrdinal("vret_cofins")), dr.GetDecimal(dr.GetOrdinal("vret_csll")), dr.GetDecimal(dr.GetOrdinal("vret_inss")),
                                               dr.GetDecimal(dr.GetOrdinal("vtliqfaturas")), dr.GetDecimal(dr.GetOrdinal("vbciss")), dr.GetDecimal(dr.GetOrdinal("viss")), dr.GetDecimal(dr.GetOrdinal("vbcstiss")), dr.GetDecimal(dr.GetOrdinal("vstiss")), dr.GetInt32(dr.GetOrdinal("infadiclt")), infadiclnfse, dr.GetString(dr.GetOrdinal("infadices")),
                                               dr.GetInt16(dr.GetOrdinal("infadicat")), dr.GetString(dr.GetOrdinal("status")), mes, dr.GetInt32(dr.GetOrdinal("clote")), manter_obs_topo, obs_dupl));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure is shown with the full exception text under the same "SSL
                    // Info" title, whatever its cause, and also written to the console; nothing is
                    // rethrown, so the caller only sees the list as it stood when the error hit.
                    MessageBox.Show(ex.ToString(), "SSL Info");
                    System.Console.WriteLine(ex.ToString());
                }
            }
            // Returns the property rather than a local. If Open failed before the list was
            // created, this is the previous call's list, or null on a fresh instance.
            return ListNFSeCab;
        }
        /// <summary>
        /// Returns the largest id in nfs_cabecalho, or 0 both when the table is empty and when any
        /// error occurs.
        /// </summary>
        public int SelectMaxID(string StrCnn)
        {
            int maximocod = 0;
            using (NpgsqlConnection conn = new NpgsqlConnection(StrCnn))
            {
                try
                {
               
                    conn.Open();

                    // An aggregate without GROUP BY always yields exactly one row, whose id is
                    // NULL when the table has no rows.
                    NpgsqlCommand command = new NpgsqlCommand("SELECT max(id) as id from nfs_cabecalho", conn);
                    NpgsqlDataReader dr = command.ExecuteReader(CommandBehavior.Default);

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            // The NULL check covers the empty-table case, where maximocod stays at
                            // its initial 0; the loop runs once for the single aggregate row.
                            if (!dr.IsDBNull(dr.GetOrdinal("id"))) maximocod = dr.GetInt16(dr.GetOrdinal("id"));
                        }
                    }
                }
                catch (Exception ex)
                {

                    // Same reporting as ListaNFSeCab: a message box with the full exception text,
                    // a console copy, and no rethrow.
                    MessageBox.Show(ex.ToString(), "SSL Info");
                    System.Console.WriteLine(ex.ToString());
                    // Resets the result so a failure is reported as 0, the same value an empty
                    // table gives.
                    maximocod = 0;
                }
            }
            // The connection is closed by the using block before the value is returned.
            return maximocod;
        }
    }
} 
