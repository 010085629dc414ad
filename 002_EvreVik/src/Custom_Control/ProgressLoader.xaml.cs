/*
 * Code-behind for a WPF user control whose only logic is loading its XAML-defined layout when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EvreVik.Custom_Control
{
    /// <summary>
    /// Interaction logic for ProgressLoader.xaml
    /// </summary>
    public partial class ProgressLoader : UserControl
    {
        public ProgressLoader()
        {
            // Builds the control's visual tree from XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
