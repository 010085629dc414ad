/*
 * Inserts a product–supplier link into produto_fornecedor: product id, supplier id, the supplier's
 * code and the unit. When SharedVariables.apps.VersaoWeb is set it goes through classWebImportNFe;
 * otherwise it runs a parameterized Npgsql insert. Either way it returns true on success.
 */
using EvreVik.Email;
using EvreVik.classWebServiceRestFull;
using Npgsql;
using System;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;


namespace EvreVik.sql_Insert
{
    public class Inserts_ImportNFe
    {
        App app = Application.Current as App;
        EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        classWebImportNFe wImport = new classWebImportNFe();

        public async Task<bool> InsertProdutoFornec(string StrConn, int id_prod, int id_clifor, string cod_fornecedor, string Unidade)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                // In web mode, both ids are passed to the web client as strings.
                return await wImport.InsertProdutoFornec(id_prod.ToString(), id_clifor.ToString(), cod_fornecedor, Unidade);
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {

                    // The connection is opened outside the try, so a connection failure surfaces
                    // as an exception; only a failed ExecuteNonQuery produces false.
                    Conex1.Open();

                    string INSERT = "insert into  produto_fornecedor (id_prod, id_clifor, cod_fornecedor, unid)" +
                            " values ( @id_prod, @id_clifor, @cod_fornecedor, @unid ) ";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_prod", id_prod);
                        pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                        pgCom.Parameters.AddWithValue("cod_fornecedor", cod_fornecedor);
                        pgCom.Parameters.AddWithValue("unid", Unidade);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // This catch neither sets SharedVariables.apps.ErrosSQL nor writes to
                            // the console. It only emails the error, and only when
                            // MessagemErrosPostgres returns false.
                            if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            {
                                email.EnviaErro("Inserts_ImportNFe - InsertProdutoFornec()", ex.ToString());
                            }
                            return false;
                        }
                    }
                }
            }
        }

    }
}
