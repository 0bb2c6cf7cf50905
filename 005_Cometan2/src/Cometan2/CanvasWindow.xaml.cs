/*
 * Window owned by the main window; it forces itself back to maximized whenever its window state
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Cometan2 {
    public partial class CanvasWindow : Window
    {
        public CanvasWindow(MainWindow main)
        {
            this.InitializeComponent();
            this.Owner = (Window)main;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Maximized;
        }
    }
}
