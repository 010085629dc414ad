/*
 * Holds an id_estado string, a nome_Estado string and a Bandeira image. The constructor stores
 * each argument unchanged, so null strings or a null image pass straight through.
 */
using System.Windows.Media.Imaging;

namespace EvreVik.ViewModel
{
    public class ListaEstados
    {
        public string id_estado { get; set; }
        public string nome_Estado { get; set; }
        public BitmapImage Bandeira { get; set; }

        public ListaEstados(string id_estado, string nome_Estado, BitmapImage Bandeira)
        {
            this.id_estado = id_estado;
            this.nome_Estado = nome_Estado;
            this.Bandeira = Bandeira;
        }

    }
}
