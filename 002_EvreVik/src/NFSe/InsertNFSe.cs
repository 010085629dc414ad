/*
 * Creates a service invoice in PostgreSQL from an order and its lines, in three steps that callers
 * run in order. InsertCab writes one nfs_cabecalho row and returns its id. Its emitter, recipient
 * and carrier columns come from client/supplier lookups, and its money columns are zero.
 * InsertServicos then writes nfs_servicos rows for that id, one per service code of each order
 * line, numbering them across calls. RecalculaTotais last copies the totals that a select returns
 * for the id back onto the header. Failures are reported to the console, by e-mail and in a
 * message box, and surface as 0, false or nothing.
 */
using EvreVik.Enumeradores;
using EvreVik.ViewModel;
using EvreVik.Selects;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.NFSe
{
    /// <summary>
    /// Each instance keeps its select helpers as fields, and their result lists are reloaded by
    /// each lookup. Between InsertServicos and InsertItem, s_CodigosServ.ListCodigosServicos must
    /// still hold the list the last InsertItem loaded, so the counter in InsertServicos can advance
    /// correctly.
    /// </summary>
    public class InsertNFSe
    {
        App app = Application.Current as App;

        /// <summary>
        /// Two instances of the same select class, so the emitter list and the recipient/carrier
        /// list stay apart. s_clifor is loaded first for the recipient and then reloaded for the
        /// carrier, after the recipient loop has finished with it.
        /// </summary>
        SelectsClifor s_MeuCad = new SelectsClifor();
        SelectsClifor s_clifor = new SelectsClifor();
        /// <summary>
        /// Both are reused for the emitter and then for the recipient, and each
        /// ListaFone/ListaEmail call replaces the list read afterwards.
        /// </summary>
        SelectFone s_Fone = new SelectFone();
        SelectEmail s_Email = new SelectEmail();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Used only in the catch blocks, to send the exception text along with a label naming the
        /// method.
        /// </summary>
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Holds the service codes loaded by the latest InsertItem call. InsertServicos reads its
        /// count after each call to know how many nitem numbers were used.
        /// </summary>
        SelectCodigosServicos s_CodigosServ = new SelectCodigosServicos();
        SelectCentral_Imposto s_CentralImposto = new SelectCentral_Imposto();
        SelectNFSCab s_NfSeCab = new SelectNFSCab();
        /// <summary>
        /// RecalculaTotais reads the per-invoice totals through this select.
        /// </summary>
        SelectNFS_Servicos s_NFSeServico = new SelectNFS_Servicos();

        /// <summary>
        /// Returns the id of the new header row, or 0 when anything fails, because both catch paths
        /// fall through to the final return 0. Every named parameter in INSERT must be added before
        /// ExecuteScalar. Most are added inside the lookup loops below, so each lookup has to yield
        /// a row for its group of parameters to exist.
        /// </summary>
        public async Task<int> InsertCab(classOrcamentoPedido item)
        {
            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();

                    // Every @name here needs a matching parameter added before ExecuteScalar.
                    // The parameters are added in a different order, which is fine because Npgsql
                    // binds them by name.
                    string INSERT = "insert into nfs_cabecalho (cnfs_e, mod, demi, hemi, tpnf, refnf, tpimp, tpemis, cancelada, motcanc, datacanc, notasub, canhoto, ambienteemi, formaemi, empreitadaglobal, rps, serierps, dataemissaorpspapel, emi_cnpj, emi_xnome, emi_xfant, emi_im, emi_xemail, emi_xsite, emi_xlgr, emi_nro, emi_xcpl, emi_xbairro, emi_cmun, emi_xmun, emi_uf, emi_cep, emi_cpais, emi_xpais, emi_fone, emi_fone2, emi_ie, emi_regimetrib, dest_cnpj, dest_xnome, dest_xemail, dest_ie, dest_im, dest_ime, dest_fone, dest_fone2, dest_xlgr, dest_nro, dest_xcpl, dest_xbairro, dest_cmun, dest_xmun, dest_uf, dest_cep, dest_cpais, dest_xpais, trans_xnome, trans_cnpj, trans_xinsc_est, trans_xplaca, trans_xend, trans_cmun, trans_xmun, trans_uf, trans_cpais, trans_xpais, trans_vtipofrete, vserv, vredbccivil, vdesc, vtnf, vtliq, totalaproxtrib, vret_ir, vret_pispasep, vret_cofins, vret_csll, vret_inss, vtliqfaturas, vbciss, viss, vbcstiss, vstiss, infadiclt, infadic, infadices, infadicat, status, dest_id, tipo_cadastro, transp_id, obs_duplicata) values (@cnfs_e, @mod, @demi, @hemi, @tpnf, @refnf, @tpimp, @tpemis, @cancelada, @motcanc, @datacanc, @notasub, @canhoto, @ambienteemi, @formaemi, @empreitadaglobal, @rps, @serierps, @dataemissaorpspapel, @emi_cnpj," +
                                    //Remitente
                                    "@emi_xnome, @emi_xfant, @emi_im, @emi_xemail, @emi_xsite, @emi_xlgr, @emi_nro, @emi_xcpl, @emi_xbairro, @emi_cmun, @emi_xmun, @emi_uf, @emi_cep, @emi_cpais, @emi_xpais, @emi_fone, @emi_fone2, @emi_ie, @emi_regimetrib," +

                                    " @dest_cnpj, @dest_xnome, @dest_xemail, @dest_ie, @dest_im, @dest_ime, @dest_fone, @dest_fone2, @dest_xlgr, @dest_nro, @dest_xcpl, @dest_xbairro, @dest_cmun, @dest_xmun, @dest_uf, @dest_cep, @dest_cpais, @dest_xpais," +

                                    " @trans_xnome, @trans_cnpj, @trans_xinsc_est, @trans_xplaca, @trans_xend, @trans_cmun, @trans_xmun, @trans_uf, @trans_cpais, @trans_xpais, @trans_vtipofrete, @vserv, @vredbccivil, @vdesc, @vtnf, @vtliq, @totalaproxtrib, @vret_ir, @vret_pispasep, @vret_cofins, @vret_csll, @vret_inss, @vtliqfaturas, @vbciss, @viss, @vbcstiss, @vstiss, @infadiclt," +
                                        "@infadic, @infadices, @infadicat, @status, @dest_id, @tipo_cadastro, @transp_id, @obs_duplicata) returning id; ";
                   
                    using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        #region Parametros Emitente..
                        // The client/supplier rows selected with "M" provide the emitter. Each row
                        // of the result binds the whole emitter group of parameters.
                        await s_MeuCad.ListaClifor(SharedVariables.apps.StrConn, "M", "SEM_BUSCA", "");
                        foreach (var c in s_MeuCad.ListClifor)
                        {
                            // The emitter's city code is kept in shared application state, where
                            // it is bound as emi_cmun and reused for infadiclt near the end of
                            // this method.
                            SharedVariables.apps.emi_cmun = c.codcidade;
                            pgCom.Parameters.AddWithValue("cnfs_e", Aux.cNF());
                            pgCom.Parameters.AddWithValue("mod", 98);
                            // demi and hemi are both bound from DateTime.Now, and each call reads
                            // the clock separately.
                            pgCom.Parameters.AddWithValue("demi", DateTime.Now);
                            pgCom.Parameters.AddWithValue("hemi", DateTime.Now);
                            pgCom.Parameters.AddWithValue("tpnf", 1);
                            // DBNull.Value is used for absent values so that Npgsql sends SQL NULL
                            // for these columns.
                            pgCom.Parameters.AddWithValue("refnf", DBNull.Value);
                            pgCom.Parameters.AddWithValue("tpimp", 1);
                            pgCom.Parameters.AddWithValue("tpemis", "N");
                            pgCom.Parameters.AddWithValue("cancelada", 'N');
                            pgCom.Parameters.AddWithValue("motcanc", DBNull.Value);
                            pgCom.Parameters.AddWithValue("datacanc", DBNull.Value);
                            pgCom.Parameters.AddWithValue("notasub", DBNull.Value);
                            pgCom.Parameters.AddWithValue("canhoto", 0);
                            pgCom.Parameters.AddWithValue("ambienteemi", 1);
                            pgCom.Parameters.AddWithValue("formaemi", 2);
                            pgCom.Parameters.AddWithValue("empreitadaglobal", 2);
                            pgCom.Parameters.AddWithValue("rps", DBNull.Value);
                            pgCom.Parameters.AddWithValue("serierps", DBNull.Value);
                            pgCom.Parameters.AddWithValue("dataemissaorpspapel", DBNull.Value);
                            pgCom.Parameters.AddWithValue("emi_cnpj", c.cnpj_cpf);
                            pgCom.Parameters.AddWithValue("emi_xnome", c.razaosocial);
                            pgCom.Parameters.AddWithValue("emi_xfant", c.nomefantasia);
                            pgCom.Parameters.AddWithValue("emi_im", c.inscricao_municipal);


                            #region emi_email..
                            // Only the first e-mail of the emitter is considered. If that entry is
                            // not flagged for invoices, the loop stops and the column becomes
                            // NULL.
                            await s_Email.ListaEmail(SharedVariables.apps.StrConn, c.id_clifor);

                           
                            string emi_xemail = "";
                            foreach (var f in s_Email.ListEmail)
                            {
                                if (f.email_nfe == false)
                                    break;

                                emi_xemail = f.email;
                                break;
                            }

                            // An empty address is stored as NULL, not as an empty string.
                            if (string.IsNullOrEmpty(emi_xemail))
                                pgCom.Parameters.AddWithValue("emi_xemail", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("emi_xemail", emi_xemail);
                            #endregion


                            // The same empty-to-NULL rule applies to the web site.
                            if (string.IsNullOrEmpty(c.www))
                                pgCom.Parameters.AddWithValue("emi_xsite", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("emi_xsite", c.www);

                            pgCom.Parameters.AddWithValue("emi_xlgr", c.logradouro);
                            pgCom.Parameters.AddWithValue("emi_nro", c.numero);
                            pgCom.Parameters.AddWithValue("emi_xcpl", c.complemento);
                            pgCom.Parameters.AddWithValue("emi_xbairro", c.bairro);
                            pgCom.Parameters.AddWithValue("emi_cmun", SharedVariables.apps.emi_cmun);
                            pgCom.Parameters.AddWithValue("emi_xmun", c.cidade);

                           
                            pgCom.Parameters.AddWithValue("emi_uf", c.uf);
                            pgCom.Parameters.AddWithValue("emi_cep", c.cep);
                            // Country code and name are fixed values here, and the recipient and
                            // carrier get the same two values.
                            pgCom.Parameters.AddWithValue("emi_cpais", 1058);
                            pgCom.Parameters.AddWithValue("emi_xpais", "BRASIL");


                            #region emifone..                     
                             // Only the first phone returned is used, as the area code followed by
                             // the number with dots, dashes and spaces removed. For example, "11"
                             // and "9 8765-4321" give "11987654321".
                             await s_Fone.ListaFone(SharedVariables.apps.StrConn, c.id_clifor, -1);                 

                            foreach (var f in s_Fone.ListFone)
                            {
                                pgCom.Parameters.AddWithValue("emi_fone", f.ddd+f.numerofone.Replace(".", "").Replace("-", "").Replace(" ", ""));
                                break;
                            }
                            // When the phone list is empty the loop adds nothing, so NULL is bound
                            // here to keep the named parameter present.
                            if (!pgCom.Parameters.Contains("emi_fone"))
                                pgCom.Parameters.AddWithValue("emi_fone", DBNull.Value);
                            #endregion

                           
                            pgCom.Parameters.AddWithValue("emi_fone2", DBNull.Value);

                            if (string.IsNullOrEmpty(c.inscricao_ci))
                                pgCom.Parameters.AddWithValue("emi_ie", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("emi_ie", c.inscricao_ci);
                            // The tax regime value is bound unchanged from the emitter record.
                            pgCom.Parameters.AddWithValue("emi_regimetrib", c.crt);

                        }
                        #endregion


                        #region Dados do destinatário do cliente
                       
                        // The recipient is the client of the order, found by id among all
                        // registration types.
                        await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "TODOS", "ID", item.id_clifor.ToString());
                        foreach (var c in s_clifor.ListClifor)
                        {                          
                            pgCom.Parameters.AddWithValue("dest_id", c.id_clifor);
                            pgCom.Parameters.AddWithValue("dest_cnpj", c.cnpj_cpf);
                            pgCom.Parameters.AddWithValue("dest_xnome", c.razaosocial);


                            #region destemail..
                            // The recipient's e-mail is looked up only when the order has an
                            // e-mail id above zero. As with the emitter, only the first entry
                            // counts, and only if it is flagged for invoices.
                            if (item.id_email > 0)
                            {
                                await s_Email.ListaEmail(SharedVariables.apps.StrConn, c.id_clifor);
                                

                                foreach (var f in s_Email.ListEmail)
                                {
                                    if (f.email_nfe == false)
                                        break;

                                    pgCom.Parameters.AddWithValue("dest_xemail", f.email);
                                    break;
                                }
                            }
                            // This covers three cases: no e-mail id on the order, an empty list,
                            // or an unflagged first entry. In each of them the parameter becomes
                            // NULL.
                            if (!pgCom.Parameters.Contains("dest_xemail"))
                                pgCom.Parameters.AddWithValue("dest_xemail", DBNull.Value);
                            #endregion
                            



                            // Blank state and municipal registrations are stored as NULL.
                            if (!string.IsNullOrEmpty(c.inscricao_ci))
                                pgCom.Parameters.AddWithValue("dest_ie", c.inscricao_ci);
                            else
                                pgCom.Parameters.AddWithValue("dest_ie", DBNull.Value);

                            if (!string.IsNullOrEmpty(c.inscricao_municipal))
                                pgCom.Parameters.AddWithValue("dest_im", c.inscricao_municipal);
                            else
                                pgCom.Parameters.AddWithValue("dest_im", DBNull.Value);

                            pgCom.Parameters.AddWithValue("dest_ime", DBNull.Value);


                            #region destfone
                            // The phone is built as for the emitter, from the first entry with
                            // separators removed, and an empty result becomes NULL.
                            string dest_fone = "";
                            await s_Fone.ListaFone(SharedVariables.apps.StrConn, c.id_clifor, -1);
                            

                            foreach (var f in s_Fone.ListFone)
                            {
                                dest_fone = f.ddd+f.numerofone.Replace(".", "").Replace("-", "").Replace(" ", "");
                                break;
                            }

                            if (!string.IsNullOrEmpty(dest_fone))
                                pgCom.Parameters.AddWithValue("dest_fone", dest_fone);
                            else
                                pgCom.Parameters.AddWithValue("dest_fone", DBNull.Value);

                            
                            #endregion




                           
                            pgCom.Parameters.AddWithValue("dest_fone2", DBNull.Value);
                            pgCom.Parameters.AddWithValue("dest_xlgr", c.logradouro);
                            pgCom.Parameters.AddWithValue("dest_nro", c.numero);
                            pgCom.Parameters.AddWithValue("dest_xcpl", c.complemento);
                            pgCom.Parameters.AddWithValue("dest_xbairro", c.bairro);

                            // The recipient's city code comes straight from its record, whereas
                            // the emitter's passes through SharedVariables first.
                            pgCom.Parameters.AddWithValue("dest_cmun", c.codcidade);
                            pgCom.Parameters.AddWithValue("dest_xmun",c.cidade);
                            pgCom.Parameters.AddWithValue("dest_uf", c.uf);
                            pgCom.Parameters.AddWithValue("dest_cep", c.cep);
                            pgCom.Parameters.AddWithValue("dest_cpais", 1058);
                            pgCom.Parameters.AddWithValue("dest_xpais", "BRASIL");

                        }
                        #endregion


                        #region Dados da transportadora
                        // An order with no carrier id gets NULL for every carrier column,
                        // including transp_id. The else branch fills the same nine parameters from
                        // the carrier's record.
                        if (item.id_transp == 0)
                        {
                            pgCom.Parameters.AddWithValue("transp_id", DBNull.Value);
                            pgCom.Parameters.AddWithValue("trans_xnome", DBNull.Value);
                            pgCom.Parameters.AddWithValue("trans_cnpj", DBNull.Value);
                            pgCom.Parameters.AddWithValue("trans_xinsc_est", DBNull.Value);
                            pgCom.Parameters.AddWithValue("trans_xplaca", DBNull.Value);
                            pgCom.Parameters.AddWithValue("trans_xend", DBNull.Value);
                            pgCom.Parameters.AddWithValue("trans_xmun", DBNull.Value);
                            pgCom.Parameters.AddWithValue("trans_uf", DBNull.Value);
                            pgCom.Parameters.AddWithValue("trans_cmun", DBNull.Value);
                        }
                        else
                        {
                            
                            // The carrier is looked up by id among the "T" registrations, reusing
                            // s_clifor now that the recipient loop is finished with it.
                            await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "T", "ID", item.id_transp.ToString());
                            foreach (var c in s_clifor.ListClifor)
                            {
                                pgCom.Parameters.AddWithValue("transp_id", c.id_clifor);
                                pgCom.Parameters.AddWithValue("trans_xnome", c.razaosocial);
                                pgCom.Parameters.AddWithValue("trans_cnpj", c.cnpj_cpf);
                                pgCom.Parameters.AddWithValue("trans_xinsc_est", c.inscricao_ci);
                                pgCom.Parameters.AddWithValue("trans_xplaca", c.placa_transp);
                                pgCom.Parameters.AddWithValue("trans_xend", c.logradouro);
                                pgCom.Parameters.AddWithValue("trans_xmun", c.cidade);
                                pgCom.Parameters.AddWithValue("trans_uf", c.uf);
                                pgCom.Parameters.AddWithValue("trans_cmun", c.codcidade);

                            }
                        }

                        #endregion



                       
                        // Country and freight type are added outside both branches, so they are
                        // present whether or not the order has a carrier.
                        pgCom.Parameters.AddWithValue("trans_cpais", 1058);
                        pgCom.Parameters.AddWithValue("trans_xpais", "BRASIL");
                        pgCom.Parameters.AddWithValue("trans_vtipofrete", item.tipo_frete);
                        // All money and tax totals start at zero. RecalculaTotais later overwrites
                        // most of them from the inserted service lines.
                        pgCom.Parameters.AddWithValue("vserv", 0);
                        pgCom.Parameters.AddWithValue("vredbccivil", 0);
                        pgCom.Parameters.AddWithValue("vdesc", 0);
                        pgCom.Parameters.AddWithValue("vtnf", 0);
                        pgCom.Parameters.AddWithValue("vtliq", 0);
                        pgCom.Parameters.AddWithValue("totalaproxtrib", 0);                      
                        pgCom.Parameters.AddWithValue("vret_ir", 0);
                        pgCom.Parameters.AddWithValue("vret_pispasep", 0);
                        pgCom.Parameters.AddWithValue("vret_cofins", 0);
                        pgCom.Parameters.AddWithValue("vret_csll", 0);
                        pgCom.Parameters.AddWithValue("vret_inss", 0);
                        pgCom.Parameters.AddWithValue("vtliqfaturas", 0);                      
                        pgCom.Parameters.AddWithValue("vbciss", 0);
                        pgCom.Parameters.AddWithValue("viss", 0);
                        pgCom.Parameters.AddWithValue("vbcstiss", 0);
                        pgCom.Parameters.AddWithValue("vstiss", 0);
                        // infadiclt receives the emitter city code stored at the start of the
                        // emitter loop.
                        pgCom.Parameters.AddWithValue("infadiclt", SharedVariables.apps.emi_cmun);
                        pgCom.Parameters.AddWithValue("infadic", item.ped_obs);
                        pgCom.Parameters.AddWithValue("infadices", "N");
                        pgCom.Parameters.AddWithValue("infadicat", 1);
                        pgCom.Parameters.AddWithValue("status", 'D');                       
                        pgCom.Parameters.AddWithValue("tipo_cadastro", "C");
                        // For example, a client order number of 4512 is stored as "SS-4512".
                        pgCom.Parameters.AddWithValue("obs_duplicata", "SS-" + item.num_oc_cliente);

                        try
                        {
                            // The new header id is the one returned by the insert itself.
                            // The returned id is what the service lines and the totals update are
                            // keyed to.
                            return Convert.ToInt32(pgCom.ExecuteScalar());
                        }
                        catch(Exception ex)
                        {
                            // After reporting the error this block does not return, so control
                            // reaches return 0 below.
                            Console.WriteLine(ex.ToString());
                            email.EnviaErro("NFSE - Class InsertCab()", ex.ToString());
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
            // Zero is the failure signal. Exceptions caught by the outer block, such as a failing
            // connection or lookup, reach here without being reported.
            return 0;
        }


        /// <summary>
        /// Inserts service rows for the order lines, either all of them (id_prod 0) or only those
        /// with that product id. Returns false as soon as one InsertItem fails, leaving the rows
        /// already written in place. An empty collection or no matching product returns true.
        /// QtdItensNaNota is the number of rows already on the invoice, and numbering continues
        /// from it.
        /// </summary>
        public async Task<bool> InsertServicos(ObservableCollection<classPedidoProdCliente> item, int id_nfs, int localtributacao, int id_prod, int QtdItensNaNota)
        {
            if (id_prod == 0)
            {
                foreach (var p in item)
                {
                    if (!await InsertItem(p, id_nfs, localtributacao, QtdItensNaNota))
                        return false;
                    // InsertItem writes one row per service code and numbers them from
                    // QtdItensNaNota+1, so the counter advances by that code count. For example,
                    // starting at 0 with line A having 2 codes and line B having 1 code gives
                    // nitem 1 and 2 for A and 3 for B, and leaves the counter at 3.
                    QtdItensNaNota += s_CodigosServ.ListCodigosServicos.Count();
                }
            }
            else
            {
                // This filter may match several lines with the same product id, and each one is
                // inserted.
                var itens = from x in item where x.id_prod == id_prod select x;
                foreach (var p in itens)
                {
                    if (!await InsertItem(p, id_nfs, localtributacao, QtdItensNaNota))
                        return false;
                    QtdItensNaNota += s_CodigosServ.ListCodigosServicos.Count();

                }                
            }
            
            return true; 
        }

        /// <summary>
        /// Writes one nfs_servicos row for each service code of the line's service type, numbering
        /// nitem from QtdItensNaNota+1. Returns false at the first failed lookup or insert. Rows
        /// already written for earlier codes stay, since each insert runs on its own.
        /// </summary>
        private async Task<bool> InsertItem(classPedidoProdCliente c, int id_nfs, int localtributacao, int QtdItensNaNota)
        {

            // A local copy, so the caller's counter is unchanged. InsertServicos advances its own
            // copy afterwards.
            int i = QtdItensNaNota;

            decimal pretinss = 0,
                    pret_ir = 0,
                    pretcofins = 0,
                    pretcsll = 0,
                    pretpispasep = 0;


            // The withholding percentages are reloaded for every line. A tax type missing from the
            // list keeps a rate of 0, a type not in the switch is ignored, and if a type repeats
            // the last row wins.
            await s_CentralImposto.ListaCentralImposto(SharedVariables.apps.StrConn, 0);
            foreach (var x in s_CentralImposto.ListCentralImposto)
            {
                switch (x.tipo)
                {
                    case "INSS":
                        pretinss = x.pecentual;
                        break;
                    case "IR":
                        pret_ir = x.pecentual;
                        break;
                    case "PISPASEP":
                        pretpispasep = x.pecentual;
                        break;
                    case "CSLL":
                        pretcsll = x.pecentual;
                        break;
                    case "COFINS":
                        pretcofins = x.pecentual;
                        break;
                }
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                string INSERT = "INSERT INTO nfs_servicos (id_nfs, id_prod, nitem, cserv, clcserv, id_servico, xserv, localtributacao, localverifresserv, utrib, qtrib, vunit, vserv, vdesc, vbciss, piss, viss, vbcinss, pretinss, vretinss, vred, vbcret_ir, pret_ir, vret_ir, vbccofins, pretcofins, vretcofins, vbccsll, pretcsll, vretcsll, vbcpispasep, pretpispasep, vretpispasep, totalaproxtribserv, vredbcst, vbcst, pissst, vissst) Values (@id_nfs, @id_prod, @nitem, @cserv, @clcserv, @id_servico, @xserv, @localtributacao, @localverifresserv, @utrib, @qtrib, @vunit, @vserv, @vdesc, @vbciss, @piss, @viss, @vbcinss, @pretinss, @vretinss, @vred, @vbcret_ir, @pret_ir, @vret_ir, @vbccofins, @pretcofins, @vretcofins, @vbccsll, @pretcsll, @vretcsll, @vbcpispasep, @pretpispasep, @vretpispasep, @totalaproxtribserv, @vredbcst, @vbcst, @pissst, @vissst);";

                try
                {
                    // Loads the codes for the line's service type into the shared field that
                    // InsertServicos reads after this call returns.
                    await s_CodigosServ.ListaCodigosServicos(SharedVariables.apps.StrConn, "", c.id_tipo_servico);
                    foreach (var s in s_CodigosServ.ListCodigosServicos)
                    {
                        using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            // The value covers only the quantity not yet delivered. For example,
                            // qtd 10, qtd_entregue 4 and vlr_unit 25 give 150, and with an ISS
                            // rate of 5 ValorISS is 150 × 5 / 100 = 7.5.
                            decimal vlr_total = (c.qtd - c.qtd_entregue) * c.vlr_unit;
                            decimal ValorISS = (vlr_total * s.alicota) / 100;
                            decimal ValorINSS = (vlr_total * pretinss) / 100;
                            decimal ValorIR = (vlr_total * pret_ir) / 100;
                            decimal ValCofins = (vlr_total * pretcofins) / 100;
                            decimal ValCSLL = (vlr_total * pretcsll) / 100;
                            decimal ValPISPASEP = (vlr_total * pretpispasep) / 100;

                            pgCom.Parameters.AddWithValue("id_nfs", id_nfs);
                            pgCom.Parameters.AddWithValue("id_prod", c.id_prod);
                            // The counter is pre-incremented, so the first row gets
                            // QtdItensNaNota+1.
                            pgCom.Parameters.AddWithValue("nitem", ++i);
                            pgCom.Parameters.AddWithValue("cserv", s.cod_atv_municipio);
                            pgCom.Parameters.AddWithValue("clcserv", s.lei);
                            pgCom.Parameters.AddWithValue("id_servico", c.id_tipo_servico);
                            pgCom.Parameters.AddWithValue("xserv", c.descricao);
                            pgCom.Parameters.AddWithValue("localtributacao", localtributacao);
                            pgCom.Parameters.AddWithValue("localverifresserv", 1);
                            pgCom.Parameters.AddWithValue("utrib", c.unid_uso);
                            // The taxable quantity is the same remaining quantity used for
                            // vlr_total.
                            pgCom.Parameters.AddWithValue("qtrib", (c.qtd - c.qtd_entregue));
                            pgCom.Parameters.AddWithValue("vunit", c.vlr_unit);
                            pgCom.Parameters.AddWithValue("vserv", vlr_total);
                            pgCom.Parameters.AddWithValue("vdesc", c.vlr_desc);
                            // Bases, rates and amounts are filled only when the configured CRT
                            // equals Regime_Normal. In any other regime all eighteen tax columns
                            // are bound as 0.
                            if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Regime_Normal)
                            {
                                pgCom.Parameters.AddWithValue("vbciss", vlr_total);
                                pgCom.Parameters.AddWithValue("piss", s.alicota);
                                pgCom.Parameters.AddWithValue("viss", ValorISS);
                                pgCom.Parameters.AddWithValue("vbcinss", vlr_total);
                                pgCom.Parameters.AddWithValue("pretinss", pretinss);
                                pgCom.Parameters.AddWithValue("vretinss", ValorINSS);
                                pgCom.Parameters.AddWithValue("vbcret_ir", vlr_total);
                                pgCom.Parameters.AddWithValue("pret_ir", pret_ir);
                                pgCom.Parameters.AddWithValue("vret_ir", ValorIR);
                                pgCom.Parameters.AddWithValue("vbccofins", vlr_total);
                                pgCom.Parameters.AddWithValue("pretcofins", pretcofins);
                                pgCom.Parameters.AddWithValue("vretcofins", ValCofins);
                                pgCom.Parameters.AddWithValue("vbccsll", vlr_total);
                                pgCom.Parameters.AddWithValue("pretcsll", pretcsll);
                                pgCom.Parameters.AddWithValue("vretcsll", ValCSLL);
                                pgCom.Parameters.AddWithValue("vbcpispasep", vlr_total);
                                pgCom.Parameters.AddWithValue("pretpispasep", pretpispasep);
                                pgCom.Parameters.AddWithValue("vretpispasep", ValPISPASEP);
                            }
                            else
                            {
                                pgCom.Parameters.AddWithValue("vbciss", 0);
                                pgCom.Parameters.AddWithValue("piss", 0);
                                pgCom.Parameters.AddWithValue("viss", 0);
                                pgCom.Parameters.AddWithValue("vbcinss", 0);
                                pgCom.Parameters.AddWithValue("pretinss", 0);
                                pgCom.Parameters.AddWithValue("vretinss", 0);
                                pgCom.Parameters.AddWithValue("vbcret_ir", 0);
                                pgCom.Parameters.AddWithValue("pret_ir", 0);
                                pgCom.Parameters.AddWithValue("vret_ir", 0);
                                pgCom.Parameters.AddWithValue("vbccofins", 0);
                                pgCom.Parameters.AddWithValue("pretcofins", 0);
                                pgCom.Parameters.AddWithValue("vretcofins", 0);
                                pgCom.Parameters.AddWithValue("vbccsll", 0);
                                pgCom.Parameters.AddWithValue("pretcsll", 0);
                                pgCom.Parameters.AddWithValue("vretcsll", 0);
                                pgCom.Parameters.AddWithValue("vbcpispasep", 0);
                                pgCom.Parameters.AddWithValue("pretpispasep", 0);
                                pgCom.Parameters.AddWithValue("vretpispasep", 0);
                            }

                            pgCom.Parameters.AddWithValue("vred", 0);
                            // The approximate tax total is the sum of the six computed amounts. It
                            // is computed in both branches, so it is not zero when the tax columns
                            // above are.
                            pgCom.Parameters.AddWithValue("totalaproxtribserv", (ValorISS + ValorINSS + ValorIR + ValCofins + ValCSLL + ValPISPASEP));

                            pgCom.Parameters.AddWithValue("vredbcst", 0);
                            pgCom.Parameters.AddWithValue("vbcst", 0);
                            pgCom.Parameters.AddWithValue("pissst", 0);
                            pgCom.Parameters.AddWithValue("vissst", 0);

                            try
                            {
                                // Each row is inserted on its own, with no transaction around the
                                // loop.
                                pgCom.ExecuteNonQuery();

                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                                email.EnviaErro("Duplicar - Gravar()", ex.ToString());
                                MessageBox.Show(ex.ToString());
                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catches failures outside the per-row insert, such as loading the
                    // service codes or creating a command.
                    Console.WriteLine(ex.ToString());
                    email.EnviaErro("InsertNFse - InsertItem()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                    return false;
                }
            }

            // Reached when every code was inserted, and also when the service type has no codes,
            // in which case no row is written.
            return true;
        }


        /// <summary>
        /// Overwrites the header's money columns with the totals that the select returns for
        /// id_nfs. Run it after the service lines are written. It returns nothing, and errors are
        /// only reported, so callers cannot tell whether the update succeeded.
        /// </summary>
        public void RecalculaTotais(int id_nfs)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                string update = "";
                classTotaisNFSe totais = null;
                // If the select yields several rows, the last one wins. The update text is set
                // only inside the loop, so it stays empty when nothing is returned.
                foreach (var p in s_NFSeServico.TotaisNFSe(SharedVariables.apps.StrConn, id_nfs))
                {
                    // @vserv is bound once and feeds vserv, vtnf, vtliq and vtliqfaturas, so those
                    // four columns all get the service total.
                    update = " update nfs_cabecalho set vserv = @vserv, vredbccivil = @vredbccivil, vdesc = @vdesc, vtnf = @vserv, vtliq = @vserv, vtliqfaturas = @vserv, totalaproxtrib = @totalaproxtrib, vret_ir = @vret_ir, vret_pispasep = @vret_pispasep, vret_cofins = @vret_cofins, vret_csll = @vret_csll, vret_inss = @vret_inss, vbciss = @vbciss, viss = @viss, vbcstiss = @vbcstiss, vstiss = @vstiss where id = @id";
                    totais = p;
                }

                using (var pgCom = new NpgsqlCommand(update, Conex1))
                {
                    // Parameters are bound only when a totals row was found.
                    if (totais != null)
                    {
                        pgCom.Parameters.AddWithValue("vserv", totais.vserv);
                        // vredbccivil is always reset to 0, whatever the totals contain.
                        pgCom.Parameters.AddWithValue("vredbccivil", 0);
                        pgCom.Parameters.AddWithValue("vdesc", totais.vdesc);
                        pgCom.Parameters.AddWithValue("totalaproxtrib", totais.totalaproxtribserv);
                        pgCom.Parameters.AddWithValue("vret_ir", totais.vret_ir);
                        pgCom.Parameters.AddWithValue("vret_pispasep", totais.vretpispasep);
                        pgCom.Parameters.AddWithValue("vret_cofins", totais.vretcofins);
                        pgCom.Parameters.AddWithValue("vret_csll", totais.vretcsll);
                        pgCom.Parameters.AddWithValue("vret_inss", totais.vretinss);
                        pgCom.Parameters.AddWithValue("vbciss", totais.vbciss);
                        pgCom.Parameters.AddWithValue("viss", totais.viss);
                        pgCom.Parameters.AddWithValue("vbcstiss", totais.vbcstiss);
                        pgCom.Parameters.AddWithValue("vstiss", totais.vstiss);
                        pgCom.Parameters.AddWithValue("id", id_nfs);
                    }

                    try
                    {
                        // A failure here is reported through the console, e-mail and message box,
                        // and is not rethrown.
                        pgCom.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        email.EnviaErro("NFE - RecalculaTotaisServicos()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }

    }
}
