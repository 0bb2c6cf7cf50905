/*
 * Window whose layout comes from its XAML; the constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cometan
{
    /// <summary>
    /// window_selectComm.xaml の相互作用ロジック
    /// </summary>
    public partial class window_selectComm : Window
    {
        public window_selectComm()
        {
            InitializeComponent();
        }
    }
}
