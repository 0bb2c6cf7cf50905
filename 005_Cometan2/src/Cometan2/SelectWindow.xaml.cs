using System.Collections.Generic;
using System.Windows;

namespace Cometan2
{
    /// <summary>
    /// Picks one of the comment files found for the movie. OK sets the main window's
    /// current_commPath and DialogResult true; closing the window picks none.
    /// </summary>
    public partial class SelectWindow : Window
    {
        MainWindow main;
        string folder;

        public SelectWindow(MainWindow m, string folder, List<string> fileNames)
        {
            InitializeComponent();
            main = m;
            this.folder = folder;
            Owner = Window.GetWindow(main);
            list_files.ItemsSource = fileNames;
            list_files.SelectedIndex = 0;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (list_files.SelectedItem == null)
                return;
            main.current_commPath = folder + @"\" + (string)list_files.SelectedItem;
            DialogResult = true;
        }
    }
}
