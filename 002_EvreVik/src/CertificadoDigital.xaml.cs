/*
 * Shows a dialog for choosing a PFX certificate and its password, then saves them as the
 * application's preferred certificate. The constructor loads the current path and password from
 * the preferred ConfigGerais row in the SQLite database. Picking a new file records its path in
 * CaminhoFileName, and that path tells the OK handler to copy the file into a per-CNPJ folder
 * under the user's documents. The OK handler opens the certificate with the password to read its
 * subject. It then saves path, password and subject to the shared application variables and the
 * database, and closes the dialog.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ViewModel;
using Microsoft.Win32;

using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Data.Sqlite;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para CertificadoDigital.xaml
    /// </summary>
    public partial class CertificadoDigital : Window
    {
        Criptografia cp = new Criptografia();
        App app = System.Windows.Application.Current as App;
        ConfigRegionais cr = new ConfigRegionais();

        string InsertOUEdite = "";

        /// <summary>
        /// Path picked through the file dialog in this session. While it stays empty, the OK
        /// handler uses the typed path as it is and copies nothing.
        /// </summary>
        string CaminhoFileName = "";

        public CertificadoDigital()
        {
            InitializeComponent();

            InsertOUEdite = "INSERT";

            using (SqliteConnection cnx = new SqliteConnection("Data Source=" + app.SqliteConx))
            {
                cnx.Open();

                string SQLbusca = @"select * from ConfigGerais where preferencial='S'";

                using (SqliteCommand command = new SqliteCommand(SQLbusca, cnx))
                {
                    SqliteDataReader read = command.ExecuteReader();

                    // If several rows are marked preferencial='S', the last one read fills the
                    // fields. If none is, both fields stay empty.
                    while (read.Read())
                    {
                        edtCaminho.Text = read["caminho_certificado"].ToString();
                        // The password is stored encrypted, so it is decrypted before being shown.
                        edtSenha.Password = cp.Decrypt(read["senha_certificado"].ToString());
                    }
                }

                cnx.Close();
            }

            InsertOUEdite = "EDITE";
        }

        private void btnBuscaCert_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "Certificados Files(*.pfx;*.PFX)|*.pfx;*.PFX|All files (*.*)|*.*";

            if (openFileDialog1.ShowDialog() == true)
            {
                CaminhoFileName = openFileDialog1.FileName;
                edtCaminho.Text = openFileDialog1.FileName;
                // A newly chosen file needs its own password, so the previous one is cleared.
                edtSenha.Password = "";
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (edtCaminho.Text.Equals(""))
            {
                MessageBox.Show("Informe um caminho para localizar o certificado digital.","SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            } else if (edtSenha.Password.Equals(""))
            {
                MessageBox.Show("Informe uma senha para este certificado digital.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            } else
            {
                #region gravando o certificado num repositório de segurança da máquina
                
                //localização do certificado
                string LocationDatacenter = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
               
                // Slashes in the CNPJ are replaced because "/" cannot appear inside a Windows
                // folder name.
                LocationDatacenter = LocationDatacenter + @"\ZALLENIX\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + @"\CertificadoDigital\";

                // criando o diretório
                if (!System.IO.Directory.Exists(LocationDatacenter))
                {
                    System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(LocationDatacenter);
                }

                string CaminhoDestinoCert = "";

                if (!string.IsNullOrEmpty(CaminhoFileName))
                {
                    //renomeando o certificado

                    CaminhoDestinoCert = LocationDatacenter + DateTime.Now.ToString().Replace("/",".").Replace(":","-") + ".pfx";

                    //gravando o certificado local
                    try
                    {
                        // File.Copy without overwrite throws if the target name already exists, as
                        // when two imports fall within the same second. The catch below then stops
                        // the save.
                        System.IO.File.Copy(CaminhoFileName, CaminhoDestinoCert);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Não foi possível mover o Certificado para de destino:\r\n\r\n" + LocationDatacenter, "SSL - Importação de XML", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                } else
                {
                    CaminhoDestinoCert = edtCaminho.Text.Trim();
                }

                #endregion

                string SujeitoCert = "";

                try
                {
                    // Opening the file with the password checks both together. A wrong password or
                    // a missing file throws, and the catch stops before anything is saved. A file
                    // already copied above stays in the folder.
                    X509Certificate2 cert = new X509Certificate2(CaminhoDestinoCert, edtSenha.Password);
                    if (cert != null)
                    {
                        SujeitoCert = cert.Subject.ToString();
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Seu Certificado digital não foi encontrado. Não é possível continuar sem um certificado digital.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                //gravando na variável geral do software
                SharedVariables.apps.CaminhoCertificado = CaminhoDestinoCert;
                // Later code reads the certificate through these shared variables, which keep the
                // password unencrypted. Only the database copy is encrypted.
                SharedVariables.apps.SenhaCertificado = edtSenha.Password;

                using (SqliteConnection cnx = new SqliteConnection("Data Source=" + app.SqliteConx))
                {
                    cnx.Open();

                    // Like the constructor, this touches only rows with preferencial='S'. If there
                    // is no such row, nothing is written, yet the dialog still closes with
                    // success.
                    string SQLupdate = @"update ConfigGerais set caminho_certificado=@caminho, senha_certificado=@senha, info_certificado=@info where preferencial = 'S'";

                    using (SqliteCommand command = new SqliteCommand(SQLupdate, cnx))
                    {
                        command.Parameters.AddWithValue("@caminho", CaminhoDestinoCert);
                        command.Parameters.AddWithValue("@senha", cp.Encrypt(edtSenha.Password));
                        command.Parameters.AddWithValue("@info", SujeitoCert);
                        command.ExecuteNonQuery();
                    }

                    cnx.Close();
                }

                // Setting DialogResult closes the window and returns true to the caller of
                // ShowDialog.
                DialogResult = true;
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window with false, leaving the database and shared variables unchanged.
            DialogResult = false;
        }
    }
}
