/*
 * Lets a user browse a database's tables, columns and sequences in a tree, preview a table's rows,
 * and write and run SQL in a rich-text editor. The window opens behind a password panel and loads
 * its data at once. Atualizar fills `tabelas` with table/column rows and sequence names, and
 * MontaTreeView builds the tree from those lists. On each key release the editor re-colours every
 * word and records "table alias" pairs. Ctrl+Space opens a completion list of table names, and
 * typing a period opens one with the aliased table's columns. btnOk_Click strips comments, splits
 * on semicolons, shows SELECT results in a grid and logs other statements' output. The handlers
 * pass state to one another through shared fields: TextoExecSQL, UltimoNomeTabela, alias,
 * BuscaColunas and startPtr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Windows.Input;
using System.Windows.Media;
using ViewModel;
using System.Data;
using EvreVik.Selects;
using System.Windows.Media.Imaging;


namespace EvreVik {
    public partial class exec_comand_sql : Window {

        /// <summary>
        /// Used only for its IsNumeric test when choosing a word's colour.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        App app = Application.Current as App;
        ClassUpdate SQL = new ClassUpdate();
        /// <summary>
        /// Holds the table/column rows and sequence names loaded by Atualizar. The tree, the
        /// highlighter, the completion list and all queries read from it.
        /// </summary>
        SelectTabelasPostgres tabelas = new SelectTabelasPostgres();
        List<string> NomeTabelas = new List<string>();
        /// <summary>
        /// SQL to run next. LostFocus stores the editor's selection here. If it is still empty when
        /// Ok is pressed, the whole document is used instead. It is emptied after every run so the
        /// next run reads the editor again.
        /// </summary>
        string TextoExecSQL = "";
        /// <summary>
        /// Word being completed as a table name. Ctrl+Space sets it from the word at the caret, and
        /// the KeyUp highlighter also overwrites it. The commit handlers replace the first word in
        /// the document whose text equals it.
        /// </summary>
        string UltimoNomeTabela = "";
        /// <summary>
        /// The word typed just before the period that started column completion. It is cleared
        /// whenever the list closes.
        /// </summary>
        string alias = "";
        /// <summary>
        /// Pairs of table name (Key) and alias (Value) built by the highlighter, with one entry per
        /// table. Column lookups search by Value, so when two tables share an alias the first pair
        /// in the list wins.
        /// </summary>
        List<KeyValuePair<string,string>> listAlias = new List<KeyValuePair<string, string>>();
        TreeViewItem DataBase = new TreeViewItem();
        TreeViewItem NoPai = new TreeViewItem();
        /// <summary>
        /// The table node most recently added to the tree; MontaTreeView appends column entries to
        /// it.
        /// </summary>
        TreeViewItem Nivel1 = new TreeViewItem();
        ContextMenu menu = new ContextMenu();
        TreeViewItem getNode = new TreeViewItem();
        /// <summary>
        /// Caret offset captured at the start of every PreviewKeyDown.
        /// </summary>
        int startText = 0;
        /// <summary>
        /// Set to the document start on every PreviewKeyDown and used as the origin when the caret
        /// is restored after a completion. It stays null until a key has been pressed in the
        /// editor.
        /// </summary>
        TextPointer startPtr;

        /// <summary>
        /// True while the completion list shows column names (opened by a period). It sends commits
        /// to SetNomeColuna and makes KeyUp filter the columns again.
        /// </summary>
        bool BuscaColunas = false;

        /// <summary>
        /// Shows the password panel, hides the SQL tab, then loads the schema right away so the
        /// tree is ready once the password is accepted.
        /// </summary>
        public exec_comand_sql() {
            InitializeComponent();

            gridSenha.Visibility = Visibility.Visible;
            TabSQL.Visibility = Visibility.Collapsed;
            Atualizar();
        }

        /// <summary>
        /// Resets the node fields before a reload. The old nodes stay in mytreeview until
        /// MontaTreeView clears its items.
        /// </summary>
        private void Limpar() {
            NomeTabelas.Clear();
            DataBase = new TreeViewItem();
            NoPai = new TreeViewItem();
            Nivel1 = new TreeViewItem();
        }

        /// <summary>
        /// The database name shown at the root comes from the config entries whose preferencial
        /// equals "S"; if several match, the last one wins. The tree has two sections under the
        /// root, tables with their columns and sequences, each labelled with its count.
        /// </summary>
        void MontaTreeView() {
            string NomeBase = "";

            // Nome da base de dados preferencial
            var resultado = appr.ListConfigSQLite.Where(x => x.preferencial.Equals("S"));

            foreach (var ln in resultado)
                NomeBase = ln.DatabaseName;

            mytreeview.Items.Clear();

            // total de tabelas
            int nTabelas = tabelas.NomeTabelasColunas.Select(o => o.table_name).Distinct().ToList().Count();
            int nSeqs = tabelas.NomeSequencias.Count();

            // Adiciona Base de Dados
            DataBase = new TreeViewItem();
            DataBase.IsExpanded = true;
            DataBase.Header = CriaPainel(NomeBase, 0, "T");
            mytreeview.Items.Add(DataBase);

            // Tabelas
            NoPai = new TreeViewItem();
            NoPai.IsExpanded = true;
            NoPai.Header = CriaPainel("Tabelas (" + nTabelas.ToString() + ")", 1, "T");
            DataBase.Items.Add(NoPai);

            // Needs the rows grouped by table, with ordinal_position 1 first in each group. A
            // position-1 row opens a new table node, and every row, including that one, adds a
            // column entry to the current node. If a table's first row is not position 1, its
            // columns land under the previous table.
            foreach (var ln in tabelas.NomeTabelasColunas) {
                if (ln.ordinal_position == 1) {
                    Nivel1 = new TreeViewItem();
                    Nivel1.Header = CriaPainel(ln.table_name, 2, "T");
                    NoPai.Items.Add(Nivel1);
                }

                // Column entries are bare StackPanels, not TreeViewItems. This matters for the
                // double-click handler.
                Nivel1.Items.Add(CriaPainel(ln.column_name, 3, "T"));
            }

            // Sequências
            NoPai = new TreeViewItem();
            NoPai.IsExpanded = true;
            NoPai.Header = CriaPainel("Sequences (" + nSeqs.ToString() + ")", 1, "S");
            DataBase.Items.Add(NoPai);

            foreach (var ln in tabelas.NomeSequencias) {
                Nivel1 = new TreeViewItem();
                Nivel1.Header = CriaPainel(ln.sequence_name, 2, "S");
                NoPai.Items.Add(Nivel1);
            }
        }

        /// <summary>
        /// Builds a header of a 16-pixel icon and a label. Nivel is the depth (0 database, 1
        /// section, 2 item, 3 column) and Tipo is "T" for tables or "S" for sequences. Tag stays ""
        /// except on table nodes and on the sequence section header, where it holds the label text.
        /// The double-click handler reads the table name back from that Tag.
        /// </summary>
        StackPanel CriaPainel(string Descricao, int Nivel, string Tipo) {
            string Imagem = "";
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.Height = 18;

            Image image = new Image();
            image.Height = 16;

            TextBlock textBlock = new TextBlock();
            textBlock.Text = Descricao;
            textBlock.Margin = new Thickness(5, 0, 0, 0);
            textBlock.Foreground = Brushes.Black;
            textBlock.Tag = "";

            if (Nivel == 0) {
                textBlock.FontWeight = FontWeights.Bold;
                Imagem = "/Icons;component/Imagens_16x16/database16x16.png";
            } else {
                if (Tipo.Equals("T")) {
                    if (Nivel == 1) {
                        textBlock.FontWeight = FontWeights.Bold;
                        Imagem = "/Icons;component/Imagens_16x16/TTabelas16x16.png";
                    } else if (Nivel == 2) {
                        textBlock.FontWeight = FontWeights.Bold;
                        textBlock.Tag = Descricao;
                        Imagem = "/Icons;component/Imagens_16x16/table16x16.png";
                    } else
                        Imagem = "/Icons;component/Imagens_16x16/Coluna16x16.png";
                }

                if (Tipo.Equals("S")) {
                    if (Nivel == 1) {
                        textBlock.FontWeight = FontWeights.Bold;
                        textBlock.Tag = Descricao;
                        Imagem = "/Icons;component/Imagens_16x16/pastaSeq.png";
                    } else {
                        Imagem = "/Icons;component/Imagens_16x16/Seq.png";
                    }
                }
            }

            // The icon paths are pack-style references into a resource assembly named Icons.
            image.Source = new BitmapImage(new Uri(Imagem, UriKind.RelativeOrAbsolute));
            stackPanel.Children.Add(image);
            stackPanel.Children.Add(textBlock);

            return stackPanel;
        }

        /// <summary>
        /// Runs only while imgAdd.Tag is "A". It then sets the tag to "D", so later clicks do
        /// nothing until something sets it back to "A". It clears the editor, shows the SQL tab
        /// with its first sub-tab selected, and drops any stored selection.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e) {
            if (imgAdd.Tag.Equals("A")) {
                imgAdd.Tag = "D";
                imgOk.Tag = "A";
                edtSQLExec.Document.Blocks.Clear();
                TabSQL.Visibility = Visibility.Visible;
                myTab.SelectedIndex = 1;
                myTabExcSQL.SelectedIndex = 0;
                TextoExecSQL = "";
            }
        }

        /// <summary>
        /// Steps in order: take the text, remove block comments, remove line comments, remove line
        /// breaks, then run. Pieces containing "select" in any case are loaded into gridResultado.
        /// Any other non-blank piece goes to ExcSql_SSL, and its returned text is appended to the
        /// log.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e) {
            // Stopwatch
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            if (String.IsNullOrEmpty(TextoExecSQL)) {
                TextoExecSQL = new TextRange(this.edtSQLExec.Document.ContentStart, this.edtSQLExec.Document.ContentEnd).Text;
            }
            
            int IniPos=0, EndPos = 0;

            // removendo comentário de texto /*...*/
            if (TextoExecSQL.Contains("/*")) {
                do {
                    IniPos = TextoExecSQL.IndexOf("/*");
                    EndPos = TextoExecSQL.IndexOf("*/", IniPos);
                    if (EndPos < 0)
                        EndPos = TextoExecSQL.Length - 2;

                    TextoExecSQL = TextoExecSQL.Remove(IniPos, EndPos - IniPos + 2);
                } while (TextoExecSQL.Contains("/*"));
            }

            // removendo comentários --
            if (TextoExecSQL.Contains("--")) {
                // Removes from each "--" through the next ";" if one follows anywhere, else
                // through the next line break. The length also takes the character after that end,
                // capped at the text's end. Example: in "a --x;" IniPos is 2 and EndPos is 5, so
                // Min(5, 4) removes the 4 characters "--x;".
                do {
                    IniPos = TextoExecSQL.IndexOf("--");
                    if (TextoExecSQL.IndexOf(";", IniPos) >= 0)
                        EndPos = TextoExecSQL.IndexOf(";", IniPos);
                    else
                        EndPos = TextoExecSQL.IndexOf(Environment.NewLine, IniPos);
                    if (EndPos < 0)
                        EndPos = TextoExecSQL.Length - 2;
                    TextoExecSQL = TextoExecSQL.Remove(IniPos, Math.Min(EndPos - IniPos + 2, TextoExecSQL.Length - IniPos));
                } while (TextoExecSQL.Contains("--"));
            }

            // Removes every line break, so each statement is sent as a single line.
            TextoExecSQL = TextoExecSQL.Replace(Environment.NewLine, "");
            txtLogSaida.Text = "";
            
            if (TextoExecSQL.Contains(";")) {
                // Each SELECT piece replaces the grid's contents, so only the last SELECT's rows
                // stay on screen.
                string[] newSql = TextoExecSQL.Split(';');
                foreach (string n in newSql) {
                    if (n.ToLower().Contains("select")) {
                        try {
                            // A null table or an exception both end with the text held in pgErro
                            // shown in the log.
                            gridResultado.ItemsSource = tabelas.ExcSelectTabela(SharedVariables.apps.StrConn, n).DefaultView;

                            if (gridResultado.ItemsSource == null) {
                                txtLogSaida.Text = SharedVariables.apps.pgErro;
                            } else {
                                txtLogSaida.Text = "OK";

                                for (int i = 0; i < gridResultado.Columns.Count(); i++) {
                                    // Doubles underscores because WPF column headers read a single
                                    // "_" as an access-key marker and would hide it.
                                    string nome = gridResultado.Columns[i].Header.ToString().Replace("_", "__");
                                    gridResultado.Columns[i].Header = nome;
                                }
                            }

                            // Switches to the results sub-tab even when the query failed.
                            myTabExcSQL.SelectedIndex = 1;
                        } catch (Exception ex) {
                            txtLogSaida.Text = SharedVariables.apps.pgErro;
                            Console.WriteLine(ex.ToString());
                        }
                    } else {
                        if (!string.IsNullOrEmpty(n.Trim())) {
                            if (!n.Contains("--"))
                                txtLogSaida.Text += await SQL.ExcSql_SSL(SharedVariables.apps.StrConn, n) + "\r\n";
                        }
                    }
                }
            } else {
                // Only the single-statement path is timed. The log then shows the row count and
                // elapsed milliseconds, for example "OK - 12 rows returned(execution total time:
                // 40 ms)".
                if (TextoExecSQL.ToLower().Contains("select")) {
                    try {
                        watch.Start();
                        gridResultado.ItemsSource = tabelas.ExcSelectTabela(SharedVariables.apps.StrConn, TextoExecSQL).DefaultView;
                        
                        if (gridResultado.ItemsSource == null) {
                            watch.Stop();
                            txtLogSaida.Text = SharedVariables.apps.pgErro;
                        } else {
                            watch.Stop();
                            long responseTime = watch.ElapsedMilliseconds;
                            txtLogSaida.Text = "OK - " + gridResultado.Items.Count.ToString() + " rows returned(execution total time: " + responseTime.ToString() + " ms)";

                            for (int i = 0; i < gridResultado.Columns.Count(); i++) {
                                string nome = gridResultado.Columns[i].Header.ToString().Replace("_", "__");
                                gridResultado.Columns[i].Header = nome;
                            }
                        }

                        myTabExcSQL.SelectedIndex = 1;
                        gridResultado.Items.Refresh();
                    } catch (Exception ex) {
                        txtLogSaida.Text = SharedVariables.apps.pgErro;
                        Console.WriteLine(ex.ToString());
                    }
                } else {
                    if (!string.IsNullOrEmpty(TextoExecSQL.Trim())) {
                        if (!TextoExecSQL.Contains("--"))
                            txtLogSaida.Text += await SQL.ExcSql_SSL(SharedVariables.apps.StrConn, TextoExecSQL) + "\r\n";
                    }
                }
            }
            TextoExecSQL = "";
        }

        private void edtSQLExec_KeyUp(object sender, KeyEventArgs e) {

            bool Comentario1 = false;
            bool Comentario2 = false;
            var wordRanges = GetAllWordRanges(edtSQLExec.Document);
            string NomeTabela = "";

            if (e.Key == Key.OemPeriod) {
            }
            else if (mnAjudaDinamica.IsVisible) { 
                // While column completion is open, filters the aliased table's columns by the
                // prefix now under the caret.
                if (BuscaColunas) {

                    string NomeColuna = PegaPalavraAtual().Trim();

                    KeyValuePair<string, string> Resul = listAlias.FirstOrDefault(x => x.Value == alias);
                    var col = tabelas.NomeTabelasColunas.Where(o => o.table_name.Equals(Resul.Key) & o.column_name.StartsWith(NomeColuna));
                    List<string> Lista = new List<string>();
                    foreach (classTabelasPostgres n in col)
                        Lista.Add(n.column_name);

                    mnAjudaDinamica.ItemsSource = Lista;
                }
            }

            foreach (var wordRange in wordRanges) {
                // Reset for each word, so after the loop it holds the last word's text only if
                // that word took the plain branch; otherwise it is "".
                UltimoNomeTabela = "";
                
                if (wordRange.Text.Contains("/*")) {
                    if (!Comentario1)
                        Comentario1 = true;
                }
                
                if (wordRange.Text.Contains("--")) {
                    if (!Comentario2)
                        Comentario2 = true;
                }
                
                // Comentários - Cinza
                if (Comentario1 || Comentario2) {
                        // Comment words turn gray but keep their other properties. They also fall
                        // through the later checks, because those need both flags clear.
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Gray);
                        wordRange.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                }

                if (wordRange.Text.Contains("*/")) {
                    Comentario1 = false;
                }

                if (wordRange.Text.Contains(";")) {
                    Comentario2 = false;
                }

                // A lone comma, or the pending table name followed by a comma, clears the pending
                // table so the next word is not stored as its alias.
                if (wordRange.Text.Equals(",") || wordRange.Text.Equals(NomeTabela +",")) {
                            NomeTabela = "";
                }

                
                // Words that close a comment or contain ";" keep their current formatting.
                if (!Comentario1 && !Comentario2 && !wordRange.Text.Contains("*/") && !wordRange.Text.Contains(";")) {
                    // Específicos para Funções - Marrom
                    if (wordRange.Text == "*" || wordRange.Text == "(" || wordRange.Text == ")") {
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Brown);
                        wordRange.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                    }
                    // Se Número - Azul Marinho
                    else if (Aux.IsNumeric(wordRange.Text)) {
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.MidnightBlue);
                        wordRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                        wordRange.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                    }
                    // Se Aspas - Azul
                    else if (wordRange.Text.Contains("'")) {
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Blue);
                        wordRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                        wordRange.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                    }
                    // Palavras chaves - Preto
                    else if (wordRange.Text.ToLower() == "select" || wordRange.Text.ToLower() == "from" ||
                             wordRange.Text.ToLower() == "null" || wordRange.Text.ToLower() == "then" ||
                             wordRange.Text.ToLower() == "sum" || wordRange.Text.ToLower() == "and" ||
                             wordRange.Text.ToLower() == "as" || wordRange.Text.ToLower() == "group" ||
                             wordRange.Text.ToLower() == "by" || wordRange.Text.ToLower() == "between" ||
                             wordRange.Text.ToLower() == "insert" || wordRange.Text.ToLower() == "into" ||
                             wordRange.Text.ToLower() == "update" || wordRange.Text.ToLower() == "case" ||
                             wordRange.Text.ToLower() == "when" || wordRange.Text.ToLower() == "end" ||
                             wordRange.Text.ToLower() == "false" || wordRange.Text.ToLower() == "true" ||
                             wordRange.Text.ToLower() == "union" || wordRange.Text.ToLower() == "all" ||
                             wordRange.Text.ToLower() == "extract" ||
                             wordRange.Text.ToLower() == "year" || wordRange.Text.ToLower() == "month" ||
                             wordRange.Text.ToLower() == "day" || wordRange.Text.ToLower() == "where" ||
                             wordRange.Text.ToLower() == "left" || wordRange.Text.ToLower() == "set" ||
                             wordRange.Text.ToLower() == "or" || wordRange.Text.ToLower() == "limit" ||
                             wordRange.Text.ToLower() == "join" || wordRange.Text.ToLower() == "delete" ||
                             wordRange.Text.ToLower() == "is" || wordRange.Text.ToLower() == "order" ||
                             wordRange.Text.ToLower() == "right" || wordRange.Text.ToLower() == "alter" ||
                             wordRange.Text.ToLower() == "table" || wordRange.Text.ToLower() == "add" ||
                             wordRange.Text.ToLower() == "column" || wordRange.Text.ToLower() == "default") {
                        wordRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
                        wordRange.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                    }
                    // Tipos (boolean...) - roxo
                    else if (wordRange.Text.ToLower() == "boolean" || wordRange.Text.ToLower() == "varchar") {
                        wordRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Color.FromRgb(152, 118, 170)));
                    }
                    // Nomes de Tabelas - Verde azulado
                    else if (tabelas.NomeTabelasColunas.Select(o => o.table_name).Distinct().ToList().Where(x => x.Equals(wordRange.Text.Replace(",",""))).Count() > 0) {
                        wordRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0, 128, 128)));
                        NomeTabela = wordRange.Text;
                    }
                    // Alias ponto (T.nome) - cor alaranjada
                    else if (wordRange.Text.Contains(".")) {
                        wordRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Color.FromRgb(204, 120, 50)));
                    }
                    // Fora da lista - Preto
                    else {
                        wordRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
                        wordRange.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                        // Ordinary words become UltimoNomeTabela and, if a table is pending, its
                        // alias. Example: "from clientes c" stores the pair ("clientes", "c").
                        // Typing "from clientes cl" later replaces that pair with ("clientes",
                        // "cl").
                        UltimoNomeTabela = wordRange.Text;
                        
                        if (!string.IsNullOrEmpty(NomeTabela)) {
                            KeyValuePair<string,string> dr = listAlias.FirstOrDefault(x => x.Key == NomeTabela);
                            if (!string.IsNullOrEmpty(dr.Key)) {
                                int i = listAlias.FindIndex(kp => kp.Key == NomeTabela);
                                listAlias.RemoveAt(i);
                                listAlias.Add(new KeyValuePair<string, string>(NomeTabela, wordRange.Text.Replace(",", "")));
                            } else
                                listAlias.Add(new KeyValuePair<string, string>(NomeTabela, wordRange.Text.Replace(",", "")));
                        }

                        NomeTabela = "";
                    }
                }
            }
        }

        /// <summary>
        /// The pattern matches either a bracketed run or a run of non-whitespace. Matching happens
        /// inside each text run, so a word split across differently formatted runs yields separate
        /// ranges. The iterator is lazy, so every foreach walks the document again, including any
        /// edits made since.
        /// </summary>
        public static IEnumerable<TextRange> GetAllWordRanges(FlowDocument document) {
            string pattern = @"\[(.*?)\]|(\S+)";
            TextPointer pointer = document.ContentStart;
            while (pointer != null) {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text) {
                    string textRun = pointer.GetTextInRun(LogicalDirection.Forward);
                    MatchCollection matches = Regex.Matches(textRun, pattern);
                    foreach (Match match in matches) {
                        int startIndex = match.Index;
                        int length = match.Length;
                        TextPointer start = pointer.GetPositionAtOffset(startIndex);
                        TextPointer end = start.GetPositionAtOffset(length);
                        yield return new TextRange(start, end);
                    }
                }
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
            }
        }

        /// <summary>
        /// Lets Ok run just the selected text: it is captured here, before the button takes focus.
        /// </summary>
        private void edtSQLExec_LostFocus(object sender, RoutedEventArgs e) {
            if (edtSQLExec.IsSelectionActive) {
                TextSelection selection = edtSQLExec.Selection;
                TextoExecSQL = selection.Text;
            }
        }

        /// <summary>
        /// Routes keys for the completion list. Ctrl+Space lists table names that start with the
        /// current word. Escape always closes the list, and Space closes it only while it is
        /// visible. Down, or Up while visible, moves focus into the list. A period lists the
        /// columns of the table whose alias is the word before it. Any other key while table
        /// completion is open filters the list again.
        /// </summary>
        private void edtSQLExec_PreviewKeyDown(object sender, KeyEventArgs e) {
            startPtr = edtSQLExec.Document.ContentStart;
            startText = startPtr.GetOffsetToPosition(edtSQLExec.CaretPosition);

            // show menu context Ctrl+Space
            if (e.Key == Key.Space && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) {
                mnAjudaDinamica.Visibility = Visibility.Visible;

                Rect TextPosit = edtSQLExec.CaretPosition.GetCharacterRect(LogicalDirection.Forward);
                mnAjudaDinamica.Margin = new Thickness(TextPosit.Left, TextPosit.Top + 17, 0, 0);

                // The current word is read before the space is inserted, so it is the prefix
                // already typed, such as "cli".
                UltimoNomeTabela = PegaPalavraAtual();

                // Monta lista dos nome das tabelas
                mnAjudaDinamica.ItemsSource = tabelas.NomeTabelasColunas.Select(o => o.table_name).Distinct().ToList().Where(x => x.StartsWith(UltimoNomeTabela));
            }
            else if (e.Key == Key.Escape || e.Key == Key.Space && mnAjudaDinamica.IsVisible) {
                alias = "";
                BuscaColunas = false;
                mnAjudaDinamica.Visibility = Visibility.Collapsed;
                mnAjudaDinamica.SelectedIndex = -1;
            }
            else if (e.Key == Key.Down || e.Key == Key.Up && mnAjudaDinamica.IsVisible) {
                if (mnAjudaDinamica.SelectedIndex == -1) {
                    mnAjudaDinamica.SelectedIndex = 0;
                    mnAjudaDinamica.Focus();
                }
                else
                    mnAjudaDinamica.Focus();
            }
            else if (e.Key == Key.OemPeriod) { // Ponto
                BuscaColunas = true;
                mnAjudaDinamica.Visibility = Visibility.Visible;

                Rect TextPosit = edtSQLExec.CaretPosition.GetCharacterRect(LogicalDirection.Forward);
                mnAjudaDinamica.Margin = new Thickness(TextPosit.Left, TextPosit.Top + 17, 0, 0);
                // PreviewKeyDown runs before the period is inserted, so the word read here is the
                // alias itself, for example "c" in "c.".
                alias = PegaPalavraAtual().Trim();

                KeyValuePair<string, string> Resul = listAlias.FirstOrDefault(x => x.Value == alias);
                // If no alias matches, Resul is the default pair with a null Key, so the list
                // comes out empty.
                var col = tabelas.NomeTabelasColunas.Where(x => x.table_name.Equals(Resul.Key));
                List<string> Lista = new List<string>();
                foreach (classTabelasPostgres n in col)
                    Lista.Add(n.column_name);
                
                mnAjudaDinamica.ItemsSource = Lista;
            }
            else if (mnAjudaDinamica.IsVisible && !BuscaColunas) {
                // Filters with UltimoNomeTabela as last set by the KeyUp highlighter, and hides
                // the list once nothing matches.
                mnAjudaDinamica.ItemsSource = tabelas.NomeTabelasColunas.Select(o => o.table_name).Distinct().ToList().Where(x => x.StartsWith(UltimoNomeTabela));

                if (mnAjudaDinamica.Items.Count == 0) {
                    mnAjudaDinamica.Visibility = Visibility.Collapsed;
                    mnAjudaDinamica.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Finds the word at the caret by moving the caret left one word and then right one word.
        /// It then restores the caret and trims the text between the two positions. Because it
        /// moves the real caret, it must run on the UI thread while the editor owns the caret.
        /// </summary>
        private string PegaPalavraAtual() {
            TextPointer PosAtual = edtSQLExec.CaretPosition;
            EditingCommands.MoveLeftByWord.Execute(null, edtSQLExec);
            TextPointer Ini = edtSQLExec.CaretPosition;
            EditingCommands.MoveRightByWord.Execute(null, edtSQLExec);
            TextPointer Fim = edtSQLExec.CaretPosition;

            edtSQLExec.CaretPosition = PosAtual;
            return new TextRange(Ini, Fim).Text.Trim();
        }

        private void edtSQLExec_MouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            alias = "";
            BuscaColunas = false;
            mnAjudaDinamica.Visibility = Visibility.Collapsed;
            mnAjudaDinamica.SelectedIndex = -1;
        }

        /// <summary>
        /// Any key other than Down, Up or Return sends focus back to the editor so typing goes on
        /// there. Return commits the selected item and closes the list.
        /// </summary>
        private void mnAjudaDinamica_PreviewKeyDown(object sender, KeyEventArgs e) {

            int iCursor = 0;
            if (e.Key != Key.Down && e.Key != Key.Up && e.Key != Key.Return)
                edtSQLExec.Focus();
            else if (e.Key == Key.Return) {
                e.Handled = true;

                if (!BuscaColunas) {
                    string s = mnAjudaDinamica.SelectedItem as string;
                    var wordRanges = GetAllWordRanges(edtSQLExec.Document);
                    foreach (var wordRange in wordRanges) {
                        if (UltimoNomeTabela.Equals(wordRange.Text)) {
                            // Moves the caret by the length difference between the chosen name and
                            // the typed prefix. Example: "cli" replaced by "clientes" adds 5 to
                            // the caret's offset from startPtr.
                            iCursor = startPtr.GetOffsetToPosition(edtSQLExec.CaretPosition) + (s.Length - UltimoNomeTabela.Length);
                            wordRange.Text = s;
                            wordRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                            wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0, 128, 128)));
                            break;
                        }
                    }
                    edtSQLExec.Focus();
                    // Offsets are TextPointer symbol counts from the document start, and startPtr
                    // was captured by the editor's PreviewKeyDown.
                    edtSQLExec.CaretPosition = startPtr.GetPositionAtOffset(iCursor);
                }
                else
                    SetNomeColuna();

                alias = "";
                BuscaColunas = false;
                mnAjudaDinamica.Visibility = Visibility.Collapsed;
                mnAjudaDinamica.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Mouse version of the Return commit in the previous handler, with the same replacement
        /// and caret steps.
        /// </summary>
        private void mnAjudaDinamica_MouseUp(object sender, MouseButtonEventArgs e) {
            int iCursor = 0;
            string s = mnAjudaDinamica.SelectedItem as string;
            var wordRanges = GetAllWordRanges(edtSQLExec.Document);

            if (!BuscaColunas) {
                foreach (var wordRange in wordRanges) {
                    if (UltimoNomeTabela.Equals(wordRange.Text)) {
                        iCursor = startPtr.GetOffsetToPosition(edtSQLExec.CaretPosition) + (s.Length - UltimoNomeTabela.Length);
                        wordRange.Text = s;
                        wordRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0, 128, 128)));
                        break;
                    }
                }

                edtSQLExec.Focus();
                edtSQLExec.CaretPosition = startPtr.GetPositionAtOffset(iCursor);
            }
            else
                SetNomeColuna();

            alias = "";
            BuscaColunas = false;
            mnAjudaDinamica.Visibility = Visibility.Collapsed;
            mnAjudaDinamica.SelectedIndex = -1;
        }

        /// <summary>
        /// Inserts the chosen column name. It returns at once if nothing is selected. The callers
        /// shown here reach it only while BuscaColunas is true.
        /// </summary>
        private void SetNomeColuna() {
            string s = mnAjudaDinamica.SelectedItem as string;
            if (string.IsNullOrEmpty(s))
                return;

            mnAjudaDinamica.Visibility = Visibility.Collapsed;
            mnAjudaDinamica.SelectedIndex = -1;
            
            int iCursor = 0;
            var wordRanges = GetAllWordRanges(edtSQLExec.Document);

            if (!BuscaColunas) {
                foreach (var wordRange in wordRanges) {
                    if (UltimoNomeTabela.Equals(wordRange.Text)) {
                        iCursor = s.Length - UltimoNomeTabela.Length;
                        wordRange.Text = s;
                        wordRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0, 128, 128)));
                        break;
                    }
                }
            } else {
                // pegar palavra atual
                // testar se tem ponto na palavra, se não tem pegar o anterior e inserir ponto, depois concatenar no s
                // se tem verificar se é igual ao alias nesse caso concatenar em s
                // se for diferente a palavra deve ser alterada para o s mais o que estiver depois do ponto
                string NomeCol = PegaPalavraAtual();
                // A bare "." means no column text follows the period yet, so the name is inserted
                // at the caret and the text to colour becomes "alias.column".
                if (NomeCol.Equals(".")) {
                    // não tem o nome da coluna, fazer a inserção do mesmo no texto
                    iCursor = startPtr.GetOffsetToPosition(edtSQLExec.CaretPosition) + s.Length;
                    edtSQLExec.CaretPosition.InsertTextInRun(s);
                    NomeCol = alias + "." + s;
                }
                else {
                    // Otherwise the partial text after the period is joined to the alias, and the
                    // first word range that equals it is replaced with alias.column.
                    NomeCol = alias + "." + NomeCol;
                    // tem o nome do alias, verificar se esta correto
                    foreach (var wordRange in wordRanges) {
                        if (wordRange.Text.Equals(NomeCol)) {
                            iCursor = startPtr.GetOffsetToPosition(edtSQLExec.CaretPosition) + s.Length;
                            wordRange.Text = (alias + "." + s);
                            break;
                        }
                    }
                }

                // Colorir o nome da coluna
                foreach (var wordRange in wordRanges) {
                    if (wordRange.Text.Equals(NomeCol)) {
                        wordRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                        wordRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Color.FromRgb(204, 120, 50)));
                        break;
                    }
                }
            }

            edtSQLExec.Focus();
            edtSQLExec.CaretPosition = startPtr.GetPositionAtOffset(iCursor);
        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e) {
            Atualizar();
        }

        /// <summary>
        /// Order matters: clear the node fields, load tables and sequences into `tabelas`, then
        /// build the tree from those lists.
        /// </summary>
        private void Atualizar() {
            Limpar();
            tabelas.ListaTodasTabelas(SharedVariables.apps.StrConn);
            tabelas.ListaTodasSequencias(SharedVariables.apps.StrConn);
            MontaTreeView();
        }

        private void mytreeview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
        }

        private void gridTable_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // Hands the wheel event for gridTable to the PreviewMouseWheel method of `mouse`.
            mouse.PreviewMouseWheel(gridTable, e);
        }

        /// <summary>
        /// Loads rows of the double-clicked table into gridTable, with the row limit read from
        /// edtLimite. The name is the last non-empty TextBlock Tag found among the selected node's
        /// visual children. Column entries are StackPanels, not TreeViewItems, so selecting one
        /// leaves the name empty. Any failure clears the grid.
        /// </summary>
        private void mytreeview_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            string nome = "";
            getNode = ContainerFromItem(mytreeview.ItemContainerGenerator, mytreeview.SelectedItem);
            if (mytreeview.SelectedValue != null) {
                TreeViewItem node = mytreeview.SelectedItem as TreeViewItem;
                if (mytreeview.SelectedItem is string) {
                }

                if (node != null) {
                    foreach (TextBlock tb in FindVisualChildren<TextBlock>(node)) {
                        if (tb.Tag != null) {
                            if (!string.IsNullOrEmpty(tb.Tag.ToString()))
                                nome = tb.Tag.ToString();
                        }
                    }                    
                }else {
                    List<object> list = new List<object>();
                    list.Add(mytreeview.SelectedItem);
                    foreach (object item in list) {
                    }
                }
            }

            try { 
                txtNomeTabela.Text = "Tabela: " + nome;
                
                gridTable.ItemsSource = tabelas.SelectTabela(SharedVariables.apps.StrConn, nome, edtLimite.Text.Trim()).DefaultView;
            }
            catch (Exception) {
                gridTable.ItemsSource = null;
            }

            if (gridTable.ItemsSource != null) {
                for (int i = 0; i < gridTable.Columns.Count(); i++) {
                    string nome2 = gridTable.Columns[i].Header.ToString().Replace("_", "__");
                    gridTable.Columns[i].Header = nome2;
                }
            }
            gridTable.Items.Refresh();
            myTab.SelectedIndex = 0;

        }

        /// <summary>
        /// Depth-first search of the visual tree. Each matching child is yielded before its own
        /// descendants. Children are cast to FrameworkElement.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(FrameworkElement depObj) where T : FrameworkElement {
            if (depObj != null) {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++) {
                    FrameworkElement child = (FrameworkElement)VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T) {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child)) {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Searches item generators recursively for an item's container. Only realized containers
        /// are found, so items under collapsed nodes return null.
        /// </summary>
        private static TreeViewItem ContainerFromItem(ItemContainerGenerator containerGenerator, object item) {
            TreeViewItem containerThatMightContainItem = (TreeViewItem)containerGenerator.ContainerFromItem(item);
            if (containerThatMightContainItem != null)
                return containerThatMightContainItem;

            foreach (object child in containerGenerator.Items) {
                TreeViewItem parent = containerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (parent == null)
                    continue;
                containerThatMightContainItem = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (containerThatMightContainItem != null)
                    return containerThatMightContainItem;
                containerThatMightContainItem = ContainerFromItem(parent.ItemContainerGenerator, item);
                if (containerThatMightContainItem != null)
                    return containerThatMightContainItem;
            }
            return null;
        }

        /// <summary>
        /// Names the current column in the copy menu. For the first displayed column the header
        /// keeps its previous text.
        /// </summary>
        private void gridTable_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            var dgr = gridTable.SelectedItem;
            if (dgr != null) {
                int Coluna = gridTable.CurrentCell.Column.DisplayIndex;
                if (Coluna == 0)
                    return;

                string ColunaTx = gridTable.CurrentCell.Column.Header.ToString();
                mnCopiar.Header = "Copiar " + ColunaTx + "...";
            }
        }

        /// <summary>
        /// Copies the current cell's text from gridTable. It does nothing for the first displayed
        /// column or for cells that are not TextBlocks. Clipboard errors, such as the clipboard
        /// being held by another process, are ignored.
        /// </summary>
        private void mnCopiar_Click(object sender, RoutedEventArgs e) {
            var dgr = gridTable.SelectedItem;
            if (dgr != null && gridTable.CurrentCell.Column != null) {
                int Coluna = gridTable.CurrentCell.Column.DisplayIndex;
                if (Coluna == 0)
                    return;
                var celula = gridTable.CurrentCell.Column.GetCellContent(dgr) as TextBlock;
                if (celula == null)
                    return;
                string dataToCopy = celula.Text;
                try {
                    Clipboard.SetDataObject(dataToCopy);
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Copies the current cell's text from gridResultado, following the same rules as the
        /// gridTable copy.
        /// </summary>
        private void mnCopiarResultado_Click(object sender, RoutedEventArgs e) {
            var dgr = gridResultado.SelectedItem;
            if (dgr != null && gridResultado.CurrentCell.Column != null) {
                int Coluna = gridResultado.CurrentCell.Column.DisplayIndex;
                if (Coluna == 0)
                    return;
                var celula = gridResultado.CurrentCell.Column.GetCellContent(dgr) as TextBlock;
                if (celula == null)
                    return;
                string dataToCopy = celula.Text;
                try {
                    Clipboard.SetDataObject(dataToCopy);
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Names the current results column in the copy menu, with the same first-column rule.
        /// </summary>
        private void gridResultado_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            var dgr = gridResultado.SelectedItem;
            if (dgr != null) {
                int Coluna = gridResultado.CurrentCell.Column.DisplayIndex;
                if (Coluna == 0)
                    return;

                string ColunaTx = gridResultado.CurrentCell.Column.Header.ToString();
                mnCopiarResultado.Header = "Copiar " + ColunaTx + "...";
            }
        }

        /// <summary>
        /// Compares the entered password with a fixed string. On a match the panel hides; otherwise
        /// a message is shown and the field is selected again.
        /// </summary>
        private void btnOKSenha_Click(object sender, RoutedEventArgs e) {
            if (edtSenha.Password.Equals("SENHA_ADMIN_PLACEHOLDER"))
                gridSenha.Visibility = Visibility.Collapsed;
            else {
                MessageBox.Show("A Senha está errada!", "Nortex - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtSenha.SelectAll();
                edtSenha.Focus();
            }

        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the window; this only works when it was opened with
            // ShowDialog.
            this.DialogResult = false;
        }
    }
}
