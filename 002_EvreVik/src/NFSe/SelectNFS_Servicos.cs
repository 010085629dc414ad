using Npgsql;
using System;
using System.Collections.ObjectModel;

namespace EvreVik.NFSe
{
    /// <summary>
    /// The service lines of an NFS-e (nfs_servicos): listing them, deleting one, the newest id and
    /// the totals summed over an invoice. Every call is synchronous, as the NFS-e window calls them.
    /// </summary>
    public class SelectNFS_Servicos
    {
        public ObservableCollection<classListServicos> ListNFSeServ { get; set; }

        /// <summary>
        /// The lines of invoice id_nfs in item order; with id other than 0 only the line with that
        /// id, whatever its invoice.
        /// </summary>
        public ObservableCollection<classListServicos> ListaNFSeServ(string StrCnn, int id_nfs, int id)
        {
            ListNFSeServ = new ObservableCollection<classListServicos>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = id != 0
                        ? "SELECT * from nfs_servicos where id = @id"
                        : "SELECT * from nfs_servicos where id_nfs = @id_nfs order by nitem, id";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        if (id != 0) Cmd1.Parameters.AddWithValue("id", id);
                        else Cmd1.Parameters.AddWithValue("id_nfs", id_nfs);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                            {
                                ListNFSeServ.Add(new classListServicos(
                                    Inteiro(ds1["id"]), Inteiro(ds1["id_nfs"]), Inteiro(ds1["id_prod"]), Inteiro(ds1["nitem"]),
                                    Inteiro(ds1["cserv"]), Inteiro(ds1["clcserv"]), Inteiro(ds1["id_servico"]), ds1["xserv"].ToString(),
                                    Inteiro(ds1["localtributacao"]), Inteiro(ds1["localverifresserv"]), ds1["utrib"].ToString(),
                                    Valor(ds1["qtrib"]), Valor(ds1["vunit"]), Valor(ds1["vserv"]), Valor(ds1["vdesc"]),
                                    Valor(ds1["vbciss"]), Valor(ds1["piss"]), Valor(ds1["viss"]),
                                    Valor(ds1["vbcinss"]), Valor(ds1["pretinss"]), Valor(ds1["vretinss"]), Valor(ds1["vred"]),
                                    Valor(ds1["vbcret_ir"]), Valor(ds1["pret_ir"]), Valor(ds1["vret_ir"]),
                                    Valor(ds1["vbccofins"]), Valor(ds1["pretcofins"]), Valor(ds1["vretcofins"]),
                                    Valor(ds1["vbccsll"]), Valor(ds1["pretcsll"]), Valor(ds1["vretcsll"]),
                                    Valor(ds1["vbcpispasep"]), Valor(ds1["pretpispasep"]), Valor(ds1["vretpispasep"]),
                                    Valor(ds1["totalaproxtribserv"]), Valor(ds1["vredbcst"]), Valor(ds1["vbcst"]),
                                    Valor(ds1["pissst"]), Valor(ds1["vissst"]), Inteiro(ds1["presp_issqn"])));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        email.EnviaErro("SelectNFS_Servicos - ListaNFSeServ()", ex.ToString());
                }
            }
            return ListNFSeServ;
        }

        /// <summary>
        /// Deletes the service line whose id is given.
        /// </summary>
        public bool DeletarItem(string StrCnn, int id)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("delete from nfs_servicos where id = @id", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id", id);
                        Cmd1.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        email.EnviaErro("SelectNFS_Servicos - DeletarItem()", ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// The highest service line id, 0 when there is none.
        /// </summary>
        public int SelectMaxID(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("select coalesce(max(id),0) from nfs_servicos", Conex1))
                    {
                        return Convert.ToInt32(Cmd1.ExecuteScalar());
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        email.EnviaErro("SelectNFS_Servicos - SelectMaxID()", ex.ToString());
                    return 0;
                }
            }
        }

        /// <summary>
        /// One row with the totals of the service lines of invoice id_nfs.
        /// </summary>
        public ObservableCollection<classTotaisNFSe> TotaisNFSe(string StrCnn, int id_nfs)
        {
            var Totais = new ObservableCollection<classTotaisNFSe>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(
                        "select coalesce(sum(vserv),0) as vserv, coalesce(sum(vdesc),0) as vdesc, coalesce(sum(viss),0) as viss," +
                        " coalesce(sum(vbciss),0) as vbciss, coalesce(sum(vretinss),0) as vretinss, coalesce(sum(vretcofins),0) as vretcofins," +
                        " coalesce(sum(vretcsll),0) as vretcsll, coalesce(sum(vretpispasep),0) as vretpispasep," +
                        " coalesce(sum(totalaproxtribserv),0) as totalaproxtribserv, coalesce(sum(vret_ir),0) as vret_ir," +
                        " coalesce(sum(vbcst),0) as vbcstiss, coalesce(sum(vissst),0) as vstiss" +
                        " from nfs_servicos where id_nfs = @id_nfs", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfs", id_nfs);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                            {
                                Totais.Add(new classTotaisNFSe(Valor(ds1["vserv"]), Valor(ds1["vdesc"]), Valor(ds1["viss"]),
                                    Valor(ds1["vbciss"]), Valor(ds1["vretinss"]), Valor(ds1["vretcofins"]), Valor(ds1["vretcsll"]),
                                    Valor(ds1["vretpispasep"]), Valor(ds1["totalaproxtribserv"]), Valor(ds1["vret_ir"]),
                                    Valor(ds1["vbcstiss"]), Valor(ds1["vstiss"])));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        email.EnviaErro("SelectNFS_Servicos - TotaisNFSe()", ex.ToString());
                }
            }
            return Totais;
        }

        // Some code columns are kept as text; an empty or null one reads as 0.
        private static int Inteiro(object v)
        {
            if (v == null || v is DBNull || v.ToString().Trim().Equals("")) return 0;
            return Convert.ToInt32(v);
        }

        private static decimal Valor(object v)
        {
            if (v == null || v is DBNull) return 0;
            return Convert.ToDecimal(v);
        }

        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
    }
}
