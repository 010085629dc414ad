/*
 * Loads product classifications (id, tipo, descricao) ordered by tipo, from the web service when
 * SharedVariables.apps.VersaoWeb is set or from the produto_class table otherwise. Database errors
 * are not shown to the user; the exception text is stored in ERRO and written to the console.
 * ClassificProd is a separate change-notifying property that raises ChangedClassificProd when it
 * is given a different collection instance. ListaClassificacaoProduto does not touch it.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectClassifProduto
    {
        #region PROPRIEDADES            
        /// <summary>
        /// Holds the text of the last exception. A later successful call does not clear it.
        /// </summary>
        public string ERRO;
        private ObservableCollection<classClassificacaoProd> myClassificProd;
        public ObservableCollection<classClassificacaoProd> ListClassificacao { get; set; }

        public ObservableCollection<classClassificacaoProd> ClassificProd
        {
            get { return myClassificProd; }
            set
            {
                // The comparison is by reference, so assigning the same collection again raises no
                // event.
                if (value != myClassificProd)
                {
                    myClassificProd = value;
                    if (ChangedClassificProd != null)
                        ChangedClassificProd(this, new PropertyChangedEventArgs("ClassificProd"));
                }
            }
        }
        public event PropertyChangedEventHandler ChangedClassificProd;

        /// <summary>
        /// Null when the running application object is not of type App.
        /// </summary>
        private App app = System.Windows.Application.Current as App;

        #endregion

        public async Task<ObservableCollection<classClassificacaoProd>> ListaClassificacaoProduto(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebClassificacaoProduto w_web = new classWebClassificacaoProduto();
                ListClassificacao = new ObservableCollection<classClassificacaoProd>();
                ListClassificacao = await w_web.ClassificacaoProduto();
                return ListClassificacao;
            }
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT * from produto_class order by tipo", Conex1);
                    NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default);

                    // With no rows, ListClassificacao is not reassigned, so the result of an
                    // earlier call, or null on the first call, is returned.
                    if (ds1.HasRows == true)
                    {
                        ListClassificacao = new ObservableCollection<classClassificacaoProd>();
                        while (ds1.Read())
                        {
                            ListClassificacao.Add(new classClassificacaoProd(
                                ds1.GetInt32(ds1.GetOrdinal("id")),
                                ds1.GetString(ds1.GetOrdinal("tipo")),
                                ds1.GetString(ds1.GetOrdinal("descricao"))));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ERRO = ex.ToString();
                    Console.WriteLine(ERRO);
                }
            }
            // After an exception, this may be a partly filled collection, an earlier result, or
            // null.
            return ListClassificacao;
        }
    }
}
