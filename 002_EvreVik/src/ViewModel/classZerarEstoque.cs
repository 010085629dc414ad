/*
 * Resets the stock of one stock type for every product. For types other than 4, it reads the
 * current quantities through SelectEstoque.ListaEstoquePorAx and posts one manual ("M") movement
 * per product through InsertEstoque, awaiting each before the next. For type 4 it runs two direct
 * SQL statements through ClassUpdate instead. The result is true when every step finishes and
 * false on any exception.
 */
using EvreVik.Selects;
using EvreVik.sql_Insert;
using System;
using System.Threading.Tasks;
using ViewModel;

namespace EvreVik.ViewModel
{
    public class classZerarEstoque
    {
        SelectEstoque s_Estoq = new SelectEstoque();
        InsertEstoque i_Estoque = new InsertEstoque();
        ClassUpdate sql = new ClassUpdate();
        public async Task<bool> ZerarEstoque(string StrCnn, int TipoEstoque, string NomeUser, int id_user)
        {
            try
            {
                if (TipoEstoque != 4)
                {
                    foreach (classEstoque item in s_Estoq.ListaEstoquePorAx(StrCnn, TipoEstoque))
                    {
                        // A negative quantity posts an "E" of its absolute value, and any other
                        // quantity posts an "S" of the same value. For example, -5 posts "E" 5, 7
                        // posts "S" 7, and 0 falls into the else branch and posts "S" 0.
                        if (item.qtd < 0)
                        {
                            await i_Estoque.InsertEstoqueMovimentos(StrCnn,
                                            "E",
                                            "M",
                                            item.id_prod,
                                            item.qtd * -1,
                                            TipoEstoque,
                                            NomeUser,
                                            id_user,
                                            "",
                                            0);
                        }
                        else
                        {
                            await i_Estoque.InsertEstoqueMovimentos(StrCnn,
                                            "S",
                                            "M",
                                            item.id_prod,
                                            item.qtd,
                                            TipoEstoque,
                                            NomeUser,
                                            id_user,
                                            "",
                                            0);

                        }
                    }
                }
                else
                {

                    // Type 4 skips movements entirely. It writes qtd '0' straight into the estoque
                    // rows with id_ax 4 and then deletes every row of estoque_prod_reservado, for
                    // all products.
                    await sql.ExcSql(StrCnn, "update estoque set qtd='0' where id_ax ='4';");
                    await sql.ExcSql(StrCnn, "delete from estoque_prod_reservado;");
                }

                return true;

            }
            catch (Exception)
            {

                // The exception is swallowed without a message. Nothing here undoes movements
                // already posted before the failure.
                return false;
            }
        }
    }
}
