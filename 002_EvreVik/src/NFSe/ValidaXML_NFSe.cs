using EvreVik.NFSe;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;

namespace EvreVik.CadNFe
{
    /// <summary>
    /// Checks an NFS-e before its XML is built. Each problem becomes an error entry whose tag the
    /// NFS-e window acts on when the entry is double-clicked: "add_servico" (no service line),
    /// "vunit" (a line without unit value; id_prod carries the line id), "trans_vtipofrete"
    /// (freight mode not chosen) and "cobranca" (no titles).
    /// </summary>
    public class ValidaXML_NFSe
    {
        private const string ImgErro = "/Icons;component/ImagensComum\\erro.png";

        public ObservableCollection<classListaErroNFe> ValidaInfoXML(string StrConn, classListNFSCab c)
        {
            var ListaErros = new ObservableCollection<classListaErroNFe>();
            if (c == null) return ListaErros;

            SelectNFS_Servicos s_Servicos = new SelectNFS_Servicos();
            var Servicos = s_Servicos.ListaNFSeServ(StrConn, c.id, 0);
            if (Servicos.Count == 0)
            {
                ListaErros.Add(new classListaErroNFe(ImgErro, "Serviço não Informado",
                    "Você deve adicionar ao menos um serviço na nota fiscal!", "add_servico", 0));
            }
            foreach (classListServicos s in Servicos)
            {
                if (s.vunit <= 0)
                {
                    ListaErros.Add(new classListaErroNFe(ImgErro, "Valor Unitário do Serviço",
                        "O valor unitário do serviço: " + s.cserv.ToString() + " - " + s.xserv + " deve ser informado", "vunit", s.id));
                }
            }

            if (c.trans_vtipofrete < 0)
            {
                ListaErros.Add(new classListaErroNFe(ImgErro, "Modalidade do Frete",
                    "O campo Modalidade do Frete deve ser informado", "trans_vtipofrete", 0));
            }

            if (ContaTitulos(StrConn, c.id) == 0)
            {
                ListaErros.Add(new classListaErroNFe(ImgErro, "Cobranças",
                    "Não foi gerado duplicatas para essa Nota Fiscal!", "cobranca", 0));
            }

            return ListaErros;
        }

        private int ContaTitulos(string StrConn, int id_nfs)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(
                        "select count(*) from nfe_duplicata where id_nfs = @id_nfs and coalesce(cancelado,false) = false", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfs", id_nfs);
                        return Convert.ToInt32(Cmd1.ExecuteScalar());
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        email.EnviaErro("ValidaXML_NFSe - ContaTitulos()", ex.ToString());
                    return 0;
                }
            }
        }

        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
    }
}
