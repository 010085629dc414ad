/*
 * Saves customer/supplier records and their phone numbers, choosing between two routes through the
 * shared flag SharedVariables.apps.VersaoWeb. When the flag is set, records are serialized into
 * hand-built JSON and passed to the REST helper classes. When it is clear, each record is written
 * with a parameterized PostgreSQL INSERT through Npgsql. Both methods return false at the first
 * failure and true only when every item was handled. No transaction spans the items, so rows
 * written before a failure stay in the database.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using NpgsqlTypes;
using System.Data.SqlClient;
using EvreVik.ViewModel;
using ViewModel;
using System.Windows;
using System.Globalization;
using EvreVik.classWebServiceRestFull;
using System.Threading.Tasks;

namespace EvreVik.sql_Insert
{
    public class InsertCadClifor
    {
        /// <summary>
        /// Used only to run the sequence resync after a primary-key clash; its own connection
        /// handling depends on ExcSql.
        /// </summary>
        ClassUpdate sql = new ClassUpdate();
        /// <summary>
        /// Returns true when every record in the list was inserted, or when the web call succeeds.
        /// An empty list returns true on the database route, because the loop never runs.
        /// </summary>
        public async Task<bool> InsertClifor(string StrConn, List<classListClifor> ListClifor)
        {

            // On the web route the whole list travels in one request, so success or failure
            // applies to the batch as a whole rather than to each record.
            if (SharedVariables.apps.VersaoWeb)
            {
                webCliforList wClifor = new webCliforList();
                // "I" selects the insert operation of CRUD. If CriaStringJson fails, it returns an
                // empty string, and that empty string is what gets sent.
                return await wClifor.CRUD("I",CriaStringJson(ListClifor));                
            }
            else
            {

                // Each record opens and disposes its own connection. An early return inside the
                // loop therefore leaves the earlier records committed and skips the later ones.
                foreach (classListClifor c in ListClifor)
                {

                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                    {
                        Conex1.Open();

                        // Lists 49 columns, and each parameter carries the same name as its
                        // column. id_clifor is left out, so the database assigns it from its
                        // sequence. Adding a column means adding both the column name and a
                        // matching AddWithValue below.
                        string INSERT = "insert into  clifor "
                            + "(tipojuridico,"          //1
                            + "razaosocial,"            //2
                            + "nomefantasia,"           //3
                            + "cnpj_cpf,"               //4
                            + "inscricao_ci,"           //5
                            + "logradouro,"             //6
                            + "numero,"                 //7
                            + "complemento,"            //8
                            + "bairro,"                 //9
                            + "cep,"                    //10
                            + "uf,"                     //11
                            + "codcidade,"              //12
                            + "cidade,"                 //13
                            + "ramoatividade,"          //14
                            + "estadocivil,"            //15
                            + "limitedecredito,"        //16
                            + "transportadorpadrao,"    //17
                            + "default_pagtofrete,"     //18
                            + "cad_transportador,"      //19
                            + "cad_fornecedor,"         //20
                            + "cad_representante,"      //21
                            + "cad_cliente,"            //22
                            + "data_nascto,"            //23
                            + "id_prazopagamento,"      //24
                            + "tabela_desconto,"        //25
                            + "sitcadastro,"            //26
                            + "prazoentrega,"           //27
                            + "usar_ccorrente,"         //28
                            + "abc,"                    //29
                            + "carteira,"               //30
                            + "placa_transp,"           //31
                            + "placauf_transp,"         //32
                            + "transp_rntc,"            //33
                            + "desconto_modo,"          //34
                            + "inscricao_municipal,"    //35
                            + "identidade,"             //36
                            + "filiacao_mae,"           //37
                            + "filiacao_pai,"           //38
                            + "nfe_crtribut,"           //39
                            + "criado_modificado,"      //40
                            + "nfse_regimeespecial,"    //41
                            + "nfse_incentivocultural," //42
                            + "www, "             //43
                            + "cfop, "            //44
                            + "uf_ibge, "         //45 
                            + "ind_pres, "        //46
                            + "crt, "             //47
                            + "ind_ie_dest, "    //48
                            + "cont_contab)"        //49
                            + "values ("
                            + "@tipojuridico,"
                            + "@razaosocial,"
                            + "@nomefantasia,"
                            + "@cnpj_cpf,"
                            + "@inscricao_ci, "
                            + "@logradouro,"
                            + "@numero,"
                            + "@complemento,"
                            + "@bairro,"
                            + "@cep,"
                            + "@uf,"
                            + "@codcidade,"
                            + "@cidade,"
                            + "@ramoatividade, "
                            + "@estadocivil,"
                            + "@limitedecredito,"
                            + "@transportadorpadrao,"
                            + "@default_pagtofrete,"
                            + "@cad_transportador,"
                            + "@cad_fornecedor,"
                            + "@cad_representante,"
                            + "@cad_cliente,"
                            + "@data_nascto,"
                            + "@id_prazopagamento,"
                            + "@tabela_desconto,"
                            + "@sitcadastro,"
                            + "@prazoentrega,"
                            + "@usar_ccorrente,"
                            + "@abc,"
                            + "@carteira,"
                            + "@placa_transp,"
                            + "@placauf_transp,"
                            + "@transp_rntc,"
                            + "@desconto_modo,"
                            + "@inscricao_municipal,"
                            + "@identidade,"
                            + "@filiacao_mae,"
                            + "@filiacao_pai,"
                            + "@nfe_crtribut,"
                            + "@criado_modificado,"
                            + "@nfse_regimeespecial,"
                            + "@nfse_incentivocultural,"
                            + "@www,"
                            + "@cfop,"
                            + "@uf_ibge,"
                            + "@ind_pres,"
                            + "@crt,"
                            + "@ind_ie_dest,"
                            + "@cont_contab)";

                       using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                       {

                       pgCom.Parameters.AddWithValue("tipojuridico", c.tipojuridico);
                       // Only razaosocial is cleaned: embedded line breaks are removed and the
                       // ends are trimmed, so "ACME\r\nLtda " is stored as "ACMELtda". Every other
                       // text field is stored exactly as given.
                       pgCom.Parameters.AddWithValue("razaosocial", c.razaosocial.Replace(Environment.NewLine,"").Trim());
                       pgCom.Parameters.AddWithValue("nomefantasia", c.nomefantasia);
                       pgCom.Parameters.AddWithValue("cnpj_cpf", c.cnpj_cpf);
                       pgCom.Parameters.AddWithValue("inscricao_ci", c.inscricao_ci);
                       pgCom.Parameters.AddWithValue("logradouro", c.logradouro);
                       pgCom.Parameters.AddWithValue("numero", c.numero);
                       pgCom.Parameters.AddWithValue("complemento", c.complemento);
                       pgCom.Parameters.AddWithValue("bairro", c.bairro);
                       pgCom.Parameters.AddWithValue("cep", c.cep);
                       pgCom.Parameters.AddWithValue("uf", c.uf);
                       pgCom.Parameters.AddWithValue("codcidade", c.codcidade);
                       pgCom.Parameters.AddWithValue("cidade", c.cidade);
                       pgCom.Parameters.AddWithValue("ramoatividade", c.ramoatividade);
                       pgCom.Parameters.AddWithValue("estadocivil", c.estadocivil);
                       pgCom.Parameters.AddWithValue("limitedecredito", c.limitedecredito);
                       pgCom.Parameters.AddWithValue("transportadorpadrao", c.transportadorpadrao);
                       pgCom.Parameters.AddWithValue("default_pagtofrete", c.default_pagtofrete);
                       pgCom.Parameters.AddWithValue("cad_transportador", c.cad_transportador);
                       pgCom.Parameters.AddWithValue("cad_fornecedor", c.cad_fornecedor);
                       pgCom.Parameters.AddWithValue("cad_representante", c.cad_representante);
                       pgCom.Parameters.AddWithValue("cad_cliente", c.cad_cliente);

                        // An empty string is stored as NULL. Any other value must be in exactly
                        // dd/MM/yyyy form, e.g. "05/03/1990" becomes 5 March 1990. The parse
                        // happens before the try block, so a malformed date leaves the method as
                        // an exception instead of a false result.
                        if (c.data_nascto.Equals(""))
                            pgCom.Parameters.AddWithValue("data_nascto", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("data_nascto", DateTime.ParseExact(c.data_nascto, "dd/MM/yyyy", CultureInfo.InvariantCulture));

                        pgCom.Parameters.AddWithValue("id_prazopagamento", c.id_prazopagamento);
                        pgCom.Parameters.AddWithValue("tabela_desconto", c.tabela_desconto);
                        // New records are always stored with situation "A", whatever value the
                        // object carries; the JSON route sends the same fixed value.
                        pgCom.Parameters.AddWithValue("sitcadastro", "A");
                        pgCom.Parameters.AddWithValue("prazoentrega", c.prazoentrega);
                        pgCom.Parameters.AddWithValue("usar_ccorrente", c.usar_ccorrente);
                        pgCom.Parameters.AddWithValue("abc", c.abc);
                        // A carteira of 0 is stored as NULL, while any non-zero value is stored as
                        // is.
                        if(c.carteira == 0)
                            pgCom.Parameters.AddWithValue("carteira", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("carteira", c.carteira);
                        pgCom.Parameters.AddWithValue("placa_transp", c.placa_transp);
                       pgCom.Parameters.AddWithValue("placauf_transp", c.placauf_transp);
                        if (!string.IsNullOrEmpty(c.transp_rntc) || c.transp_rntc.Equals(""))
                            pgCom.Parameters.AddWithValue("transp_rntc", c.transp_rntc);
                        else
                            pgCom.Parameters.AddWithValue("transp_rntc", DBNull.Value);
                        pgCom.Parameters.AddWithValue("desconto_modo", c.desconto_modo);
                        // A null or empty municipal registration is stored as NULL rather than as
                        // an empty string.
                        if (string.IsNullOrEmpty(c.inscricao_municipal))
                            pgCom.Parameters.AddWithValue("inscricao_municipal", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("inscricao_municipal", c.inscricao_municipal);
                        pgCom.Parameters.AddWithValue("identidade", c.identidade);
                        pgCom.Parameters.AddWithValue("filiacao_mae", c.filiacao_mae);
                        pgCom.Parameters.AddWithValue("filiacao_pai", c.filiacao_pai);
                        pgCom.Parameters.AddWithValue("nfe_crtribut", c.nfe_crtribut);
                        pgCom.Parameters.AddWithValue("criado_modificado", c.criado_modificado);
                        pgCom.Parameters.AddWithValue("nfse_regimeespecial", c.nfse_regimeespecial);
                        pgCom.Parameters.AddWithValue("nfse_incentivocultural", c.nfse_incentivocultural);
                       pgCom.Parameters.AddWithValue("www", c.www);
                       pgCom.Parameters.AddWithValue("cfop", c.cfop);
                       pgCom.Parameters.AddWithValue("uf_ibge", c.uf_ibge);
                        pgCom.Parameters.AddWithValue("ind_pres", c.ind_pres);
                        pgCom.Parameters.AddWithValue("crt", c.crt);
                        // -1 is the in-memory marker for no value and becomes NULL in the column;
                        // the JSON route maps -1 the same way.
                        if (c.ind_ie_dest == -1)
                            pgCom.Parameters.AddWithValue("ind_ie_dest", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("ind_ie_dest", c.ind_ie_dest);

                        pgCom.Parameters.AddWithValue("cont_contab", c.cont_contab);

                        try
                        {                            
                            // Executes synchronously on the open connection, even though the
                            // method itself is async.
                            pgCom.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // A primary-key clash is recognized by finding the constraint name
                            // clifor_pkey in the exception text. Other failures fall through to
                            // the console write.
                            if (ex.ToString().Contains("clifor_pkey"))
                            {
                                // Moves the sequence clifor_id_clifor_seq to the current
                                // max(id_clifor), so a later insert draws a fresh id. The record
                                // that failed is not retried, and the method still returns false.
                                await sql.ExcSql(StrConn, "select setval('clifor_id_clifor_seq', (select max(id_clifor) from clifor));");
                                return false;
                            }
                            // Any other error is only written to the console. The caller receives
                            // false, and the records that follow in the list are not attempted.
                            Console.WriteLine(ex.ToString());
                            return false;
                        }
                       }
                    }
                }

                // Reached only after every record's INSERT ran without an exception.
                return true;
            }

          
        }

        /// <summary>
        /// Builds a JSON array by string concatenation, with every value written as a quoted
        /// string, numbers and booleans included via ToString. Values are inserted as they stand,
        /// without escaping.
        /// </summary>
        string CriaStringJson(List<classListClifor> ListClifor)
        {
            // Doubles as the "first element" test: while json is still empty, the next object
            // opens the array with "[" instead of a separating ",".
            string json = "";
            try
            {
                foreach (classListClifor c in ListClifor)
                {
                    // Unlike the SQL route, the payload includes id_clifor. For two records the
                    // result takes the shape [{...},{...}].
                    json = json + (json.Length == 0 ? "[" : ",") + "{\"id_clifor\":\"" + c.id_clifor.ToString() + "\"," +
                            "\"tipojuridico\":\"" + c.tipojuridico + "\"," +
                            "\"razaosocial\":\"" + c.razaosocial + "\"," +
                            "\"nomefantasia\":\"" + c.nomefantasia + "\"," +
                            "\"cnpj_cpf\":\"" + c.cnpj_cpf + "\"," +
                            "\"inscricao_ci\":\"" + c.inscricao_ci + "\"," +
                            "\"logradouro\":\"" + c.logradouro + "\"," +
                            "\"numero\":\"" + c.numero + "\"," +
                            "\"complemento\":\"" + c.complemento + "\"," +
                            "\"bairro\":\"" + c.bairro + "\"," +
                            "\"cep\":\"" + c.cep + "\"," +
                            "\"uf\":\"" + c.uf + "\"," +
                            "\"codcidade\":\"" + c.codcidade.ToString() + "\"," +
                            "\"cidade\":\"" + c.cidade + "\"," +
                            "\"ramoatividade\":\"" + c.ramoatividade.ToString() + "\"," +
                            "\"estadocivil\":\"" + c.estadocivil + "\"," +
                            "\"limitedecredito\":\"" + c.limitedecredito.ToString() + "\"," +
                            "\"transportadorpadrao\":\"" + c.transportadorpadrao.ToString() + "\"," +
                            "\"default_pagtofrete\":\"" + c.default_pagtofrete.ToString() + "\"," +
                            "\"cad_transportador\":\"" + c.cad_transportador.ToString() + "\"," +
                            "\"cad_fornecedor\":\"" + c.cad_fornecedor.ToString() + "\"," +
                            "\"cad_representante\":\"" + c.cad_representante.ToString() + "\"," +
                            "\"cad_cliente\":\"" + c.cad_cliente.ToString() + "\"," ;
                    // Empty dates become the quoted text null. Otherwise the slashes are swapped
                    // for dots, e.g. "05/03/1990" becomes "05.03.1990".
                    json = json + "\"data_nascto\":\"" + (c.data_nascto.Equals("") ? "null" : c.data_nascto.Replace("/",".")) + "\"," +
                            "\"id_prazopagamento\":\"" + c.id_prazopagamento.ToString() + "\"," +
                            "\"tabela_desconto\":\"" + c.tabela_desconto.ToString() + "\"," +
                            "\"sitcadastro\":\"A\"," +
                            "\"prazoentrega\":\"" + c.prazoentrega.ToString() + "\"," +
                            "\"usar_ccorrente\":\"false\"," +
                            "\"carteira\":\"" + (c.carteira.ToString().Equals("0") ? "null" : c.carteira.ToString()) + "\"," +
                            "\"placa_transp\":\"" + c.placa_transp + "\"," +
                            "\"placauf_transp\":\"" + c.placauf_transp + "\"," +
                            "\"transp_rntc\":\"" + (c.transp_rntc.Equals("") ? "null" : c.transp_rntc) + "\"," +
                            "\"cont_contab\":\"" + c.cont_contab.ToString() + "\"," +
                            "\"desconto_modo\":\"\"," +
                            "\"clifor_cnae_principal\":\"\",";
                    // Empty registration, identity and parent-name fields are sent as the quoted
                    // text null. inscricao_municipal also treats null as empty; the other three
                    // call Equals on the value.
                    json = json + "\"inscricao_municipal\":\"" + (string.IsNullOrEmpty(c.inscricao_municipal) ? "null" : c.inscricao_municipal) + "\"," +
                            "\"identidade\":\"" + (c.identidade.Equals("") ? "null" : c.identidade) + "\"," +
                            "\"filiacao_mae\":\"" + (c.filiacao_mae.Equals("") ? "null": c.filiacao_mae) + "\"," +
                            "\"filiacao_pai\":\"" + (c.filiacao_pai.Equals("") ? "null" : c.filiacao_pai) + "\"," +
                            "\"nat_operacao\":\"" + c.nat_operacao + "\"," +
                            "\"nfe_crtribut\":\"0\"," +
                            "\"nfse_regimeespecial\":\"0\"," +
                            "\"nfse_incentivocultural\":\"false\"," +
                            "\"www\":\"" + c.www + "\"," +
                            "\"cfop\":\"" + (c.cfop.ToString().Equals("") ? "0" : c.cfop.ToString()) + "\"," +
                            "\"uf_ibge\":\"" + c.uf_ibge.ToString() + "\"," +
                            "\"ind_pres\":\"" + c.ind_pres.ToString() + "\"," +
                            "\"crt\":\"" + c.crt.ToString() + "\"," +
                            "\"ind_ie_dest\":\"" + (c.ind_ie_dest.ToString().Equals("-1") ? "null" : c.ind_ie_dest.ToString()) + "\"," +
                            "\"indfinal\":\"" + c.indfinal.ToString() + "\"," +
                            "\"repre_dia_fechamento\":\"" + c.repre_dia_fechamento.ToString() + "\"," +
                            "\"repre_dia_vcto\":\"" + c.repre_dia_vcto.ToString() + "\"}";

                }

                // An empty list produces "" with no brackets. Otherwise the closing "]" is
                // appended once, after the last object.
                return json.Length == 0 ? json : json + "]";
            }
            catch(Exception ex)
            {
                // Serialization errors are shown in a message box and not rethrown. Control falls
                // through to return an empty string.
                MessageBox.Show(ex.ToString());
            }

            return "";
        }

        /// <summary>
        /// Inserts the phones of one customer/supplier, identified by id_clifor; the phone objects
        /// themselves carry no owner id. Returns true when every phone was stored, and also when
        /// the list is empty.
        /// </summary>
        public async Task<bool> InsertFone(string StrConn, List<classFone> FONE, int id_clifor)
        {

            if (SharedVariables.apps.VersaoWeb)
            {
                // Begins as true, so an empty list returns true without any web call.
                bool Retorno = true;
                string StringJson = "";
                classWebFone wFone = new classWebFone();

                foreach (classFone c in FONE)
                {
                    // Each phone is sent in its own single-element array. id_fone is filled from
                    // codtipofone, the same value sent as codtipofone.
                    StringJson = "[{\"id_fone\":\"" + c.codtipofone.ToString() + "\"," +
                                "\"id_clifor\":\"" + id_clifor.ToString() + "\"," +
                                "\"codtipofone\":\"" + c.codtipofone.ToString() + "\"," +
                                "\"ddd\":\"" + c.ddd + "\"," +
                                "\"numerofone\":\"" + c.numerofone + "\"," +
                                "\"f_contato\":\"" + c.f_contato + "\"," +
                                "\"f_setor\":\"" + c.f_setor.ToString() + "\"}]";

                    Retorno = await wFone.InsertUpdateFone("INSERT", StringJson);

                    // Stops at the first rejected phone. Phones already sent stay stored, and
                    // later phones are not sent.
                    if (!Retorno)                    
                        return false;
                    
                }

                return Retorno;
            }
            else
            {
                // Unlike InsertClifor, one connection is shared by all phones, while a new command
                // is created and disposed for each phone.
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    Conex1.Open();

                    // id_fone is not among the columns, so the database supplies it. id_clifor
                    // comes from the parameter, not from the phone object.
                    string INSERT = "insert into clifor_fone (codtipofone,ddd,numerofone,f_contato,f_setor,id_clifor) values ( @codtipofone, @ddd, @numerofone, @f_contato, @f_setor, @id_clifor ) ";

                    foreach (classFone c in FONE)
                    {

                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                        pgCom.Parameters.AddWithValue("codtipofone", c.codtipofone);
                        pgCom.Parameters.AddWithValue("ddd", c.ddd);
                        pgCom.Parameters.AddWithValue("numerofone", c.numerofone);
                        pgCom.Parameters.AddWithValue("f_contato", c.f_contato);
                        pgCom.Parameters.AddWithValue("f_setor", c.f_setor);
                        pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                        
                        try
                        {
                            pgCom.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                            // Returns at the first failing phone after logging it to the console.
                            // Earlier phones remain inserted, because there is no transaction.
                            return false;
                        }
                        }
                    }
                }

                // Reached only after every phone's INSERT ran without an exception.
                return true;
            }
        }

    }
}
