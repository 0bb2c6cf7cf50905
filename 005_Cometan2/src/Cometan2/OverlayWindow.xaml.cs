using System.Windows;
using System.Windows.Controls;

namespace Cometan2
{
    /// <summary>
    /// A borderless window kept over the ActiveX player, which WPF cannot draw over, holding the
    /// skin grid (title, comments and controls over the video).
    /// </summary>
    public partial class OverlayWindow : Window
    {
        Grid parent;
        double ratio;

        /// <param name="parent">the grid that holds the player</param>
        /// <param name="skin">the grid shown over it</param>
        /// <param name="ratio">WPF units per device pixel</param>
        public OverlayWindow(Grid parent, Grid skin, double ratio)
        {
            InitializeComponent();
            this.parent = parent;
            this.ratio = ratio;
            grid_overlay.Children.Add(skin);
            Owner = Window.GetWindow(parent);
            Owner.LocationChanged += (s, e) => Fit();
            parent.SizeChanged += (s, e) => Fit();
            Show();
            Fit();
        }

        /// <summary>
        /// Lays the window over parent; the screen point is in device pixels.
        /// </summary>
        void Fit()
        {
            Point p = parent.PointToScreen(new Point(0, 0));
            Left = p.X * ratio;
            Top = p.Y * ratio;
            Width = parent.ActualWidth;
            Height = parent.ActualHeight;
        }

        /// <summary>
        /// Sets the volume through the main window's slider, which hands it to the player.
        /// </summary>
        public void myChangeVolume(double volume)
        {
            ((MainWindow)Owner).slider_Volume.Value = volume;
        }
    }
}
