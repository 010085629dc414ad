/*
 * Builds the rows for three order reports, either by delegating to the web service when
 * SharedVariables.apps.VersaoWeb is set or by querying PostgreSQL directly. In the database path
 * it chooses one of three SQL texts by TipoRelatorio and reads each result row into a
 * classRelatOrdemPoducaoAtrazo, attaching the bytes of an icon picked from the order phase. The
 * rows are collected in the ListRelatOrdemAtrazo property, which is also the return value.
 * Exceptions are passed to the UI dispatcher, where classAuxiliarTelas.MessagemErrosPostgres
 * decides whether the error is also emailed and shown in a message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Data.Common;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows;
using Npgsql;
using System.Windows.Media.Imaging;
using EvreVik.ViewModel;
using EvreVik.Email;
using ViewModel;
using EvreVik.classWebServiceRestFull;
using SharedVariables;

namespace EvreVik.Selects
{
    /// <summary>
    /// Keeps the report result in a public property so it can be bound to, and holds its own
    /// helpers for icon conversion, error email and the web service.
    /// </summary>
    public class SelectOrdemProducao
    {
        // Classes
        classFoto AuxImg = new classFoto();
        // Fim Classes


        // Carrega o value
        App app = (App)System.Windows.Application.Current;

        EvreVik.Email.EnviaEmailSSL e_email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        classWebOrdemProducao eOrdemProd = new classWebOrdemProducao();
        /// <summary>
        /// A new collection is assigned on every call of ListaRelatoriOrdemAtrazo, so anything
        /// bound to an earlier instance does not see later results.
        /// </summary>
        public ObservableCollection<classRelatOrdemPoducaoAtrazo> ListRelatOrdemAtrazo { get; set; }

        /// <summary>
        /// A query is chosen only for "OrdemProducaoAtrazo", "OrdemProducaoPendente" and
        /// "PedidosPendentes". Apart from the web call and the error dispatch, the work runs
        /// synchronously on the calling thread, because Open and ExecuteReader are the blocking
        /// forms.
        /// </summary>
        public async Task<ObservableCollection<classRelatOrdemPoducaoAtrazo>> ListaRelatoriOrdemAtrazo(string StrCnn, string TipoRelatorio)
        {
            ListRelatOrdemAtrazo = new ObservableCollection<classRelatOrdemPoducaoAtrazo>();

            // In web mode the list comes from classWebOrdemProducao, and StrCnn is not used.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListRelatOrdemAtrazo = await eOrdemProd.ListaRelatoriOrdemAtrazo(TipoRelatorio);
                return ListRelatOrdemAtrazo;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // produzir is qtd_pedido minus usar_estoque, where usar_estoque is the sum
                    // reserved in estoque_prod_reservado for this order and product, or 0 when
                    // nothing is reserved. qtd_faltante is produzir minus qtd_produzida. For
                    // example, 100 ordered, 30 reserved and 50 produced gives produzir 70 and
                    // qtd_faltante 20, and the row is kept because 50 < 70. Only items whose
                    // data_entrega is before now(), that are not cancelado_ordem, and whose
                    // fase_pcp lies strictly between '0' and '4' (compared as text) are included.
                    if (TipoRelatorio.Equals("OrdemProducaoAtrazo"))
                    {
                        SQL = "select id_pedido, fase_pedido, id_clifor, razaosocial, fone, id_prod, codigo, descricao, qtd_pedido, unid_uso, data_pedido, data_entrega, (qtd_pedido - usar_estoque) as produzir, qtd_produzida, ((qtd_pedido - usar_estoque) - qtd_produzida) as qtd_faltante from (select pc.fase_pedido, pc.id_pedido, pc.id_clifor, c.razaosocial, (select f.numerofone from clifor_fone f where f.id_clifor = c.id_clifor and f.f_setor = 4 LIMIT 1) as fone, pp.id_prod, p.codigo,p.descricao, pp.qtd as qtd_pedido, p.unid_uso, pc.data_pedido, pp.data_entrega, pp.qtd_produzida, CASE WHEN((select sum(qtd) as qtd from estoque_prod_reservado r where r.id_pedido = pc.id_pedido and r.id_prod = pp.id_prod) is NULL) THEN 0 else (select sum(qtd) as qtd from estoque_prod_reservado r where r.id_pedido = pc.id_pedido and r.id_prod = pp.id_prod) END as usar_estoque from pedido_prod_cliente pp, pedido_cliente pc, clifor c, produto_cad p where pp.id_pedido = pc.id_pedido and pc.id_clifor = c.id_clifor and pp.id_prod = p.id_prod and pp.data_entrega < now() and pp.cancelado_ordem = FALSE and (pc.fase_pcp > '0' and pc.fase_pcp < '4') order by pc.id_pedido, data_entrega asc) as AA where qtd_produzida < (qtd_pedido -usar_estoque) order by razaosocial, data_entrega asc";
                    }
                    else if (TipoRelatorio.Equals("OrdemProducaoPendente"))
                    {
                        SQL = "select id_pedido, fase_pedido, id_clifor, razaosocial, fone, id_prod, codigo, descricao, qtd_pedido, unid_uso, data_pedido, data_entrega, (qtd_pedido - usar_estoque) as produzir, qtd_produzida, ((qtd_pedido - usar_estoque) - qtd_produzida) as qtd_faltante from (select pc.fase_pedido, pc.id_pedido, pc.id_clifor, c.razaosocial, (select f.numerofone from clifor_fone f where f.id_clifor = c.id_clifor and f.f_setor = 4 LIMIT 1) as fone, pp.id_prod, p.codigo,p.descricao, pp.qtd as qtd_pedido, p.unid_uso, pc.data_pedido, pp.data_entrega, pp.qtd_produzida, CASE WHEN((select sum(qtd) as qtd from estoque_prod_reservado r where r.id_pedido = pc.id_pedido and r.id_prod = pp.id_prod) is NULL) THEN 0 else (select sum(qtd) as qtd from estoque_prod_reservado r where r.id_pedido = pc.id_pedido and r.id_prod = pp.id_prod) END as usar_estoque from pedido_prod_cliente pp, pedido_cliente pc, clifor c, produto_cad p where pp.id_pedido = pc.id_pedido and pc.id_clifor = c.id_clifor and pp.id_prod = p.id_prod and pp.cancelado_ordem = FALSE and (pc.fase_pcp > '0' and pc.fase_pcp < '4') order by pc.id_pedido, data_entrega asc) as AA where qtd_produzida < (qtd_pedido -usar_estoque)  order by razaosocial, data_entrega asc";
                    }
                    else if (TipoRelatorio.Equals("PedidosPendentes"))
                    {
                        SQL = "select id_pedido, fase_pedido, id_clifor, razaosocial, fone, id_prod, codigo, descricao, qtd_pedido, unid_uso, data_pedido, data_entrega, (qtd_pedido - usar_estoque) as produzir, qtd_produzida, (qtd_pedido - qtd_entregue) as qtd_faltante from (select pc.fase_pedido, pc.id_pedido, pc.id_clifor, c.razaosocial, (select f.numerofone from clifor_fone f where f.id_clifor = c.id_clifor and f.f_setor = 4 LIMIT 1) as fone, pp.id_prod, p.codigo,p.descricao, pp.qtd as qtd_pedido, pp.qtd_entregue, p.unid_uso, pc.data_pedido, pp.data_entrega, pp.qtd_produzida, CASE WHEN((select sum(qtd) as qtd from estoque_prod_reservado r where r.id_pedido = pc.id_pedido and r.id_prod = pp.id_prod) is NULL) THEN 0 else (select sum(qtd) as qtd from estoque_prod_reservado r where r.id_pedido = pc.id_pedido and r.id_prod = pp.id_prod) END as usar_estoque from pedido_prod_cliente pp, pedido_cliente pc, clifor c, produto_cad p where pp.id_pedido = pc.id_pedido and pc.id_clifor = c.id_clifor and pp.producao_auxiliar = false and pp.id_prod = p.id_prod and pc.cancelado = FALSE and pc.tipo = 'V' and (pc.fase_pedido > '3' and pc.fase_pedido < '6') order by c.razaosocial, data_entrega asc) as AA where (qtd_pedido - qtd_entregue) > 0 order by razaosocial, data_entrega asc";
                    }
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The phone is the first clifor_fone number with f_setor 4
                                    // (LIMIT 1). A client without one gets an empty string instead
                                    // of a database null.
                                    string fone = "";                                    

                                    if (!(ds1.IsDBNull(ds1.GetOrdinal("fone"))))
                                        fone = ds1.GetString(ds1.GetOrdinal("fone"));

                                    byte[] imgByte = null;
                                    ImageSource img;
                                    // Loads a 16x16 icon from the Icons assembly for the order
                                    // phase and converts it to bytes through classFoto.getByte. A
                                    // phase other than -3 or 0 to 6 matches no case and leaves
                                    // imgByte null.
                                    switch (ds1.GetInt32(ds1.GetOrdinal("fase_pedido")))
                                    {
                                        case -3:
                                            img = new BitmapImage(new Uri("pack://application:,,,/Icons;component/Imagens_16x16/star-icon16x16.png", UriKind.RelativeOrAbsolute));
                                            imgByte = AuxImg.getByte(img as BitmapImage);
                                            break;
                                        case 0:
                                            img = new BitmapImage(new Uri("pack://application:,,,/Icons;component/Imagens_16x16/delete_x_16x16.png", UriKind.RelativeOrAbsolute));
                                            imgByte = AuxImg.getByte(img as BitmapImage);
                                            break;
                                        case 1:
                                            img = new BitmapImage(new Uri("pack://application:,,,/Icons;component/Imagens_16x16/teclado-add16x16.png", UriKind.RelativeOrAbsolute));
                                            imgByte = AuxImg.getByte(img as BitmapImage);
                                            break;
                                        case 2:
                                            img = new BitmapImage(new Uri("pack://application:,,,/Icons;component/Imagens_16x16/Hourglass16x16.png", UriKind.RelativeOrAbsolute));
                                            imgByte = AuxImg.getByte(img as BitmapImage);
                                            break;
                                        case 3:
                                            img = new BitmapImage(new Uri("pack://application:,,,/Icons;component/Imagens_16x16/vendas_16x16.png", UriKind.RelativeOrAbsolute));
                                            imgByte = AuxImg.getByte(img as BitmapImage);
                                            break;
                                        case 4:
                                            img = new BitmapImage(new Uri("pack://application:,,,/Icons;component/Imagens_16x16/trabalho_16x16.png", UriKind.RelativeOrAbsolute));
                                            imgByte = AuxImg.getByte(img as BitmapImage);
                                            break;
                                        case 5:
                                            img = new BitmapImage(new Uri("pack://application:,,,/Icons;component/Imagens_16x16/palet-04-20x20.png", UriKind.RelativeOrAbsolute));
                                            imgByte = AuxImg.getByte(img as BitmapImage);
                                            break;
                                        case 6:
                                            img = new BitmapImage(new Uri("pack://application:,,,/Icons;component/Imagens_16x16/caminhao_vm_16x16.png", UriKind.RelativeOrAbsolute));
                                            imgByte = AuxImg.getByte(img as BitmapImage);
                                            break;

                                    }

                                    // The arguments must follow the classRelatOrdemPoducaoAtrazo
                                    // constructor order. fase_pedido goes in as the raw number
                                    // next to its icon bytes, and qtd_faltante carries the meaning
                                    // set by whichever query ran.
                                    ListRelatOrdemAtrazo.Add(new classRelatOrdemPoducaoAtrazo(ds1.GetInt32(ds1.GetOrdinal("fase_pedido")),
                                                                                              imgByte,
                                                                                              ds1.GetInt32(ds1.GetOrdinal("id_pedido")),
                                                                                              ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                                              ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                                                                              fone,
                                                                                              ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                                                                              ds1.GetString(ds1.GetOrdinal("codigo")),
                                                                                              ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                                              ds1.GetDecimal(ds1.GetOrdinal("qtd_pedido")),
                                                                                              ds1.GetDecimal(ds1.GetOrdinal("qtd_faltante")),
                                                                                              ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                                                                              ds1.GetDateTime(ds1.GetOrdinal("data_pedido")),
                                                                                              ds1.GetDateTime(ds1.GetOrdinal("data_entrega"))
                                                                                             )
                                                                        );
                                    imgByte = null;

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The handler is queued on the WPF dispatcher so the message box opens on the
                    // UI thread. Rows added before the failure stay in the list returned below.
                    await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        //Caso ainda ocorra os erros de conexão vai exibir a mensagem abaixo
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            // This runs only when MessagemErrosPostgres returns false for the
                            // error text.
                            e_email.EnviaErro("SelectOrdemProducao - ListaRelatoriOrdemAtrazo()", ex.ToString());
                            MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }));
                }
            }
            // In the database path the list is empty when the query finds no rows or fails before
            // the first row is read.
            return ListRelatOrdemAtrazo;
        }
        

    }
}
