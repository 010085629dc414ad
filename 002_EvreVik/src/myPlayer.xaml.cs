using System;
using System.Windows;

namespace EvreVik
{
    /// <summary>
    /// The help-video window: the help buttons hand it a YouTube video id through PassaURL and
    /// show it. When the player cannot be made to work they open the same video in the default
    /// browser themselves.
    /// </summary>
    public partial class myPlayer : Window
    {
        public myPlayer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the video with the given YouTube id into the window's browser.
        /// </summary>
        public void PassaURL(string idVideo)
        {
            Browser.Source = new Uri("https://www.youtube.com/embed/" + idVideo + "?autoplay=1");
        }
    }
}
