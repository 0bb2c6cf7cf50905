using System.Windows;

namespace Cometan2
{
    /// <summary>
    /// The menu handlers of one advanced-shift preset.
    /// </summary>
    public class PresetMenuContext
    {
        public MainWindow window;
        public AdvPreset preset;

        /// <summary>
        /// 適用: the preset's shifts replace the current ones, copied, since the menu edits the
        /// current ones in place.
        /// </summary>
        public void Apply(object sender, RoutedEventArgs e)
        {
            window.advShifts = preset.advs.ConvertAll(a => new AdvanceShift() { Position = a.Position, Shift = a.Shift });
            if (window.status.saveShift)
            {
                window.AutoSave();
            }
        }

        /// <summary>
        /// 削除
        /// </summary>
        public void Remove(object sender, RoutedEventArgs e)
        {
            window.advPres.DelPreset(preset.name);
        }
    }
}
