/*
 * A data holder for one record. The constructor copies its nine arguments unchanged into public
 * properties: ddd and numerofone as separate strings, a contact block, and a WPF BitmapImage for
 * display. Nothing validates or formats the number.
 */
using System.Windows.Media.Imaging;

namespace ViewModel
{
    public class classFone
    {
        public int id_fone { get; set; }
        public int id_clifor { get; set; }
        public int codtipofone { get; set; }
        public string ddd { get; set; }
        public string numerofone { get; set; }

        //Contatos
        public string f_contato { get; set; }
        public int f_setor { get; set; }
        public string desc_setor { get; set; }
        /// <summary>
        /// A WPF Freezable is tied to its creating thread unless frozen. Freeze it before an
        /// instance built off the UI thread reaches a binding.
        /// </summary>
        public BitmapImage imgTipoFone { get; set; }

        public classFone(
                          int id_fone, 
                          int id_clifor,
                          int codtipofone,
                          string ddd,
                          string numerofone,
                          string f_contato,
                          int f_setor,
                          string desc_setor,
                          BitmapImage imgTipoFone)
        {
            this.id_fone = id_fone;
            this.id_clifor = id_clifor;
            this.codtipofone = codtipofone;
            this.ddd = ddd;
            this.numerofone = numerofone;

            this.f_contato = f_contato;
            this.f_setor = f_setor;
            this.desc_setor = desc_setor;

            this.imgTipoFone = imgTipoFone;
        }
    }
}
