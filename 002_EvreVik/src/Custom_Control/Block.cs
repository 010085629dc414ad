using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvreVik.Custom_Control
{
    /// <summary>
    /// One segment of the ProgressLoader spinner: a small rounded bar.
    /// </summary>
    public class Block : UserControl
    {
        public Block()
        {
            Content = new Rectangle
            {
                Width = 4,
                Height = 10,
                RadiusX = 2,
                RadiusY = 2,
                Fill = Brushes.SteelBlue
            };
        }
    }
}
