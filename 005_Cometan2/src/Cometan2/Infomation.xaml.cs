/*
 * Code-behind of a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Cometan2
{
    /// <summary>
    /// Infomation.xaml の相互作用ロジック
    /// </summary>
    public partial class Infomation : UserControl
    {
        public Infomation()
        {
            InitializeComponent();
        }
    }
}
