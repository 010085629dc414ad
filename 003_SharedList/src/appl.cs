/*
 * Static holder for collections that any part of the program can read, fill or replace through its
 * public static members.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using ViewModel;

namespace SharedList
{
    public static class appl
    {
        /// <summary>
        /// Starts null, as do the two properties below, until a caller assigns it; the other lists
        /// start empty.
        /// </summary>
        public static System.Collections.Generic.List<Empresa> EmpresaCliente;

        public static ObservableCollection<PermissaoTelas> uPermissaoTelas { get; set; }
        public static ObservableCollection<ClassUsuariosGram> ListUserGram { get; set; }

        public static List<classEmail> appclassEmail = new List<classEmail>();

        public static List<classFone> appclassFone = new List<classFone>();

        public static List<ClassPDVAuxCrediarioReceber> ListCrediarioReceber = new List<ClassPDVAuxCrediarioReceber>();


        /// <summary>
        /// ObservableCollection raises change notifications on add or remove, unlike the plain
        /// lists above.
        /// </summary>
        public static ObservableCollection<classConfigSistema> ListConfigSistema = new ObservableCollection<classConfigSistema>();


    }
}
