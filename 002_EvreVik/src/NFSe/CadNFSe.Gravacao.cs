/*
 * Saves a service-invoice header to nfs_cabecalho and its construction-site address to
 * nfs_dados_obra in PostgreSQL through Npgsql, either as a new row or as an update of the row the
 * window is editing. Gravar inserts the header with every total set to zero, takes the generated
 * id from the insert's returning clause, reselects that row in the grid, stores it in id_nfse and
 * then calls InsertDadosObra to add the matching site row. Editar rewrites that same header with
 * totals read from the form, using id_nfse as the key, and then calls EditarDadosObra to update
 * the site row by that id, so id_nfse must already hold the header's id before Editar runs.
 * Issuer, recipient and carrier data come from fields of the window and from its controls, while
 * the site methods read the address boxes and the city and state combos. Insert parameters are
 * typed by AddWithValue from the .NET value, whereas Editar sends every value as untyped text
 * through AddParamTexto and leaves the conversion to the server.
 */
using ESC_POS_USB_NET.Printer;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvreVik.NFSe
{
    public partial class CadNFSe : Window
    {
        #region NFS
        /// <summary>
        /// Inserts a new header row and returns true only when the insert and the grid refresh that
        /// follows both succeed. The status is written as 'D' and every total as zero, so a later
        /// Editar call is what fills in the amounts. Any failure returns false. Errors inside the
        /// execute block are e-mailed and shown, while an exception thrown earlier is caught by the
        /// outer handler with no message. That covers a failure opening the connection or building
        /// a parameter from a null field.
        /// </summary>
        private bool Gravar()
        {
            try
            {
                // Each call opens its own connection from StrConn, and the using block closes it
                // on every exit path, including the early return true.
                using (NpgsqlConnection Conex = new NpgsqlConnection(StrConn))
                {
                    Conex.Open();
                    // The column list and the values list are matched by position, so they must
                    // keep the same order and count. The returning id clause makes ExecuteScalar
                    // yield the generated key, so no second query is needed to find the new row.
                    string INSERT = "insert into nfs_cabecalho (cnfs_e, mod, demi, hemi, tpnf, refnf, tpimp, tpemis, cancelada, motcanc, datacanc, notasub, canhoto, ambienteemi, formaemi, empreitadaglobal, rps, serierps, dataemissaorpspapel, emi_cnpj, emi_xnome, emi_xfant, emi_im, emi_xemail, emi_xsite, emi_xlgr, emi_nro, emi_xcpl, emi_xbairro, emi_cmun, emi_xmun, emi_uf, emi_cep, emi_cpais, emi_xpais, emi_fone, emi_fone2, emi_ie, emi_regimetrib, dest_cnpj, dest_xnome, dest_xemail, dest_ie, dest_im, dest_ime, dest_fone, dest_fone2, dest_xlgr, dest_nro, dest_xcpl, dest_xbairro, dest_cmun, dest_xmun, dest_uf, dest_cep, dest_cpais, dest_xpais, trans_xnome, trans_cnpj, trans_xinsc_est, trans_xplaca, trans_xend, trans_cmun, trans_xmun, trans_uf, trans_cpais, trans_xpais, trans_vtipofrete, vserv, vredbccivil, vdesc, vtnf, vtliq, totalaproxtrib, vret_ir, vret_pispasep, vret_cofins, vret_csll, vret_inss, vtliqfaturas, vbciss, viss, vbcstiss, vstiss, infadiclt," +
                        " infadic, infadices, infadicat, status, dest_id, tipo_cadastro, transp_id) values (@cnfs_e, @mod, @demi, @hemi, @tpnf, @refnf, @tpimp, @tpemis, @cancelada, @motcanc, @datacanc, @notasub, @canhoto, @ambienteemi, @formaemi, @empreitadaglobal, @rps, @serierps, @dataemissaorpspapel, @emi_cnpj," +
                        "@emi_xnome, @emi_xfant, @emi_im, @emi_xemail, @emi_xsite, @emi_xlgr, @emi_nro, @emi_xcpl, @emi_xbairro, @emi_cmun, @emi_xmun, @emi_uf, @emi_cep, @emi_cpais, @emi_xpais, @emi_fone, @emi_fone2, @emi_ie, @emi_regimetrib, @dest_cnpj, @dest_xnome, @dest_xemail, @dest_ie, @dest_im, @dest_ime, @dest_fone, @dest_fone2, @dest_xlgr, @dest_nro, @dest_xcpl, @dest_xbairro, @dest_cmun, @dest_xmun, @dest_uf, @dest_cep, @dest_cpais, @dest_xpais, @trans_xnome, @trans_cnpj, @trans_xinsc_est, @trans_xplaca, @trans_xend, @trans_cmun, @trans_xmun, @trans_uf, @trans_cpais, @trans_xpais, @trans_vtipofrete, @vserv, @vredbccivil, @vdesc, @vtnf, @vtliq, @totalaproxtrib, @vret_ir, @vret_pispasep, @vret_cofins, @vret_csll, @vret_inss, @vtliqfaturas, @vbciss, @viss, @vbcstiss, @vstiss, @infadiclt,@infadic, @infadices, @infadicat, @status, @dest_id, @tipo_cadastro, @transp_id) returning id; ";

                    using (NpgsqlCommand cmd = new NpgsqlCommand(INSERT, Conex))
                    {
                        // Parameters are bound to placeholders by name, so the order of these
                        // AddWithValue calls does not matter. Every placeholder in the statement
                        // still needs a parameter, or the execute throws.
                        cmd.Parameters.AddWithValue("cnfs_e", Aux.cNF());
                        cmd.Parameters.AddWithValue("mod", modelo);
                        cmd.Parameters.AddWithValue("demi", data_emissao);

                        // An empty time picker is filled with the current time, so the hemi value
                        // below is never null and the form shows the time that was saved.
                        if (cbxHora.Value == null)
                            cbxHora.Value = DateTime.Now;

                        cmd.Parameters.AddWithValue("hemi", cbxHora.Value);
                        // The type, print and emission columns get fixed values on insert. refnf,
                        // the cancellation columns and the RPS columns start as null.
                        cmd.Parameters.AddWithValue("tpnf", 1);
                        cmd.Parameters.AddWithValue("refnf", DBNull.Value);
                        cmd.Parameters.AddWithValue("tpimp", 1);
                        cmd.Parameters.AddWithValue("tpemis", "N"); //N de Normal
                        cmd.Parameters.AddWithValue("cancelada", 'N');
                        cmd.Parameters.AddWithValue("motcanc", DBNull.Value);
                        cmd.Parameters.AddWithValue("datacanc", DBNull.Value);
                        cmd.Parameters.AddWithValue("notasub", DBNull.Value);
                        // nfs_canhoto and ambienteemi are window fields written unchanged.
                        cmd.Parameters.AddWithValue("canhoto", nfs_canhoto);
                        cmd.Parameters.AddWithValue("ambienteemi", ambienteemi);
                        cmd.Parameters.AddWithValue("formaemi", 2);
                        cmd.Parameters.AddWithValue("empreitadaglobal", 2);
                        cmd.Parameters.AddWithValue("rps", DBNull.Value);
                        cmd.Parameters.AddWithValue("serierps", DBNull.Value);
                        cmd.Parameters.AddWithValue("dataemissaorpspapel", DBNull.Value);
                        cmd.Parameters.AddWithValue("emi_cnpj", emi_cnpj);
                        cmd.Parameters.AddWithValue("emi_xnome", emi_xnome);
                        cmd.Parameters.AddWithValue("emi_xfant", emi_xfant);
                        cmd.Parameters.AddWithValue("emi_im", emi_im);
                        cmd.Parameters.AddWithValue("emi_xemail", emi_xemail);
                        // An empty site is stored as null instead of an empty string. emi_xsite
                        // must not be null here, because calling Equals on null throws. That sends
                        // control to the outer catch and makes Gravar return false silently.
                        if (emi_xsite.Equals(""))
                            cmd.Parameters.AddWithValue("emi_xsite", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("emi_xsite", emi_xsite);
                        cmd.Parameters.AddWithValue("emi_xlgr", emi_xlgr);
                        cmd.Parameters.AddWithValue("emi_nro", emi_nro);
                        cmd.Parameters.AddWithValue("emi_xcpl", emi_xcpl);
                        cmd.Parameters.AddWithValue("emi_xbairro", emi_xbairro);
                        cmd.Parameters.AddWithValue("emi_cmun", emi_cmun);
                        cmd.Parameters.AddWithValue("emi_xmun", emi_xmun);
                        cmd.Parameters.AddWithValue("emi_uf", emi_uf);
                        cmd.Parameters.AddWithValue("emi_cep", emi_cep);
                        cmd.Parameters.AddWithValue("emi_cpais", emi_cpais);
                        cmd.Parameters.AddWithValue("emi_xpais", emi_xpais);
                        cmd.Parameters.AddWithValue("emi_fone", emi_fone);
                        cmd.Parameters.AddWithValue("emi_fone2", DBNull.Value);
                        cmd.Parameters.AddWithValue("emi_ie", emi_ie);
                        cmd.Parameters.AddWithValue("emi_regimetrib", emi_crt);

                        // Recipient identity comes from the window's dest_id together with the
                        // trimmed text of the CPF/CNPJ box and the client combo.
                        cmd.Parameters.AddWithValue("dest_id", dest_id);
                        cmd.Parameters.AddWithValue("dest_cnpj", edtCPFCNPJ.Text.Trim());
                        cmd.Parameters.AddWithValue("dest_xnome", cbxCliente.Text.Trim());

                        // Optional recipient text follows one rule: trimmed empty text becomes
                        // null, so a box holding only spaces stores null.
                        if (!edtEmailDest.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("dest_xemail", edtEmailDest.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("dest_xemail", DBNull.Value);

                        // dest_ie and dest_im are checked with string.IsNullOrEmpty, so both a
                        // null field and an empty one are stored as null here.
                        if (!string.IsNullOrEmpty(dest_ie))
                            cmd.Parameters.AddWithValue("dest_ie", dest_ie);
                        else
                            cmd.Parameters.AddWithValue("dest_ie", DBNull.Value);

                        if (!string.IsNullOrEmpty(dest_im))
                            cmd.Parameters.AddWithValue("dest_im", dest_im);
                        else
                            cmd.Parameters.AddWithValue("dest_im", DBNull.Value);

                        if (!edtIME.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("dest_ime", edtIME.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("dest_ime", DBNull.Value);

                        cmd.Parameters.AddWithValue("dest_fone", dest_fone);
                        // The second phone columns for issuer and recipient are always written as
                        // null.
                        cmd.Parameters.AddWithValue("dest_fone2", DBNull.Value);
                        cmd.Parameters.AddWithValue("dest_xlgr", dest_xlgr);
                        cmd.Parameters.AddWithValue("dest_nro", dest_nro);
                        cmd.Parameters.AddWithValue("dest_xcpl", dest_xcpl);
                        cmd.Parameters.AddWithValue("dest_xbairro", dest_xbairro);
                        cmd.Parameters.AddWithValue("dest_cmun", dest_cmun);
                        cmd.Parameters.AddWithValue("dest_xmun", dest_xmun);
                        cmd.Parameters.AddWithValue("dest_uf", dest_uf);
                        cmd.Parameters.AddWithValue("dest_cep", dest_cep);
                        cmd.Parameters.AddWithValue("dest_cpais", dest_cpais);
                        cmd.Parameters.AddWithValue("dest_xpais", dest_xpais);

                        // Transportadora
                        if (transp_id == 0)
                        {
                            // A carrier id of 0 means no carrier, so the carrier id and
                            // descriptive columns are all null whatever the trans_ fields hold.
                            // trans_cmun, trans_cpais and trans_xpais are handled after this
                            // branch and are written either way.
                            cmd.Parameters.AddWithValue("transp_id", DBNull.Value);
                            cmd.Parameters.AddWithValue("trans_xnome", DBNull.Value);
                            cmd.Parameters.AddWithValue("trans_cnpj", DBNull.Value);
                            cmd.Parameters.AddWithValue("trans_xinsc_est", DBNull.Value);
                            cmd.Parameters.AddWithValue("trans_xplaca", DBNull.Value);
                            cmd.Parameters.AddWithValue("trans_xend", DBNull.Value);
                            cmd.Parameters.AddWithValue("trans_xmun", DBNull.Value);
                            cmd.Parameters.AddWithValue("trans_uf", DBNull.Value);
                        }
                        else
                        {
                            // With a carrier, the window's trans_ fields are copied as they are,
                            // and the state-registration column takes its value from transp_ie.
                            cmd.Parameters.AddWithValue("transp_id", transp_id);
                            cmd.Parameters.AddWithValue("trans_xnome", trans_xnome);
                            cmd.Parameters.AddWithValue("trans_cnpj", trans_cnpj);
                            cmd.Parameters.AddWithValue("trans_xinsc_est", transp_ie);
                            cmd.Parameters.AddWithValue("trans_xplaca", trans_xplaca);
                            cmd.Parameters.AddWithValue("trans_xend", trans_xend);
                            cmd.Parameters.AddWithValue("trans_xmun", trans_xmun);
                            cmd.Parameters.AddWithValue("trans_uf", trans_uf);

                        }
                        // The carrier country code and name are fixed values written for every
                        // row, with or without a carrier.
                        cmd.Parameters.AddWithValue("trans_cpais", 1058);
                        cmd.Parameters.AddWithValue("trans_xpais", "BRASIL");

                        // A municipality code of 0 is stored as null. This is checked separately
                        // from transp_id, so a carrier without a city code still gets null here.
                        if (trans_cmun == 0)
                            cmd.Parameters.AddWithValue("trans_cmun", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("trans_cmun", trans_cmun);

                        // The freight type is the combo's selected index. With nothing selected
                        // WPF reports -1, and that number is stored.
                        cmd.Parameters.AddWithValue("trans_vtipofrete", cbxTipFrete.SelectedIndex);

                        //Valores para serem atualizados depois
                        cmd.Parameters.AddWithValue("vserv", 0);
                        cmd.Parameters.AddWithValue("vredbccivil", 0);
                        cmd.Parameters.AddWithValue("vdesc", 0);
                        cmd.Parameters.AddWithValue("vtnf", 0);
                        cmd.Parameters.AddWithValue("vtliq", 0);
                        cmd.Parameters.AddWithValue("totalaproxtrib", 0);
                        cmd.Parameters.AddWithValue("vret_ir", 0);
                        cmd.Parameters.AddWithValue("vret_pispasep", 0);
                        cmd.Parameters.AddWithValue("vret_cofins", 0);
                        cmd.Parameters.AddWithValue("vret_csll", 0);
                        cmd.Parameters.AddWithValue("vret_inss", 0);
                        cmd.Parameters.AddWithValue("vtliqfaturas", 0);
                        cmd.Parameters.AddWithValue("vbciss", 0);
                        cmd.Parameters.AddWithValue("viss", 0);
                        cmd.Parameters.AddWithValue("vbcstiss", 0);
                        cmd.Parameters.AddWithValue("vstiss", 0);

                        // infadiclt receives the issuer's municipality code, the same value as
                        // emi_cmun.
                        cmd.Parameters.AddWithValue("infadiclt", emi_cmun);
                        // Observacoes is trimmed, so it must be non-null here, or the outer catch
                        // turns the call into a silent false.
                        cmd.Parameters.AddWithValue("infadic", Observacoes.Trim());
                        cmd.Parameters.AddWithValue("infadices", "N");
                        cmd.Parameters.AddWithValue("infadicat", 1);
                        // The row is always created with status 'D', and Editar writes the same
                        // literal status again.
                        cmd.Parameters.AddWithValue("status", 'D');
                        cmd.Parameters.AddWithValue("tipo_cadastro", tipo_cadastro);

                        try
                        {
                            // The new row's id is returned by the insert itself. That
                            // id then selects the row in the grid, becomes id_nfse for later
                            // edits, and keys the construction-site row.
                            int id = Convert.ToInt32(cmd.ExecuteScalar());
                            // The grid is reloaded through s_NfSeCab.ListaNFSeCab, called with two
                            // empty strings. The id from the insert is then searched for among the
                            // loaded items so that row can be selected, scrolled into view and
                            // focused.
                            GridNFe.ItemsSource = s_NfSeCab.ListaNFSeCab(StrConn, "", "");
                            // Items are cast to classListNFSCab as they are enumerated. If none
                            // matches the id, the selection stays as the reload left it and the
                            // method still carries on.
                            foreach (classListNFSCab item in GridNFe.ItemsSource)
                            {
                                if (item.id == id)
                                {
                                    GridNFe.SelectedItem = item;
                                    GridNFe.ScrollIntoView(item);
                                    GridNFe.Focus();
                                    break;
                                }
                            }
                            // id_nfse is set only after the grid work. It is the key that Editar
                            // and EditarDadosObra use for later updates.
                            id_nfse = id;
                            // The site row is always inserted, even when every address box is
                            // empty, in which case all its columns are null. Its bool result is
                            // not checked, so a failure there is reported by InsertDadosObra
                            // itself and Gravar still returns true.
                            InsertDadosObra(id);
                            // True here means the header row exists and id_nfse holds its id.
                            return true;
                        }
                        catch (Exception EX)
                        {
                            // Errors from the insert, the grid reload or the selection are
                            // e-mailed under this label and shown in full, then control falls
                            // through to return false.
                            email.EnviaErro("NFE - Gravar()", EX.ToString());
                            MessageBox.Show(EX.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached after any caught exception. A header inserted before a later failure stays
            // in the table, since no transaction wraps the insert and the grid work.
            return false;
        }

        /// <summary>
        /// Inserir as informações da obra da NFS-e caso tenha
        /// </summary>
        /// <param name="id_nfs"></param>
        /// <returns></returns>
        private bool InsertDadosObra(int id_nfs)
        {
            // Uses a connection of its own, separate from Gravar's, so the header insert has
            // already been executed before this row is written.
            try
            {
                using (NpgsqlConnection Conex = new NpgsqlConnection(StrConn))
                {
                    Conex.Open();
                    // Writes one row per call. Nothing here checks whether a row for id_nfs
                    // already exists, so each call adds another row for that id.
                    string INSERT = "insert into nfs_dados_obra (id_nfs, xlog_obra, xcompl_obra, vnumero_obra, xbairro_obra, xcep_obra, ccidade_obra, xcidade_obra, xuf_obra) values (@id_nfs, @xlog_obra, @xcompl_obra, @vnumero_obra, @xbairro_obra, @xcep_obra, @ccidade_obra, @xcidade_obra, @xuf_obra); ";

                    using (NpgsqlCommand cmd = new NpgsqlCommand(INSERT, Conex))
                    {
                        // id_nfs is the id Gravar got back from its insert, and it ties the site
                        // row to its header.
                        cmd.Parameters.AddWithValue("id_nfs", id_nfs);
                        // Each address box is trimmed and stored as null when empty. For example,
                        // a street box holding only spaces writes null to xlog_obra.
                        if (!edtRua.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("xlog_obra", edtRua.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("xlog_obra", DBNull.Value);

                        if (!edtComp.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("xcompl_obra", edtComp.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("xcompl_obra", DBNull.Value);

                        if (!edtNumero.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("vnumero_obra", edtNumero.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("vnumero_obra", DBNull.Value);

                        if (!edtBairro.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("xbairro_obra", edtBairro.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("xbairro_obra", DBNull.Value);

                        if (!edtCep.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("xcep_obra", edtCep.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("xcep_obra", DBNull.Value);

                        // The selected classCidades supplies both cod_ibge and nom_municipio, so
                        // the two columns are either both set or both null. A selected item of
                        // another type also gives null.
                        var itemCid = cbxCidades.SelectedItem as classCidades;
                        if (itemCid != null)
                        {
                            cmd.Parameters.AddWithValue("ccidade_obra", itemCid.cod_ibge);
                            cmd.Parameters.AddWithValue("xcidade_obra", itemCid.nom_municipio);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("ccidade_obra", DBNull.Value);
                            cmd.Parameters.AddWithValue("xcidade_obra", DBNull.Value);
                        }

                        // The state column takes the sigla of the selected classAuxEstado, or null
                        // when nothing of that type is selected.
                        var item = cbxEstado.SelectedItem as classAuxEstado;
                        if (item != null)
                            cmd.Parameters.AddWithValue("xuf_obra", item.sigla);
                        else
                            cmd.Parameters.AddWithValue("xuf_obra", DBNull.Value);


                        try
                        {
                            // The affected-row count is ignored, so success means only that no
                            // exception was thrown.
                            cmd.ExecuteNonQuery();
                            return true;
                        }
                        catch (Exception EX)
                        {
                            // Failures are e-mailed and displayed here and the method returns
                            // false, but Gravar does not read that result.
                            email.EnviaErro("InsertDadosObra - Gravar()", EX.ToString());
                            MessageBox.Show(EX.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Connection errors land in the outer catch and return false without any message.
            return false;
        }

        /// <summary>
        /// Atualizar as informações da obra da NFS-e caso tenha
        /// </summary>
        /// <param name="id_nfs"></param>
        /// <returns></returns>
        private bool EditarDadosObra(int id_nfs)
        {
            // Rewrites every site column for the row keyed by id_nfs from the current form state.
            // Parameters are built exactly as in InsertDadosObra.
            try
            {
                using (NpgsqlConnection Conex = new NpgsqlConnection(StrConn))
                {
                    Conex.Open();
                    // The where clause touches only an existing row. If no nfs_dados_obra row has
                    // this id_nfs, zero rows change, no exception is raised and the method still
                    // returns true.
                    string INSERT = "update nfs_dados_obra set xlog_obra = @xlog_obra, xcompl_obra = @xcompl_obra, vnumero_obra = @vnumero_obra, xbairro_obra = @xbairro_obra, xcep_obra = @xcep_obra, ccidade_obra = @ccidade_obra, xcidade_obra =  @xcidade_obra, xuf_obra = @xuf_obra where id_nfs = @id_nfs; ";

                    using (NpgsqlCommand cmd = new NpgsqlCommand(INSERT, Conex))
                    {
                        // id_nfs is bound only in the where clause, so the row's link to its
                        // header is never changed.
                        cmd.Parameters.AddWithValue("id_nfs", id_nfs);
                        if (!edtRua.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("xlog_obra", edtRua.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("xlog_obra", DBNull.Value);

                        if (!edtComp.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("xcompl_obra", edtComp.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("xcompl_obra", DBNull.Value);

                        if (!edtNumero.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("vnumero_obra", edtNumero.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("vnumero_obra", DBNull.Value);

                        if (!edtBairro.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("xbairro_obra", edtBairro.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("xbairro_obra", DBNull.Value);

                        if (!edtCep.Text.Trim().Equals(""))
                            cmd.Parameters.AddWithValue("xcep_obra", edtCep.Text.Trim());
                        else
                            cmd.Parameters.AddWithValue("xcep_obra", DBNull.Value);

                        var itemCid = cbxCidades.SelectedItem as classCidades;
                        if (itemCid != null)
                        {
                            cmd.Parameters.AddWithValue("ccidade_obra", itemCid.cod_ibge);
                            cmd.Parameters.AddWithValue("xcidade_obra", itemCid.nom_municipio);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("ccidade_obra", DBNull.Value);
                            cmd.Parameters.AddWithValue("xcidade_obra", DBNull.Value);
                        }

                        var item = cbxEstado.SelectedItem as classAuxEstado;
                        if (item != null)
                            cmd.Parameters.AddWithValue("xuf_obra", item.sigla);
                        else
                            cmd.Parameters.AddWithValue("xuf_obra", DBNull.Value);


                        try
                        {
                            cmd.ExecuteNonQuery();
                            return true;
                        }
                        catch (Exception EX)
                        {
                            // Errors here are e-mailed under the same label that Gravar uses, then
                            // shown. Editar ignores the returned false.
                            email.EnviaErro("NFE - Gravar()", EX.ToString());
                            MessageBox.Show(EX.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Connection errors fall through to false with no message.
            return false;
        }

        /// <summary>
        /// Updates the header row whose id is id_nfse with the current form values and totals, then
        /// updates its site row. Returns true once the header update completes, and false after any
        /// exception, which is shown in a message box. The date and time controls are reset before
        /// saving, so the stored emission time is the moment of this edit.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Editar()
        {
            try
            {
                // For every entry whose description contains the marker checked below,
                // BuscaMeuCadastro runs before the save. It runs once per matching entry, not once
                // overall.
                if (ListaErros != null && ListaErros.Count > 0)
                {
                    foreach (classListaErroNFe item in ListaErros)
                    {
                        if (item.desc_erro.Contains("Error3606"))
                            BuscaMeuCadastro();
                    }
                }


                // Emission and exit dates are set to the current time minus five minutes. The
                // minute is clamped at 0 rather than borrowing an hour, so at 10:20:30 both become
                // 10:15:30, but at 10:03:30 both become 10:00:30.
                cbxDtEmisao.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, (DateTime.Now.Minute - 5) >= 0 ? DateTime.Now.Minute - 5 : 0, DateTime.Now.Second);
                cbxDataSaida.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, (DateTime.Now.Minute - 5) >= 0 ? DateTime.Now.Minute - 5 : 0, DateTime.Now.Second);
                // The time picker gets the current time to the second, so the hemi value read
                // below is never null.
                cbxHora.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    Conex1.Open();
                    // Several columns that Gravar filled from parameters are literals here:
                    // formaemi, empreitadaglobal, the carrier country, infadices, infadicat and
                    // status. The RPS columns and both second phones are reset to null.
                    string UPDATE = "update nfs_cabecalho set demi = @demi, hemi = @hemi, refnf = @refnf, canhoto = @canhoto, ambienteemi = @ambienteemi, formaemi = '2', empreitadaglobal = '2', " +
                        "rps = null, serierps = null, dataemissaorpspapel = null, emi_cnpj = @emi_cnpj, emi_xnome = @emi_xnome, emi_xfant = @emi_xfant, emi_im = @emi_im, emi_xemail = @emi_xemail, emi_xsite = @emi_xsite, " +
                        "emi_xlgr = @emi_xlgr, emi_nro = @emi_nro, emi_xcpl = @emi_xcpl, emi_xbairro = @emi_xbairro, emi_cmun = @emi_cmun, emi_xmun = @emi_xmun, emi_uf = @emi_uf, emi_cep = @emi_cep, emi_cpais = @emi_cpais, emi_xpais = @emi_xpais, " +
                        "emi_fone = @emi_fone, emi_fone2 = null, emi_ie = @emi_ie, emi_regimetrib = @emi_regimetrib, " +
                        "dest_id = @dest_id, dest_cnpj = @dest_cnpj, dest_xnome = @dest_xnome, dest_xemail = @dest_xemail, dest_ie = @dest_ie, dest_im = @dest_im, dest_ime = @dest_ime, dest_fone = @dest_fone, dest_fone2 = null, " +
                        "dest_xlgr = @dest_xlgr, dest_nro = @dest_nro, dest_xcpl = @dest_xcpl, dest_xbairro = @dest_xbairro, dest_cmun = @dest_cmun, dest_xmun = @dest_xmun, dest_uf = @dest_uf, dest_cep = @dest_cep, dest_cpais = @dest_cpais, dest_xpais = @dest_xpais, " +
                        "transp_id = @transp_id, trans_xnome = @trans_xnome, trans_cnpj = @trans_cnpj, trans_xinsc_est = @trans_xinsc_est, trans_xplaca = @trans_xplaca, trans_xend = @trans_xend, trans_cmun = @trans_cmun, trans_xmun = @trans_xmun, trans_uf = @trans_uf, " +
                        "trans_cpais = '1058', trans_xpais = 'BRASIL', trans_vtipofrete = @trans_vtipofrete, " +
                        "vserv = @vserv, vredbccivil = @vredbccivil, vdesc = @vdesc, vtnf = @vtnf, vtliq = @vtliq, totalaproxtrib = @totalaproxtrib, vret_ir = @vret_ir, vret_pispasep = @vret_pispasep, vret_cofins = @vret_cofins, " +
                        "vret_csll = @vret_csll, vret_inss = @vret_inss, vtliqfaturas = @vtliqfaturas, vbciss = @vbciss, viss = @viss, vbcstiss = @vbcstiss, vstiss = @vstiss, " +
                        "infadiclt = @infadiclt, infadic = @infadic, infadices = 'N', infadicat = '1', status = 'D', tipo_cadastro = @tipo_cadastro where id = @id;";

                    using (NpgsqlCommand cmd = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        // Only the date part is sent, formatted with the current culture's short
                        // date pattern and with '/' replaced by '.'; for example, dd/MM/yyyy
                        // becomes dd.MM.yyyy. The server must be able to parse that form, so a
                        // culture with another pattern changes what is sent.
                        AddParamTexto(cmd, "demi", cbxDtEmisao.SelectedDate.Value.Date.ToShortDateString().Replace("/", "."));
                        // hemi is the picker's value formatted by the current culture's default
                        // DateTime ToString, and the server parses that text.
                        AddParamTexto(cmd, "hemi", cbxHora.Value.ToString());
                        // refnf takes the trimmed key box text, where Gravar stored null. Empty
                        // text is sent as an empty string, because AddParamTexto turns only null
                        // into a database null.
                        AddParamTexto(cmd, "refnf", edtChave.Text.Trim());
                        AddParamTexto(cmd, "canhoto", nfs_canhoto.ToString());
                        AddParamTexto(cmd, "ambienteemi", ambienteemi.ToString());
                        AddParamTexto(cmd, "emi_cnpj", emi_cnpj);
                        AddParamTexto(cmd, "emi_xnome", emi_xnome);
                        AddParamTexto(cmd, "emi_xfant", emi_xfant);
                        AddParamTexto(cmd, "emi_im", emi_im);
                        AddParamTexto(cmd, "emi_xemail", emi_xemail);
                        // On this field and the optional ones that follow, a ternary turns an
                        // empty string into null. Equals is called on the field itself, so each of
                        // these must be non-null, or the call throws and Editar shows the
                        // exception and returns false.
                        AddParamTexto(cmd, "emi_xsite", emi_xsite.Equals("") ? null : emi_xsite);
                        AddParamTexto(cmd, "emi_xlgr", emi_xlgr);
                        AddParamTexto(cmd, "emi_nro", emi_nro);
                        AddParamTexto(cmd, "emi_xcpl", emi_xcpl);
                        AddParamTexto(cmd, "emi_xbairro", emi_xbairro);
                        AddParamTexto(cmd, "emi_cmun", emi_cmun.ToString());
                        AddParamTexto(cmd, "emi_xmun", emi_xmun);
                        AddParamTexto(cmd, "emi_uf", emi_uf);
                        AddParamTexto(cmd, "emi_cep", emi_cep);
                        AddParamTexto(cmd, "emi_cpais", emi_cpais.ToString());
                        AddParamTexto(cmd, "emi_xpais", emi_xpais);
                        AddParamTexto(cmd, "emi_fone", emi_fone);
                        AddParamTexto(cmd, "emi_ie", emi_ie);
                        AddParamTexto(cmd, "emi_regimetrib", emi_crt.ToString());

                        // dest_id and the municipality and country codes are converted with
                        // ToString, so they travel as text like every other parameter here.
                        AddParamTexto(cmd, "dest_id", dest_id.ToString());
                        AddParamTexto(cmd, "dest_cnpj", edtCPFCNPJ.Text.Trim());
                        AddParamTexto(cmd, "dest_xnome", cbxCliente.Text.Trim());
                        AddParamTexto(cmd, "dest_xemail", edtEmailDest.Text.Trim().Equals("") ? null : edtEmailDest.Text.Trim());
                        AddParamTexto(cmd, "dest_ie", dest_ie.Equals("") ? null : dest_ie);
                        AddParamTexto(cmd, "dest_im", dest_im.Equals("") ? null : dest_im);
                        AddParamTexto(cmd, "dest_ime", edtIME.Text.Trim().Equals("") ? null : edtIME.Text.Trim());
                        AddParamTexto(cmd, "dest_fone", dest_fone.Equals("") ? null : dest_fone);
                        AddParamTexto(cmd, "dest_xlgr", dest_xlgr);
                        AddParamTexto(cmd, "dest_nro", dest_nro);
                        AddParamTexto(cmd, "dest_xcpl", dest_xcpl.Equals("") ? null : dest_xcpl);
                        AddParamTexto(cmd, "dest_xbairro", dest_xbairro);
                        AddParamTexto(cmd, "dest_cmun", dest_cmun.ToString());
                        AddParamTexto(cmd, "dest_xmun", dest_xmun);
                        AddParamTexto(cmd, "dest_uf", dest_uf);
                        AddParamTexto(cmd, "dest_cep", dest_cep);
                        AddParamTexto(cmd, "dest_cpais", dest_cpais.ToString());
                        AddParamTexto(cmd, "dest_xpais", dest_xpais);

                        // A carrier id or municipality code of zero becomes null by comparing its
                        // text with "0". The other carrier fields are nulled one by one when
                        // empty, not all together when there is no carrier.
                        AddParamTexto(cmd, "transp_id", transp_id.ToString().Equals("0") ? null : transp_id.ToString());
                        AddParamTexto(cmd, "trans_xnome", trans_xnome.Equals("") ? null : trans_xnome);
                        AddParamTexto(cmd, "trans_cnpj", trans_cnpj.Equals("") ? null : trans_cnpj);
                        AddParamTexto(cmd, "trans_xinsc_est", trans_xinsc_est.Equals("") ? null : trans_xinsc_est);
                        AddParamTexto(cmd, "trans_xplaca", trans_xplaca.Equals("") ? null : trans_xplaca);
                        AddParamTexto(cmd, "trans_xend", trans_xend.Equals("") ? null : trans_xend);
                        AddParamTexto(cmd, "trans_cmun", trans_cmun.ToString().Equals("0") ? null : trans_cmun.ToString());
                        AddParamTexto(cmd, "trans_xmun", trans_xmun.Equals("") ? null : trans_xmun);
                        AddParamTexto(cmd, "trans_uf", trans_uf.Equals("") ? null : trans_uf);
                        // The freight combo index is stored as text, which is "-1" when nothing is
                        // selected.
                        AddParamTexto(cmd, "trans_vtipofrete", cbxTipFrete.SelectedIndex.ToString());

                        // Totals come from the form through Aux.ReplaceVirgula. vserv and vtnf
                        // both read edtValTotServ, and vtliq and vtliqfaturas both read
                        // edtValTotLiq.
                        AddParamTexto(cmd, "vserv", Aux.ReplaceVirgula(edtValTotServ.Text));
                        AddParamTexto(cmd, "vredbccivil", Aux.ReplaceVirgula(edtvRedBcCivil.Text));
                        // The discount, ISS and ISS ST amounts are read from the controls' Value
                        // and converted with ToString before the same replacement. The other
                        // amounts are read from Text.
                        AddParamTexto(cmd, "vdesc", Aux.ReplaceVirgula(edtTDesconto.Value.ToString()));
                        AddParamTexto(cmd, "vtnf", Aux.ReplaceVirgula(edtValTotServ.Text));
                        AddParamTexto(cmd, "vtliq", Aux.ReplaceVirgula(edtValTotLiq.Text));
                        AddParamTexto(cmd, "totalaproxtrib", Aux.ReplaceVirgula(edtValTotTributos.Text));
                        AddParamTexto(cmd, "vret_ir", Aux.ReplaceVirgula(edtValRetIR.Text));
                        AddParamTexto(cmd, "vret_pispasep", Aux.ReplaceVirgula(edtValRetPis.Text));
                        AddParamTexto(cmd, "vret_cofins", Aux.ReplaceVirgula(edtValRetCofins.Text));
                        AddParamTexto(cmd, "vret_csll", Aux.ReplaceVirgula(edtValCSLL.Text));
                        AddParamTexto(cmd, "vret_inss", Aux.ReplaceVirgula(edtVal_Inss.Text));
                        AddParamTexto(cmd, "vtliqfaturas", Aux.ReplaceVirgula(edtValTotLiq.Text));
                        AddParamTexto(cmd, "vbciss", Aux.ReplaceVirgula(edtBCvISS.Text));
                        AddParamTexto(cmd, "viss", Aux.ReplaceVirgula(edtISS.Value.ToString()));
                        AddParamTexto(cmd, "vbcstiss", Aux.ReplaceVirgula(edtBcISS_ST.Text));
                        AddParamTexto(cmd, "vstiss", Aux.ReplaceVirgula(edt_vISS_ST.Value.ToString()));

                        // infadiclt is refreshed with the issuer municipality code, as on insert.
                        AddParamTexto(cmd, "infadiclt", emi_cmun.ToString());
                        AddParamTexto(cmd, "infadic", Observacoes.Trim());
                        AddParamTexto(cmd, "tipo_cadastro", tipo_cadastro);
                        // id_nfse selects the row to update. If it matches no row, the update
                        // changes nothing and the method still returns true.
                        AddParamTexto(cmd, "id", id_nfse.ToString());

                        // Only the header update is awaited. The site update then runs
                        // synchronously on a new connection, and a failure there does not change
                        // the result.
                        await cmd.ExecuteNonQueryAsync();
                        EditarDadosObra(id_nfse);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a null field or a parse error reported by the server,
                // is shown in full and the method returns false. Unlike the other methods, nothing
                // is e-mailed.
                MessageBox.Show(ex.ToString());
            }
            return false;
        }
        #endregion
        #region REGRAS AUXILIARES

        /// <summary>
        /// Adiciona um parâmetro em texto, deixando o banco converter para o tipo da coluna
        /// </summary>
        private static void AddParamTexto(NpgsqlCommand cmd, string nome, string valor)
        {
            // NpgsqlDbType.Unknown sends the value as text with no declared type, so PostgreSQL
            // infers the type from the placeholder's context, such as the target column in the set
            // clause. A value like "12.50" bound for a numeric column is converted by the server,
            // and text it cannot parse raises an error at execution.
            NpgsqlParameter param = new NpgsqlParameter(nome, NpgsqlDbType.Unknown);
            // A null string becomes DBNull, so the column is set to SQL null. An empty string is
            // sent as it is.
            param.Value = valor == null ? (object)DBNull.Value : valor;
            // The name must match a placeholder in the command's SQL, written without the @ sign,
            // as every caller here passes it.
            cmd.Parameters.Add(param);
        }

        #endregion
    }
}
