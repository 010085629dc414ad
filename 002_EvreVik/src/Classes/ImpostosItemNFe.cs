using EvreVik.ViewModel;
using Npgsql;
using System;

namespace EvreVik.Classes
{
    /// <summary>
    /// Reads and writes the invoice line the item detail window is editing
    /// (SharedVariables.apps.id_prod_nfe). The calculators below run on worker threads while the
    /// window opens; each reads the line's values and rates, computes one tax by the NF-e rules
    /// and writes the result back to nfe_produtos, from where the window then loads the line.
    /// </summary>
    public abstract class classImpostoItemNFe
    {
        protected decimal valor_total, vdesc, vfrete, vseg, voutro, ipi_vipi, vicms;
        protected decimal picms, predbc, ipi_pipi, pis_ppis, cofins_pcofins, pcredsn, pmvast, predbcst, picmsst;
        protected decimal picms_uf_dest, picms_inter, pfcp_uf_dest;
        protected string icms_cst = "";

        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        protected int IdLinha { get { return SharedVariables.apps.id_prod_nfe; } }

        /// <summary>
        /// Operation value of the line: products less discount plus freight, insurance and
        /// other costs.
        /// </summary>
        protected decimal ValorOperacao { get { return valor_total - vdesc + vfrete + vseg + voutro; } }

