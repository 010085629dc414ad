/*
 * Pairs an int id_grupo and a desc_grupo string with a WPF BitmapImage. The constructor copies all
 * three arguments unchanged, and every property stays publicly settable afterwards.
 */
using System.Windows.Media.Imaging;

namespace EvreVik.ViewModel
{
    public class ListGrupoComImagem
{ 
    public int id_grupo { get; set; }
    public string desc_grupo { get; set; }
    public BitmapImage imagem { get; set; }

        public ListGrupoComImagem(int id_grupo, string desc_grupo, BitmapImage imagem)
        {
            this.id_grupo = id_grupo;
            this.desc_grupo = desc_grupo;
            this.imagem = imagem;
        }
    }
}
