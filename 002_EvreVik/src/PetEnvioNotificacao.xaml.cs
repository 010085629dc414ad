/*
 * Builds the list of pets whose owners should be notified about ration, vaccine, bath or grooming,
 * and records which notices were sent. Inicializa runs four queries in a fixed order and merges
 * them into one entry per pet. It then prunes each entry against the pet_reg_notific history and
 * binds what is left to myListNotific. Clicking a row's send button stores that row's client and
 * pet in id_clifor and id_pet and opens gridNotificEnviada. btnOk_Click then writes the toggled
 * notice dates for that pair. The send click must therefore come before the OK click.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para PetEnvioNotificacao.xaml
    /// </summary>
    public partial class PetEnvioNotificacao : Window
    {
        App app = System.Windows.Application.Current as App;
        classFoto auxFoto = new classFoto();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        private SelectPetConfig sPetConfig = new SelectPetConfig();
        private SelectPetNotificacao sNotific = new SelectPetNotificacao();
        private SelectPetRegNotific sRegNot = new SelectPetRegNotific();
        ClassUpdate Update = new ClassUpdate();

        /// <summary>
        /// One entry per pet, bound as ItemsSource of myListNotific. Because it is an
        /// ObservableCollection, the Remove calls in the click handlers update the visible list
        /// without rebinding.
        /// </summary>
        ObservableCollection<ClassPetNotificFinal> ListPetNotificFinal = new ObservableCollection<ClassPetNotificFinal>();
        /// <summary>
        /// Client and pet of the row whose send button was clicked last; btnOk_Click reads them to
        /// know which registry row to update or insert.
        /// </summary>
        int id_clifor = 0, id_pet = 0;

        public PetEnvioNotificacao()
        {
            InitializeComponent();
            // The confirmation panel stays hidden until a message has been opened for some row.
            gridNotificEnviada.Visibility = Visibility.Hidden;
            // Inicializa is async void, so the constructor returns before the queries finish and
            // the list fills in later.
            Inicializa();
        }

        /// <summary>
        /// Clears and rebuilds ListPetNotificFinal in the order ration, vaccine, bath, grooming,
        /// then applies the notification history, then drops entries with nothing left to show.
        /// Each step reads the result of the previous one, so the order matters.
        /// </summary>
        private async void Inicializa()
        {
            // These stay 0 when the configuration query returns no rows.
            int dias_notificar = 0, id_grupo_racao = 0, id_grupo_banho = 0, id_grupo_tosa = 0;

            ListPetNotificFinal.Clear();

            await sPetConfig.BuscaConfigPet(SharedVariables.apps.StrConn);
            // If several configuration rows come back, the values from the last row win.
            foreach (ClassPetConfig c in sPetConfig.ListConfigPet)
            {
                dias_notificar = c.dias_notificar;
                id_grupo_racao = c.id_grupo_racao;
                id_grupo_banho = c.id_grupo_banho;
                id_grupo_tosa = c.id_grupo_tosa;
            }

            // The ration pass always adds new entries because the list was just cleared. Each
            // entry starts with the product in prod1 and an empty servicos text.
            await sNotific.BuscaPetNotificRacao(SharedVariables.apps.StrConn, dias_notificar, id_grupo_racao,"duracao_racao");
            if (sNotific.ListPetNotificRacao != null || sNotific.ListPetNotificRacao.Count > 0)
            {
                foreach (ClassPetNotificacao c in sNotific.ListPetNotificRacao)
                    ListPetNotificFinal.Add(new ClassPetNotificFinal(c.id_clifor,c.id_pet,c.data_emissao,c.razaosocial,c.nome_pet,c.numerofone,BuscaFoto(c.id_pet),c.prod1, "", "S", "N",c.duracao_racao,c.banho_dias,c.tosa_dias,"N"));
            }

            // Vaccine pass. If nothing is in the list yet, each pet gets a new entry with servicos
            // "Vacina". Otherwise the pet is merged into any existing entry with the same id_pet.
            await sNotific.BuscaPetNotificVacina(SharedVariables.apps.StrConn, dias_notificar);
            if (ListPetNotificFinal == null || ListPetNotificFinal.Count == 0)
            {
                if (sNotific.ListPetNotificVacina != null || sNotific.ListPetNotificVacina.Count > 0)
                {
                    foreach (ClassPetNotificacao c in sNotific.ListPetNotificVacina)
                    {
                        ListPetNotificFinal.Add(new ClassPetNotificFinal(c.id_clifor, c.id_pet, c.data_emissao, c.razaosocial, c.nome_pet, c.numerofone, BuscaFoto(c.id_pet), c.prod1, "Vacina", "S", "S",c.duracao_racao,c.banho_dias,c.tosa_dias,"S"));
                    }
                }
            }
            else
            {
                foreach (ClassPetNotificacao c in sNotific.ListPetNotificVacina)
                {
                    // Matching is by id_pet only. A pet already added by the ration pass is
                    // therefore updated in place, not duplicated.
                    int count = (from x in ListPetNotificFinal where x.id_pet == c.id_pet select x).Count();
                    if (count > 0)
                    {
                        foreach (ClassPetNotificFinal n in from x in ListPetNotificFinal where x.id_pet == c.id_pet select x)
                        {
                            if (string.IsNullOrWhiteSpace(n.servicos))
                            {
                                n.servicos = "Vacina";
                                n.ServicoVisivel = "S";
                            }
                            else if (!n.servicos.Contains("vacina"))
                            {
                                n.servicos = "Vacina";
                                n.ServicoVisivel = "S";
                            }

                            // Shows the button that lets the user stop vaccine notices for this
                            // pet.
                            n.btnExluirVacina = "S";
                        }
                    }
                    else
                    {
                        ListPetNotificFinal.Add(new ClassPetNotificFinal(c.id_clifor, c.id_pet, c.data_emissao, c.razaosocial, c.nome_pet, c.numerofone, BuscaFoto(c.id_pet), c.prod1, "Vacina", "S", "S", c.duracao_racao, c.banho_dias, c.tosa_dias, "S"));
                    }
                }
            }

            // The bath pass reuses BuscaPetNotificRacao with the bath group and the "banho_dias"
            // column. This overwrites sNotific.ListPetNotificRacao, which is why the ration
            // results had to be consumed first.
            await sNotific.BuscaPetNotificRacao(SharedVariables.apps.StrConn, dias_notificar, id_grupo_banho,"banho_dias");
            if (ListPetNotificFinal == null || ListPetNotificFinal.Count == 0)
            {
                foreach (ClassPetNotificacao c in sNotific.ListPetNotificRacao)
                {
                    ListPetNotificFinal.Add(new ClassPetNotificFinal(c.id_clifor, c.id_pet, c.data_emissao, c.razaosocial, c.nome_pet, c.numerofone, BuscaFoto(c.id_pet), c.prod1, "Banho", "S", "S", c.duracao_racao, c.banho_dias, c.tosa_dias, "N"));
                }
            }
            else
            {
                foreach (ClassPetNotificacao c in sNotific.ListPetNotificRacao)
                {
                    int count = (from x in ListPetNotificFinal where x.id_pet == c.id_pet select x).Count();
                    if (count > 0)
                    {
                        foreach (ClassPetNotificFinal n in from x in ListPetNotificFinal where x.id_pet == c.id_pet select x)
                        {
                            if (string.IsNullOrWhiteSpace(n.servicos))
                            {
                                n.servicos = "Banho";
                                n.ServicoVisivel = "S";
                                // The bath interval is copied onto the entry so the history check
                                // below compares against this query's value.
                                n.banho_dias = c.banho_dias;
                            }
                            else if (!n.servicos.Contains("Banho"))
                            {
                                // Appends rather than replaces, e.g. "Vacina" becomes "Vacina -
                                // Banho". The Contains check keeps a pet listed twice in the query
                                // from adding "Banho" twice.
                                n.servicos += " - Banho";
                                n.ServicoVisivel = "S";
                                n.banho_dias = c.banho_dias;
                            }
                        }
                    }
                    else
                    {
                        ListPetNotificFinal.Add(new ClassPetNotificFinal(c.id_clifor, c.id_pet, c.data_emissao, c.razaosocial, c.nome_pet, c.numerofone, BuscaFoto(c.id_pet), c.prod1, "Banho", "S", "S", c.duracao_racao, c.banho_dias, c.tosa_dias, "N"));
                    }
                }
            }

            // The grooming pass follows the same merge rules as the bath pass, using the grooming
            // group and the "tosa_dias" column.
            await sNotific.BuscaPetNotificRacao(SharedVariables.apps.StrConn, dias_notificar, id_grupo_tosa,"tosa_dias");
            if (ListPetNotificFinal == null || ListPetNotificFinal.Count == 0)
            {
                foreach (ClassPetNotificacao c in sNotific.ListPetNotificRacao)
                {
                    ListPetNotificFinal.Add(new ClassPetNotificFinal(c.id_clifor, c.id_pet, c.data_emissao, c.razaosocial, c.nome_pet, c.numerofone, BuscaFoto(c.id_pet), c.prod1, "Tosa", "S", "S", c.duracao_racao, c.banho_dias, c.tosa_dias, "N"));
                }
            }
            else
            {
                foreach (ClassPetNotificacao c in sNotific.ListPetNotificRacao)
                {
                    int count = (from x in ListPetNotificFinal where x.id_pet == c.id_pet select x).Count();
                    if (count > 0)
                    {
                        foreach (ClassPetNotificFinal n in from x in ListPetNotificFinal where x.id_pet == c.id_pet select x)
                        {
                            if (string.IsNullOrWhiteSpace(n.servicos))
                            {
                                n.servicos = "Tosa";
                                n.ServicoVisivel = "S";
                                n.tosa_dias = c.tosa_dias;
                            }
                            else if (!n.servicos.Contains("Tosa"))
                            {
                                // Example: "Vacina - Banho" becomes "Vacina - Banho - Tosa", and
                                // tosa_dias is taken from this query for the check below.
                                n.servicos += " - Tosa";
                                n.ServicoVisivel = "S";
                                n.tosa_dias= c.tosa_dias;
                            }
                        }
                    }
                    else
                    {
                        ListPetNotificFinal.Add(new ClassPetNotificFinal(c.id_clifor, c.id_pet, c.data_emissao, c.razaosocial, c.nome_pet, c.numerofone, BuscaFoto(c.id_pet), c.prod1, "Tosa", "S", "S", c.duracao_racao, c.banho_dias, c.tosa_dias, "N"));
                    }
                }
            }

            // Loads notification history rows. Each list entry is matched to history rows by both
            // id_clifor and id_pet.
            await sRegNot.BuscaPetRegNotific(SharedVariables.apps.StrConn, 0, 0);
            if (sRegNot.ListPetRegNotific != null && sRegNot.ListPetRegNotific.Count > 0)
            {
                foreach (ClassPetNotificFinal c in ListPetNotificFinal)
                {
                    foreach (ClassPetRegNotific r in from x in sRegNot.ListPetRegNotific where x.id_clifor == c.id_clifor && x.id_pet == c.id_pet select x)
                    {
                        // Days since each kind of notice was last sent. A date stored as new
                        // DateTime() (year 1, see btnOk_Click) gives a span of hundreds of
                        // thousands of days, so that item always counts as due.
                        TimeSpan Banho = (DateTime.Now.Date - r.dt_not_banho);
                        TimeSpan Tosa = (DateTime.Now.Date - r.dt_not_tosa);
                        TimeSpan Vacina = (DateTime.Now.Date - r.dt_not_vacina);
                        TimeSpan Racao = (DateTime.Now.Date - r.dt_not_racao);
                        string Servico = c.servicos;

                        // The vaccine is dropped if a vaccine notice went out less than 30 days
                        // ago, or if flg_not_vacina was set to "N" by btnExcluirVacina_Click.
                        if (Vacina.Days < 30 || r.flg_not_vacina.Equals("N"))
                        {
                            Servico = Servico.Replace(" - Vacina", "").Replace("Vacina", "");
                            c.servicos = Servico;
                        }
                        
                        // Example: banho_dias 15, last bath notice 10 days ago; 10 > 15 is false,
                        // so "Banho" is stripped. " - Banho" is replaced before a bare "Banho", so
                        // "Vacina - Banho - Tosa" becomes "Vacina - Tosa".
                        int Dias = c.banho_dias;
                        if (!(Banho.Days > Dias))
                            c.servicos = Servico = Servico.Replace(" - Banho", "").Replace("Banho", "");

                        // Servico carries the already-stripped text forward, so each removal
                        // builds on the previous one rather than on the original c.servicos.
                        Dias = c.tosa_dias;
                        if (!(Tosa.Days > Dias))
                            c.servicos = Servico = Servico.Replace(" - Tosa", "").Replace("Tosa", "");

                        Dias = c.duracao_racao;
                        // Ration is not part of servicos; it is suppressed by clearing prod1,
                        // which the visibility step below turns into RacaoVisivel "N".
                        if (!(Racao.Days > Dias))
                            c.prod1 = "";

                    }
                }
            }

            // Entries to drop are collected here and removed after the loop, because removing from
            // ListPetNotificFinal while enumerating it with foreach would throw
            // InvalidOperationException.
            ObservableCollection<ClassPetNotificFinal> ListPetNotificTemp = new ObservableCollection<ClassPetNotificFinal>();

            foreach (ClassPetNotificFinal c in ListPetNotificFinal)
            {
                if (String.IsNullOrEmpty(c.prod1)) c.RacaoVisivel = "N";
                if (String.IsNullOrEmpty(c.servicos)) c.ServicoVisivel = "N";

                // An entry with neither ration nor any service left has nothing to notify, so it
                // is queued for removal.
                if (c.ServicoVisivel.Equals("N") && c.RacaoVisivel.Equals("N"))
                {
                    ListPetNotificTemp.Add(c);
                }

                // The delete-vaccine button follows the final text, after the history check may
                // have removed "Vacina".
                if (c.servicos.Contains("Vacina"))
                    c.btnExluirVacina = "S";
                else
                    c.btnExluirVacina = "N";

                if (!String.IsNullOrEmpty(c.servicos))
                {
                    // Stripping a first item can leave a leading separator. Example: "Banho -
                    // Tosa" with Banho stripped becomes " - Tosa", and this turns it into "Tosa".
                    string _char = c.servicos.Substring(0, 2);
                    if (_char.Equals(" -"))
                    {
                        string serv = c.servicos.Substring(2, c.servicos.Length-2).Trim();
                        c.servicos = serv;
                    }
                }
            }

            if (ListPetNotificTemp != null && ListPetNotificTemp.Count > 0)
            {
                foreach (ClassPetNotificFinal c in ListPetNotificTemp)
                {
                    ListPetNotificFinal.Remove(c);
                }
            }

            // The list is bound only once all merging and pruning is done.
            myListNotific.ItemsSource = ListPetNotificFinal;
        }

        /// <summary>
        /// Loads the photo from &lt;CaminhoFotoPet&gt;\&lt;id_pet&gt;.jpg. When GetByteArrayFoto
        /// returns null, it falls back to the placeholder image packed in the Icons assembly.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage BuscaFoto(int id_pet)
        {
            byte[] teste = auxFoto.GetByteArrayFoto(SharedVariables.apps.CaminhoFotoPet + @"\" + id_pet.ToString() + ".jpg");
            System.Windows.Media.Imaging.BitmapImage bi = null;

            if (teste != null)
                bi = auxFoto.DecodificarFoto(teste);
            else
                bi = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));

            return bi;
        }

        /// <summary>
        /// Opens a chat link for the row's phone and prepares the confirmation panel with one
        /// toggle per item still pending for that pet.
        /// </summary>
        private async void btnAbrirWhatsApp_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var item = btn.DataContext as ClassPetNotificFinal;

            // Stops before any state changes, so id_clifor and id_pet keep the values from the
            // previous send.
            if (item.numerofone.Trim().Equals(""))
            {
                MessageBox.Show("Esse Cliente não tem um telefone associado ou o telefone associado, não está definido como um telefone para WhatsApp. Corrija no cadastro de cliente e tente novamente!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Remembered for btnOk_Click, which runs later from the confirmation panel.
            id_clifor = item.id_clifor;
            id_pet = item.id_pet;

            // The ration toggle is shown only when prod1 survived the history check in Inicializa.
            if (!String.IsNullOrEmpty(item.prod1))
            {
                txtRacao.Visibility = Visibility.Visible;
                tgRacao.Visibility = Visibility.Visible;
            }
            else
            {
                txtRacao.Visibility = Visibility.Hidden;
                tgRacao.Visibility = Visibility.Hidden;
            }

            // Each service toggle is shown only if its name is still in servicos, so the user can
            // only confirm notices that were actually pending.
            if (!String.IsNullOrEmpty(item.servicos))
            {
                if (item.servicos.Contains("Vacina"))
                {
                    txtVacina.Visibility = Visibility.Visible;
                    tgVacina.Visibility = Visibility.Visible;
                }
                else
                {
                    txtVacina.Visibility = Visibility.Hidden;
                    tgVacina.Visibility = Visibility.Hidden;
                }

                if (item.servicos.Contains("Banho"))
                {
                    txtBanho.Visibility = Visibility.Visible;
                    tgBanho.Visibility = Visibility.Visible;
                }
                else
                {
                    txtBanho.Visibility = Visibility.Hidden;
                    tgBanho.Visibility = Visibility.Hidden;
                }

                if (item.servicos.Contains("Tosa"))
                {
                    txtTosa.Visibility = Visibility.Visible;
                    tgTosa.Visibility = Visibility.Visible;
                }
                else
                {
                    txtTosa.Visibility = Visibility.Hidden;
                    tgTosa.Visibility = Visibility.Hidden;
                }
            }

            // The phone is stripped of formatting by Aux.SemFormatacao and appended after a fixed
            // prefix, with a greeting preset as the message text.
            string URL = "https://api.whatsapp.com/send?phone=550" + Aux.SemFormatacao(item.numerofone).Trim() + "&text=Olá";
            try
            {
                // On success the confirmation panel opens and the row leaves the list. A reload
                // through Atualizar brings it back only if the history still marks it as due.
                System.Diagnostics.Process.Start(URL);
                gridNotificEnviada.Visibility = Visibility.Visible;
                ListPetNotificFinal.Remove(item);
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                // Fallback when starting the URL directly raises Win32Exception. In this path the
                // panel is not shown and the row stays in the list.
                System.Diagnostics.Process.Start("IExplore.exe", URL);
            }
        }

        /// <summary>
        /// Records which notices were sent for the client and pet stored by the last send click.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // At least one toggle must be on; otherwise nothing would be written.
            if (!tgVacina.Toggled1 && !tgRacao.Toggled1 && !tgBanho.Toggled1 && !tgTosa.Toggled1)
            {
                MessageBox.Show("Você deve marcar algum item como Notificado/Enviado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Checks whether this pair already has a history row, to choose between updating that
            // row and inserting a new one.
            await sRegNot.BuscaPetRegNotific(SharedVariables.apps.StrConn, id_clifor, id_pet);

            if (sRegNot.ListPetRegNotific != null && sRegNot.ListPetRegNotific.Count > 0)
            {
                // Each toggled item gets its own UPDATE setting its date to the database's now();
                // untoggled dates keep their old values.
                if (tgVacina.Toggled1)
                    await Update.ExcSql(SharedVariables.apps.StrConn, @"update pet_reg_notific set dt_not_vacina = now() where id_clifor ='" + id_clifor.ToString() + @"' and id_pet='" + id_pet.ToString() + @"';");

                if (tgRacao.Toggled1)
                    await Update.ExcSql(SharedVariables.apps.StrConn, @"update pet_reg_notific set dt_not_racao = now() where id_clifor ='" + id_clifor.ToString() + @"' and id_pet='" + id_pet.ToString() + @"';");

                if (tgBanho.Toggled1)
                    await Update.ExcSql(SharedVariables.apps.StrConn, @"update pet_reg_notific set dt_not_banho = now() where id_clifor ='" + id_clifor.ToString() + @"' and id_pet='" + id_pet.ToString() + @"';");

                if (tgTosa.Toggled1)
                    await Update.ExcSql(SharedVariables.apps.StrConn, @"update pet_reg_notific set dt_not_tosa = now() where id_clifor ='" + id_clifor.ToString() + @"' and id_pet='" + id_pet.ToString() + @"';");
            }
            else
            {
                // Untoggled items are inserted as new DateTime() (year 1). When Inicializa reads
                // them back, they count as never notified.
                DateTime dt_not_vacina = new DateTime();
                DateTime dt_not_racao = new DateTime();
                DateTime dt_not_banho = new DateTime();
                DateTime dt_not_tosa = new DateTime();


                if (tgRacao.Toggled1) dt_not_racao = DateTime.Now.Date;
                if (tgVacina.Toggled1) dt_not_vacina = DateTime.Now.Date;
                if (tgBanho.Toggled1) dt_not_banho = DateTime.Now.Date;
                if (tgTosa.Toggled1) dt_not_tosa = DateTime.Now.Date;


                InsertReg(id_clifor, id_pet, dt_not_vacina, dt_not_racao, dt_not_banho, dt_not_tosa);
            }


            // Resets the toggles for the next send and closes the panel. The row was already
            // removed from the list when the link opened.
            tgRacao.trocaStatus(false);
            tgVacina.trocaStatus(false);
            tgBanho.trocaStatus(false);
            tgTosa.trocaStatus(false);
            gridNotificEnviada.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Closes the panel without writing anything. The row removed at send time stays off the
        /// list until the next reload.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            tgRacao.trocaStatus(false);
            tgVacina.trocaStatus(false);
            tgBanho.trocaStatus(false);
            tgTosa.trocaStatus(false);
            gridNotificEnviada.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Inserts a history row with parameterized values and returns true on success. On failure
        /// it passes the error text to Aux.MessagemErrosPostgres and shows the raw error if that
        /// returns false; both failure paths return false.
        /// </summary>
        private Boolean InsertReg(int id_clifor, int id_pet, DateTime dt_not_vacina, DateTime dt_not_racao, DateTime dt_not_banho, DateTime dt_not_tosa)
        {
            using (var con = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                con.Open();
                string sql = @"insert into pet_reg_notific (id_clifor, id_pet, dt_not_vacina, dt_not_racao, dt_not_banho, dt_not_tosa) values (@id_clifor, @id_pet, @dt_not_vacina, @dt_not_racao, @dt_not_banho, @dt_not_tosa);";
                using (var cmd = new NpgsqlCommand(sql, con))
                {
                    cmd.Parameters.AddWithValue("id_clifor", id_clifor);
                    cmd.Parameters.AddWithValue("id_pet", id_pet);
                    cmd.Parameters.AddWithValue("dt_not_vacina", dt_not_vacina);
                    cmd.Parameters.AddWithValue("dt_not_racao", dt_not_racao);
                    cmd.Parameters.AddWithValue("dt_not_banho", dt_not_banho);
                    cmd.Parameters.AddWithValue("dt_not_tosa", dt_not_tosa);

                    try
                    {
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception err)
                    {

                        if (!Aux.MessagemErrosPostgres(err.ToString()))
                        {
                            MessageBox.Show(err.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets flg_not_vacina to 'N' for this client and pet, so the history check in Inicializa
        /// strips "Vacina" on later loads. The whole row, including ration, bath and grooming, is
        /// removed from the current list.
        /// </summary>
        private async void btnExcluirVacina_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var item = btn.DataContext as ClassPetNotificFinal;

            await Update.ExcSql(SharedVariables.apps.StrConn, @"update pet_reg_notific set flg_not_vacina = 'N' where id_clifor ='" + item.id_clifor.ToString() + @"' and id_pet='" + item.id_pet.ToString() + @"';");
            ListPetNotificFinal.Remove(item);
        }

        /// <summary>
        /// Rebuilds the list from the database, restoring rows that were removed in this session
        /// but are still due.
        /// </summary>
        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            Inicializa();
        }

    }

}
