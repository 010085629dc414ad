using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvreVik.Custom_Control
{
    /// <summary>
    /// An on/off switch. A click flips it while it is enabled; code reads the state from Toggled1
    /// and sets it with trocaStatus.
    /// </summary>
    public partial class ToggleSwitch : UserControl
    {
        /// <summary>
        /// True while the switch is on.
        /// </summary>
        public bool Toggled1 { get; private set; }

        public ToggleSwitch()
        {
            InitializeComponent();
            trocaStatus(false);
        }

        /// <summary>
        /// Sets the switch on (true) or off (false) and draws it in that state.
        /// </summary>
        public void trocaStatus(bool Status)
        {
            Toggled1 = Status;

            if (Status)
            {
                Back.Background = Brushes.MediumSeaGreen;
                Dot.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else
            {
                Back.Background = Brushes.LightGray;
                Dot.HorizontalAlignment = HorizontalAlignment.Left;
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A disabled switch gets no mouse events, so only an enabled one flips.
            trocaStatus(!Toggled1);
        }
    }
}
