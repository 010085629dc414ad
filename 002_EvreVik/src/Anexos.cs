/*
 * Holds one attachment entry: a full description, a shortened description and an icon image, all
 * set together through the constructor and changeable afterwards.
 */
using System.Windows;
using System.Windows.Media;

namespace EvreVik
{
    public class Anexos
    {
        public string desc_completa { get; set; }
        public string desc_reduzida { get; set; }
        public ImageSource img_Icone { get; set; }

        public Anexos(string desc_completa, string desc_reduzida, ImageSource img_Icone)
        {
            this.desc_completa = desc_completa;
            this.desc_reduzida = desc_reduzida;
            this.img_Icone = img_Icone;
        }
    }
}