        protected bool LerLinha()
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT * from nfe_produtos where id = @id", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id", IdLinha);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (!ds1.Read()) return false;
                            valor_total = Valor(ds1["valor_total"]);
                            vdesc = Valor(ds1["vdesc"]);
                            vfrete = Valor(ds1["vfrete"]);
                            vseg = Valor(ds1["vseg"]);
                            voutro = Valor(ds1["voutro"]);
                            ipi_vipi = Valor(ds1["ipi_vipi"]);
                            vicms = Valor(ds1["vicms"]);
                            picms = Valor(ds1["picms"]);
                            predbc = Valor(ds1["predbc"]);
                            ipi_pipi = Valor(ds1["ipi_pipi"]);
                            pis_ppis = Valor(ds1["pis_ppis"]);
                            cofins_pcofins = Valor(ds1["cofins_pcofins"]);
                            pcredsn = Valor(ds1["pcredsn"]);
                            pmvast = Valor(ds1["pmvast"]);
                            predbcst = Valor(ds1["predbcst"]);
                            picmsst = Valor(ds1["picmsst"]);
                            picms_uf_dest = Valor(ds1["picms_uf_dest"]);
                            picms_inter = Valor(ds1["picms_inter"]);
                            pfcp_uf_dest = Valor(ds1["pfcp_uf_dest"]);
                            icms_cst = ds1["icms_cst"].ToString();
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        email.EnviaErro(GetType().Name + " - LerLinha()", ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes the given columns of the line; values go as untyped parameters, converted by the
        /// server to each column's type.
        /// </summary>
        protected void Gravar(params object[] ColunaValor)
        {
            string set = "";
            for (int i = 0; i < ColunaValor.Length; i += 2)
                set += (set.Length > 0 ? ", " : "") + ColunaValor[i] + " = @" + ColunaValor[i];

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("update nfe_produtos set " + set + " where id = @id", Conex1))
                    {
                        for (int i = 0; i < ColunaValor.Length; i += 2)
                            Cmd1.Parameters.Add(new NpgsqlParameter((string)ColunaValor[i], NpgsqlTypes.NpgsqlDbType.Unknown)
                            {
                                Value = Convert.ToDecimal(ColunaValor[i + 1]).ToString(System.Globalization.CultureInfo.InvariantCulture)
                            });
                        Cmd1.Parameters.AddWithValue("id", IdLinha);
                        Cmd1.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        email.EnviaErro(GetType().Name + " - Gravar()", ex.ToString());
                }
            }
        }

        protected static decimal Valor(object v)
        {
            if (v == null || v is DBNull || v.ToString().Trim().Equals("")) return 0;
            return Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        protected static decimal Arred(decimal v) { return Math.Round(v, 2, MidpointRounding.AwayFromZero); }
    }

    /// <summary>
    /// ICMS of the line: base = operation value (plus IPI for a final consumer), reduced by
    /// predbc; value = base x picms. A line without ICMS rate is left as it is.
    /// </summary>
    public class classImpostoICMS : classImpostoItemNFe
    {
        public void CalculodoICMS(classNFeCabecalho cab)
        {
            if (!LerLinha() || picms <= 0) return;
            decimal vbc = ValorOperacao + (cab != null && cab.ind_final == 1 ? ipi_vipi : 0);
            vbc = Arred(vbc * (1 - predbc / 100));
            Gravar("vbc", vbc, "vicms", Arred(vbc * picms / 100));
        }
    }

    /// <summary>
    /// IPI of the line: base = products plus freight, insurance and other costs; value = base x
    /// ipi_pipi. A line without IPI rate is left as it is.
    /// </summary>
    public class classImpostoIPI : classImpostoItemNFe
    {
        public void CalculoIPl(classNFeCabecalho cab)
        {
            if (!LerLinha() || ipi_pipi <= 0) return;
            decimal bc = Arred(valor_total + vfrete + vseg + voutro);
            Gravar("ipi_bc", bc, "ipi_vipi", Arred(bc * ipi_pipi / 100));
        }
    }

    /// <summary>
    /// PIS of the line: base = products less discount; value = base x pis_ppis.
    /// </summary>
    public class classImpostoPIS : classImpostoItemNFe
    {
        public void CalculoPIS(classNFeCabecalho cab)
        {
            if (!LerLinha() || pis_ppis <= 0) return;
            decimal bc = Arred(valor_total - vdesc);
            Gravar("pis_vbc", bc, "pis_vpis", Arred(bc * pis_ppis / 100));
        }
    }

    /// <summary>
    /// COFINS of the line: base = products less discount; value = base x cofins_pcofins.
    /// </summary>
    public class classImpostoCOFINS : classImpostoItemNFe
    {
        public void CalculoCOFINS(classNFeCabecalho cab)
        {
            if (!LerLinha() || cofins_pcofins <= 0) return;
            decimal bc = Arred(valor_total - vdesc);
            Gravar("cofins_vbc", bc, "cofins_vcofins", Arred(bc * cofins_pcofins / 100));
        }
    }

    /// <summary>
    /// Simples Nacional (CSOSN) credit of the line: (products less discount) x pcredsn.
    /// </summary>
    public class classImpostoCSOSN : classImpostoItemNFe
    {
        public void CalculadoCSOSN(classNFeCabecalho cab)
        {
            if (!LerLinha() || pcredsn <= 0) return;
            Gravar("vcredicmssn", Arred((valor_total - vdesc) * pcredsn / 100));
        }
    }

    /// <summary>
    /// ICMS ST of the line: base = (operation value + IPI) raised by the MVA and reduced by
    /// predbcst; value = base x picmsst less the line's own ICMS, never below zero. A line
    /// without ST rate is left as it is.
    /// </summary>
    public class classImpostoICMSST : classImpostoItemNFe
    {
        public void CalculodoICMSST(classNFeCabecalho cab)
        {
            if (!LerLinha() || picmsst <= 0) return;
            decimal vbcst = Arred((ValorOperacao + ipi_vipi) * (1 + pmvast / 100) * (1 - predbcst / 100));
            decimal vicmsst = Arred(vbcst * picmsst / 100 - vicms);
            Gravar("vbcst", vbcst, "vicmsst", vicmsst < 0 ? 0 : vicmsst);
        }
    }

    /// <summary>
    /// ICMS owed to the destination state on an interstate sale to a final consumer who does not
    /// pay ICMS (EC 87/2015): base = operation value + IPI; destination share = base x
    /// (picms_uf_dest - picms_inter), all of it to the destination state; FCP = base x
    /// pfcp_uf_dest. Other invoices are left as they are. The caller also passes whether the NCM
    /// is in chapter 72 or 73; none of these rules depends on it.
    /// </summary>
    public class classICMSUFDestino : classImpostoItemNFe
    {
        public void GetProdutoNCM(classNFeCabecalho cab, bool NCMCapitulo72ou73)
        {
            if (cab == null || cab.ind_final != 1 || cab.id_dest != 2 || cab.ind_ie_dest != 9) return;
            if (!LerLinha()) return;
            decimal bc = Arred(ValorOperacao + ipi_vipi);
            decimal dif = picms_uf_dest - picms_inter;
            Gravar("vbc_uf_dest", bc, "vbc_fcpuf_dest", bc,
                "vicms_uf_dest", dif > 0 ? Arred(bc * dif / 100) : 0, "vicms_uf_remet", 0,
                "vfcp_uf_dest", Arred(bc * pfcp_uf_dest / 100));
        }
    }

    /// <summary>
    /// Simples Nacional ICMS credit from a unit value and a quantity: credit = value x quantity x
    /// pcredsn of the line, written as its vcredicmssn. The caller passes a flag and the unit
    /// value again; the result depends on neither.
    /// </summary>
    public class classImpostoSN : classImpostoItemNFe
    {
        public void cSN(bool Flag, double ValorUnitario, double Quantidade, double ValorUnitario2)
        {
            if (!LerLinha() || pcredsn <= 0) return;
            Gravar("vcredicmssn", Arred((decimal)ValorUnitario * (decimal)Quantidade * pcredsn / 100));
        }
    }
}
