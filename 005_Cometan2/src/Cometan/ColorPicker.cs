/*
 * Builds a drop-down of every public static property of Colors, sorted by name, each shown as a
 * 14-by-14 swatch beside its name. Because the order comes from sorting names, a stored index maps
 * to the same colour only while that set of properties stays the same.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Cometan
{
    /// <summary>
    /// Picks one of the named WPF colours; SelectedIndex is its place in that list.
    /// </summary>
    public class ColorPicker : UserControl
    {
        private ComboBox combo = new ComboBox();

        public ColorPicker()
        {
            foreach (PropertyInfo p in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static).OrderBy(p => p.Name))
            {
                StackPanel item = new StackPanel { Orientation = Orientation.Horizontal };
                item.Children.Add(new Rectangle { Width = 14, Height = 14, Fill = new SolidColorBrush((Color)p.GetValue(null)) });
                item.Children.Add(new TextBlock { Text = " " + p.Name });
                combo.Items.Add(item);
            }
            Content = combo;
        }

        public int SelectedIndex
        {
            // -1 when nothing is selected, as ComboBox reports it.
            get { return combo.SelectedIndex; }
            set { combo.SelectedIndex = value; }
        }
    }
}
