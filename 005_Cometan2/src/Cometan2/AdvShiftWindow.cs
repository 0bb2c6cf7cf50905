/*
 * Dialog for editing the integer shift at time ts, either by typing or by nudging a scroll bar.
 * Clicking the button writes a parsable value to the owner's getAdvResult and closes with
 * DialogResult true. The scroll bar is put back to 0 after each move, so every move adds its step
 * to the text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cometan2
{
	/// <summary>
	/// AdvShiftWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class AdvShiftWindow : Window
	{
		MainWindow main;
		TimeSpan ts;
		// Tbが更新されたらTrue
		bool tb_changed = false;
		
		public AdvShiftWindow(MainWindow m, TimeSpan ts, int crntShift = 0)
		{
			this.InitializeComponent();
			main = m;
			this.ts = ts;
			this.Owner = Window.GetWindow(main);
			tb_shift.Text = crntShift.ToString();
			Title = ts.ToString(@"hh\:mm\:ss") + "の拡張シフト";
			scrollBar.ToolTip = "＋ コメントを遅らせる\n－ コメントを進ませる";
		}

		private void tb_shift_TextChanged(object sender, TextChangedEventArgs e)
		{
			var tb = (TextBox)sender;
			InputOnlyNum(tb, true, 7);
		}

		/// <summary>
		/// Keeps only a leading run of digits, with a "-" allowed as the first character when minus
		/// is set, capped at limit characters: "-12a3" becomes "-12", and a leading " 12" becomes
		/// "12".
		/// </summary>
		public static void InputOnlyNum(TextBox tb, bool minus, int limit = 12)
		{
			string str = tb.Text, st = "";
			for (int i = 0; i < str.Length; i++)
			{
				int num;
				if (Int32.TryParse(str.Substring(i, 1), out num))
					st += str.Substring(i, 1);
				else if (i == 0 && minus && str.Substring(i, 1) == "-")
					st += str.Substring(i, 1);
				else if (st.Length > 0)
					break;
				if (st.Length == limit) break;
			}
			tb.Text = st;
		}

		private void scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Setting scrollBar.Value to 0 raises this handler again, and tb_changed makes that
			// call do nothing.
			if(!tb_changed)
			{
				string str = tb_shift.Text;
				int num;
				if(!Int32.TryParse(str, out num))
					num = 0;

				var oldVal = e.OldValue;
				var val = e.NewValue;
				if (val > oldVal)
					tb_shift.Text = ((num) + (int)(val - oldVal)).ToString();
				else
					tb_shift.Text = ((num) - (int)(oldVal - val)).ToString();
				tb_changed = true;
				scrollBar.Value = 0;
				tb_changed = false;
			}
		}

		private void btn_shift_Click(object sender, RoutedEventArgs e)
		{
			int num;
			if (Int32.TryParse(tb_shift.Text, out num))
			{
				main.getAdvResult = num;
				this.DialogResult = true;
				this.Close();
			}
		}
	}
}
