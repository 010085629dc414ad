/*
 * Loads NFSe service activity codes into an observable list, either from a web service or straight
 * from a PostgreSQL table, chosen by the shared VersaoWeb flag. In the database path the search
 * text is split into a numeric code or a description, and a SQL query is built from it, or from an
 * ID when one is given. Each row becomes a classCodigosServicos. Database errors go through
 * Aux.MessagemErrosPostgres, and only the ones it does not accept are emailed and shown in a
 * message box.
 */
using EvreVik.classWebServiceRestFull;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;
namespace EvreVik.NFSe {
       public class SelectCodigosServicos {        
              public ObservableCollection<classCodigosServicos> ListCodigosServicos {get;set;}
              App app = Application.Current as App;
              /// <summary>
              /// Used only in the catch block, to send error reports.
              /// </summary>
              EvreVik.Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
              classAuxiliarTelas Aux=new classAuxiliarTelas();

              /// <summary>
              /// Returns the same collection it stores in ListCodigosServicos, so callers and
              /// bindings to the property see the same result. A non-zero ID overrides Pesquisa in
              /// the database path. In the web path, Pesquisa and ID are passed on unchanged.
              /// </summary>
              public async Task<ObservableCollection<classCodigosServicos>>ListaCodigosServicos(string StrCnn,string Pesquisa,int ID) {
                     classWebServiceRestFull.classWebServicos w_web = new classWebServiceRestFull.classWebServicos();
                     if (SharedVariables.apps.VersaoWeb){
                            ListCodigosServicos = new ObservableCollection<classCodigosServicos>();
                            ListCodigosServicos = await(w_web.ListaCodigosServicos(Pesquisa, ID.ToString()));
                            return ListCodigosServicos;
                     }
                     else {

                            // StrCnn is used only in this branch; the web path ignores it.
                            using(NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn)) {
                                   try {
                                          Conex1.Open();
                                          // The list is replaced only after Open succeeds, so a
                                          // failed connection leaves the property holding its
                                          // earlier value, and that value is returned.
                                          ListCodigosServicos = new ObservableCollection<classCodigosServicos>();
                                          string SQL="";string Decricao="";int CodigoServico=0;
                                          // An empty or null search becomes "0", so the query
                                          // below still has a code to compare with.
                                          if(string.IsNullOrEmpty(Pesquisa))Pesquisa="0";
                                          // Text that Aux.IsInteiro accepts is used as a municipal
                                          // activity code. Any other text is used as a description
                                          // and CodigoServico stays 0.
                                          if(Aux.IsInteiro(Pesquisa.Trim()))CodigoServico=Aux.StringToInt(Pesquisa);else Decricao=Pesquisa.Trim();
                                          // With ID 0, rows need situacao 'T' and must match
                                          // either the description filter or the code. Every '0'
                                          // character is removed from the text given to the
                                          // description filter, so "1005" is matched as "15", and
                                          // the default "0" becomes "".
                                          if(ID==0)SQL="SELECT * from nfs_atividades where situacao = 'T' and  ("+Aux.LikeAprimorado("descricao",Pesquisa.Replace("0",""))+
                                          " or cod_atv_municipio='"+CodigoServico.ToString()+"')  order by preferencial desc, descricao";
                                          else SQL="SELECT * from nfs_atividades where id='"+ID.ToString()+"' order by preferencial desc, descricao";
                                          using(NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1)) {
                                                 using(NpgsqlDataReader ds1 = Cmd1.ExecuteReader()) {
                                                        if(ds1.HasRows) {
                                                               while(ds1.Read()) {
                                                                      int lei=0;
                                                                      // A NULL lei column is stored as 0. Otherwise the
                                                                      // value is read as a 16-bit integer.
                                                                      if(ds1.IsDBNull(ds1.GetOrdinal("lei")))lei=0;else lei=ds1.GetInt16(ds1.GetOrdinal("lei"));
                                                                      ListCodigosServicos.Add(new classCodigosServicos(ds1.GetInt32(ds1.GetOrdinal("id")), 
                                                                             ds1.GetInt32(ds1.GetOrdinal("cod_atv_municipio")), lei , ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("alicota")), ds1.GetInt32(ds1.GetOrdinal("cod_ibge")), 
                                                                             ds1.GetBoolean(ds1.GetOrdinal("situacao")),ds1.GetBoolean(ds1.GetOrdinal("preferencial"))));
                                                               }
                                                        }
                                                 }
                                          }
                                   } catch(Exception ex) {
                                          // Errors that Aux.MessagemErrosPostgres returns true for
                                          // are not emailed or shown again.
                                          if(Aux.MessagemErrosPostgres(ex.ToString()) == false) {
                                                 email.EnviaErro("SelectCodigosServicos - ListaCodigosServicos()", ex.ToString());
                                                 MessageBox.Show(ex.ToString());
                                          }

                                   }
                            }
                            return ListCodigosServicos;
                     }
              }
       }
}
