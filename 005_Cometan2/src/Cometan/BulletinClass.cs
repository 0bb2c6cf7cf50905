/*
 * Shows one comment as a WPF label on a canvas, either scrolling from right to left or held in
 * place, and removes it when its time runs out. Bulletin_Comment first applies the NG filters. It
 * then sizes and places the label through bindings to the canvas height, so font size and top
 * follow canvas resizes, and starts either a DoubleAnimation or a DispatcherTimer. The pause
 * checkbox, canvas SizeChanged and optional click-to-mark handlers are attached for this comment
 * and detached when it is removed. An optional shadow label mirrors the main label a few pixels
 * away, and a marked comment's ID is logged and added to the shared NG ID list on removal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;



using System.Windows.Shapes;
using System.Windows.Media.Effects;

using System.Windows.Controls.Primitives;
using System.IO;

namespace Cometan
{
	/// <summary>
	/// Each instance keeps the labels, clocks, timer and handler state of the comment it displays,
	/// so one instance serves one displayed comment.
	/// </summary>
	public class Bulletin
	{
		private Binding fontSizeBinding;
		private Binding sizing;
		private Binding shadow_sizing;
		private readonly FontConverter fontConverter = new FontConverter();
		private readonly TopConverter topConverter = new TopConverter();
		/// <summary>
		/// Kept separate from topConverter so the shadow can add its own vertical shift while
		/// copying the same fix value.
		/// </summary>
		private TopConverter shadowTopConverter = new TopConverter();
		private double shadowOffset;
		private readonly double shadowRate = 0.05;
		private readonly double shadowTopRate = 0.66;

		private Label commentLabel;
		private Canvas commentCanvas;
		private DispatcherTimer fixedTimer = new DispatcherTimer();
		private Color backColor;
		private NG ng = new NG();
		private int speed;

		private Label shadowLabel;
		private bool isClickedNG;
		private double leftPos;
		private int tickCount;
		private DoubleAnimation moveAnimation;
		private DoubleAnimation shadowAnimation;
		private AnimationClock moveClock;
		private AnimationClock shadowClock;
		private CheckBox pauseCheck;
		private double speedRatio = 1;
		private double lastCanvasWidth;
		private double lastLabelWidth;
		private int commentType;
		private SolidColorBrush foreBrush;
		private string commentId = "";
		private string ngLogPath = "";
		private List<NG_ID> ngIdList;
		
		/// <summary>
		/// Both lifetimes derive from speed: the timer fires every speed*50 ms and removes a fixed
		/// comment on the tenth tick, which is speed*500 ms, the same as the scroll duration. For
		/// example, speed 8 gives 400 ms ticks and 4 seconds on screen.
		/// </summary>
		public Bulletin(int arg)
		{
			speed = arg;
			fixedTimer.Interval = new TimeSpan(0, 0, 0, 0, speed * 50);
			fixedTimer.Tick += new EventHandler(FixedTimer_Tick);
		}
		~Bulletin() { }

		/// <summary>
		/// Clamps height*0.05 into [1.2, 2.8]. A 40 px label gives 2.0, a 20 px label gives 1.0 and
		/// is raised to 1.2, and an 80 px label gives 4.0 and is capped at 2.8.
		/// </summary>
		private void SetShadowOffset(double height)
		{
			shadowOffset = (height * shadowRate < 1.2) ? 1.2 : (height * shadowRate > 2.8) ? 2.8 : height * shadowRate;
		}

		private string GetFontName(string name)
		{
			if (string.IsNullOrEmpty(name)) {
				return "Meiryo";
			}
			return name;
		}

		/// <summary>
		/// Returns 0 when the NG filters reject the comment and nothing is drawn, otherwise 1. pos
		/// selects scroll, top, bottom or centre, yoko_pos the horizontal alignment, topunder_pos a
		/// vertical nudge, and effect_select the shadow or background.
		/// </summary>
		public int Bulletin_Comment(ref CheckBox chk,
			ref Canvas canvas,
			ref SolidColorBrush fore_br,
			bool IsColorCode,
			ref SolidColorBrush shad_br,
			string fontname,
			string text,
			string id,
			int def_size, bool weight, int num_brush,
			double com_opacity,
			int pos, int topunder_pos, int yoko_pos,
			int size,
			int row,
			int max_row,
			bool fix_pos, int effect_select,
			bool Ishighlight,

			ref List<NG_ID> ng_ids,
			ref List<NG_Word> ng_words,
			ref int length_limit,
			ref int same_limit,
			ref NG_Command ng_comm,
			bool IsNG,
			bool Ishangle,

			bool IsClickNG,
			string ngpath)
		{
			// Any single filter match rejects the comment, and a colour-coded comment is always
			// rejected while filtering is on.
			if (IsNG)
			{
				if (text.Length >= length_limit) { return 0; }
				if (ng.SameCharLength(text, same_limit)) { return 0; }
				if (ng.Contain_NGCommand(ref ng_comm, num_brush, pos, yoko_pos, size)) { return 0; }
				if (ng.Contain_NGID(ref ng_ids, id)) { return 0; }
				if (ng.Contain_NGWord(ref ng_words, text)) { return 0; }
				if (Ishangle && ng.Contain_hangeul(text)) { return 0; }
				if (IsColorCode) { return 0; }
			}
			double refcanvas_w = canvas.ActualWidth;
			double refcanvas_h = canvas.ActualHeight;
			// size 1 enlarges by 1.3 and size 2 shrinks to 0.6. Any other value keeps 1.
			double fontsize_rate = 1;
			switch (size)
			{
				case 0:
					fontsize_rate = 1;
					break;
				case 1:
					fontsize_rate = 1.3;
					break;
				case 2:
					fontsize_rate = 0.6;
					break;
			}
			// This is the converter parameter, not a pixel size. For def_size 40 and size 1 it is
			// 0.5*52 = 26. FontConverter then turns that into ceil(canvasHeight/1000*26), so 16 px
			// on a 600 px canvas.
			double old_fontsize = 0.5 * (def_size * fontsize_rate);
			RoutedEventHandler ev;

			commentCanvas = canvas;
			pauseCheck = chk;
			// Subscribed per comment. MoveAnimation_Completed and FixedTimer_Tick remove these
			// same handlers.
			commentCanvas.SizeChanged += new SizeChangedEventHandler(refcanvas_SizeChanged);
			ev = new RoutedEventHandler(PauseCheck_Changed);
			pauseCheck.Unchecked += ev;
			pauseCheck.Checked += ev;
			commentLabel = new Label();
			if (IsClickNG) 
			{
				ngLogPath = ngpath;
				commentId = id;
				ngIdList = ng_ids;
				commentLabel.MouseLeftButtonDown += new MouseButtonEventHandler(Label_MouseLeftButtonDown);
				foreBrush = fore_br;

			}
			commentLabel.FontFamily = new FontFamily(GetFontName(fontname));
			commentLabel.FontWeight = weight ? FontWeights.Bold : FontWeights.Normal;
			canvas.Children.Add(commentLabel);
			Panel.SetZIndex(commentLabel, 1);
			// The layout pass is needed so ActualWidth and ActualHeight, read below for
			// positioning, reflect the bound font size and the text.
			commentLabel.UpdateLayout();
			fontSizeBinding = new Binding();
			fontSizeBinding.Mode = BindingMode.OneWay;
			fontSizeBinding.ConverterParameter = old_fontsize;
			fontSizeBinding.ElementName = "canvas_comment";
			fontSizeBinding.Path = new PropertyPath(Panel.ActualHeightProperty);
			fontSizeBinding.Converter = fontConverter;
			commentLabel.SetBinding(Control.FontSizeProperty, fontSizeBinding);
			commentLabel.Content = text;
			commentLabel.Height = double.NaN;
			commentLabel.Width = double.NaN;
			commentLabel.Foreground = fore_br;
			commentLabel.Opacity = com_opacity;
			if (Ishighlight)
			{
				commentLabel.BorderThickness = new Thickness(2);
				commentLabel.BorderBrush = new SolidColorBrush(Colors.Red);
			}
			commentLabel.UpdateLayout();
			// The label's rendered height at creation, used to keep bottom and centred comments
			// inside the canvas.
			double fontsize = commentLabel.ActualHeight;
			sizing = new Binding();
			sizing.Mode = BindingMode.OneWay;
			sizing.ElementName = "canvas_comment";
			sizing.Path = new PropertyPath(Panel.ActualHeightProperty);
			sizing.Converter = topConverter;

			leftPos = (refcanvas_w - commentLabel.ActualWidth) * 0.5;
			// Reduces to 1/(max_row+1), the height of one row as a fraction of the canvas. With
			// max_row 9 it is 0.1.
			double split_height = refcanvas_h / (max_row + 1) * 1 / refcanvas_h;

	// Only non-scrolling comments are shrunk to fit the width. The parameter scales by
	// canvasWidth/labelWidth, so a 1000 px label on an 800 px canvas gets 0.8 of its font
	// parameter.
	if(yoko_pos != 0 || pos != 0)
	{
					if (commentLabel.ActualWidth > refcanvas_w)
					{
						old_fontsize = old_fontsize * (refcanvas_w / commentLabel.ActualWidth);
						fontSizeBinding = new Binding();
						fontSizeBinding.Mode = BindingMode.OneWay;
						fontSizeBinding.ConverterParameter = old_fontsize;
						fontSizeBinding.ElementName = "canvas_comment";
						fontSizeBinding.Path = new PropertyPath(Panel.ActualHeightProperty);
						fontSizeBinding.Converter = fontConverter;
						commentLabel.SetBinding(Control.FontSizeProperty, fontSizeBinding);
                     
						commentLabel.Height = double.NaN;
						commentLabel.Width = double.NaN;
						commentLabel.UpdateLayout();
						fontsize = commentLabel.ActualHeight;
					}
}
				// 1 aligns left, 2 aligns right, and 3 or anything else centres.
				switch (yoko_pos)
				{
					case (1):
						leftPos = 0;
						break;
					case (2):
						leftPos = refcanvas_w - commentLabel.ActualWidth;
						break;
					case (3):
						leftPos = (refcanvas_w - commentLabel.ActualWidth) * 0.5;
						break;

					default:
						leftPos = (refcanvas_w - commentLabel.ActualWidth) * 0.5;
						break;
				}
			switch (pos)
			{
				case (0): //右から左に
					// Scrolling path. The top is canvasHeight*(row/(max_row+1) + fix). Row 3 of
					// max_row 9 with fix_pos gives 0.3 + 0.05 = 0.35 of the height.
					if (yoko_pos == 0)
					{
						topConverter.fix = (fix_pos ? split_height / 2 : 0);
						sizing.ConverterParameter = refcanvas_h / (max_row + 1) * row / refcanvas_h;
						commentLabel.SetBinding(Canvas.TopProperty, sizing);
						moveAnimation = new DoubleAnimation()
						{
							From = refcanvas_w,
							To = -commentLabel.ActualWidth,
							Duration = new Duration(new TimeSpan(0, 0, 0, 0, speed * 500))
						};
						// These widths are the reference for rescaling position and remaining time
						// in refcanvas_SizeChanged.
						lastCanvasWidth = refcanvas_w;
						lastLabelWidth = commentLabel.ActualWidth;
						moveAnimation.Completed += new EventHandler(MoveAnimation_Completed);
						moveClock = moveAnimation.CreateClock();
						commentLabel.ApplyAnimationClock(Canvas.LeftProperty, moveClock);
						// commentType 0 marks an animated comment, and 1 marks a timer-driven one.
						// The pause and resize handlers branch on it.
						commentType = 0;
					}
					else
					{
						switch (topunder_pos)
						{
							case 0:
								topConverter.fix = 0;
								break;
							case 1:
								topConverter.fix = -(split_height * 2 / 5);
								break;
							case 2:
								topConverter.fix = split_height * 2 / 5;
								break;
						}
						// Centres vertically. (h - fontsize)/h*0.5 is the fraction that puts the
						// label's middle at the canvas middle, and topunder_pos 1 or 2 moves it by
						// 2/5 of a row up or down.
						sizing.ConverterParameter = (refcanvas_h - fontsize) / refcanvas_h * 0.5;
						commentLabel.SetBinding(Canvas.TopProperty, sizing);

						Canvas.SetLeft(commentLabel, leftPos);
						fixedTimer.Start();
						commentType = 1;
					}
					
					break;
				case (1): //上
					 switch (topunder_pos)
					{
						case 0:
							topConverter.fix = 0;
							break;
						case 1:
							topConverter.fix = split_height * 2 / 5;
							break;
						case 2:
							topConverter.fix = split_height * 4 / 5;
							break;

					}
					// Top comments start at the top edge, and topunder_pos pushes them down by 2/5
					// or 4/5 of a row.
					sizing.ConverterParameter = 0.0;
					commentLabel.SetBinding(Canvas.TopProperty, sizing);
					Canvas.SetLeft(commentLabel, leftPos);
					fixedTimer.Start();
					commentType = 1;
					break;
				case (2): //下
					 switch (topunder_pos)
					{
						case 0:
							topConverter.fix = 0;
							break;
						case 1:
							topConverter.fix = -(split_height * 2 / 5);
							break;
						case 2:
							topConverter.fix = -(split_height * 4 / 5);
							break;
					}
					// Puts the label's bottom edge on the canvas bottom, and topunder_pos lifts it
					// by 2/5 or 4/5 of a row.
					sizing.ConverterParameter = (refcanvas_h - fontsize )/refcanvas_h;
					commentLabel.SetBinding(Canvas.TopProperty, sizing);
					Canvas.SetLeft(commentLabel, leftPos);
					fixedTimer.Start();
					commentType = 1;
	
					break;
				case (3): //固定
					switch (topunder_pos)
					{
						case 0:
							topConverter.fix = 0;
							break;
						case 1:
							topConverter.fix = -(split_height * 2 / 5);
							break;
						case 2:
							topConverter.fix = split_height * 2 / 5;
							break;
					}
					sizing.ConverterParameter = (refcanvas_h - fontsize) / refcanvas_h * 0.5;
					commentLabel.SetBinding(Canvas.TopProperty, sizing);
					Canvas.SetLeft(commentLabel, leftPos);
					fixedTimer.Start();
					commentType = 1;
					break;
			}


			switch (effect_select)
			{
				case (0):
					break;
				case (1):
					shadowLabel = new Label();
					// The shadow offset comes from the label height, so larger text gets a wider
					// shadow within the clamp.
					SetShadowOffset(fontsize);
					SetShadowLabel(ref shadowLabel, text, ref shad_br, com_opacity, weight);
					canvas.Children.Add(shadowLabel);
					shadow_sizing = new Binding()
					{
						Mode = sizing.Mode,
						ElementName = sizing.ElementName,
						Path = sizing.Path,
						Converter = shadowTopConverter
					};
					// The shadow uses the same parameter and fix as the label, plus 0.66 of the
					// offset in pixels, so it sits slightly below and to the right.
					shadowTopConverter.fix = topConverter.fix;
					shadowTopConverter.shadow = shadowOffset * shadowTopRate;
					shadow_sizing.ConverterParameter = sizing.ConverterParameter;
					shadowLabel.SetBinding(Canvas.TopProperty, shadow_sizing);

					if (pos == 0)
					{
						if (yoko_pos == 0)
						{
							// The shadow reuses the move animation object with From and To shifted
							// by the offset, so it scrolls in step with the label over the same
							// duration.
							shadowAnimation = moveAnimation;
							shadowAnimation.From = shadowAnimation.From + shadowOffset;
							shadowAnimation.To = shadowAnimation.To + shadowOffset;
							shadowClock = shadowAnimation.CreateClock();
							shadowLabel.ApplyAnimationClock(Canvas.LeftProperty, shadowClock);
						}
						else
						{
							Canvas.SetLeft(shadowLabel, leftPos + shadowOffset);
						}
					}
					else
					{
						Canvas.SetLeft(shadowLabel, leftPos + shadowOffset);
					}

					break;
				case (2):
					// A translucent black background behind the text.
					backColor = (Color)ColorConverter.ConvertFromString("#40000000");
					commentLabel.Background = new SolidColorBrush(backColor);
					break;
				case (3):
					break;
			}
			// A comment created while paused starts paused.
			if (pauseCheck.IsChecked == true)
			{
				PauseCheck_Changed(pauseCheck, null);
			}
			return 1;
		}

		/// <summary>
		/// Toggles the mark on click. Marking halves the opacity and greys the text, and a second
		/// click doubles the opacity back and restores the original brush. The mark only takes
		/// effect when the comment is removed.
		/// </summary>
		private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (isClickedNG)
			{
				isClickedNG = false;
				commentLabel.Opacity = commentLabel.Opacity * 2;
				commentLabel.Foreground = foreBrush;
				if (shadowLabel != null)
				{
					shadowLabel.Opacity = shadowLabel.Opacity * 2;
				}
				return;
			}
			isClickedNG = true;
			commentLabel.Opacity = commentLabel.Opacity / 2;
			commentLabel.Foreground = new SolidColorBrush(Colors.Gray);
			if (shadowLabel != null)
			{
				shadowLabel.Opacity = shadowLabel.Opacity / 2;
			}
		}

		/// <summary>
		/// The shadow shares the label's font and its font size binding, so both scale together
		/// when the canvas resizes.
		/// </summary>
		private void SetShadowLabel(ref Label label, string text, ref SolidColorBrush brush, double opacity, bool bold)
		{
			label.FontFamily = commentLabel.FontFamily;
			label.FontWeight = commentLabel.FontWeight;
			label.SetBinding(Control.FontSizeProperty, fontSizeBinding);
			label.Content = text;
			label.Foreground = brush;
			label.Opacity = opacity;
			label.Height = double.NaN;
			label.Width = double.NaN;
		}

		/// <summary>
		/// Timer comments pause by disabling the timer. tickCount is kept, so only the remaining
		/// ticks run after resuming. Scrolling comments pause by setting the clock speed ratio to
		/// 0.
		/// </summary>
		private void PauseCheck_Changed(object sender, RoutedEventArgs e)
		{
			if (commentType == 1)
			{
				if (pauseCheck.IsChecked == true)
				{
					fixedTimer.IsEnabled = false;
				}
				else
				{
					fixedTimer.IsEnabled = true;
				}
				return;
			}
			if (pauseCheck.IsChecked == true)
			{
				moveClock.Controller.SpeedRatio = 0;
				if (shadowLabel != null)
				{
					shadowClock.Controller.SpeedRatio = 0;
				}
			}
			else
			{
				moveClock.Controller.SpeedRatio = speedRatio;
				if (shadowLabel != null)
				{
					shadowClock.Controller.SpeedRatio = speedRatio;
				}
			}
		}
		/// <summary>
		/// Timer comments are re-centred horizontally. Scrolling comments get a new animation from
		/// the scaled current position, covering the remaining share of the original duration.
		/// </summary>
		public void refcanvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The handler is detached when the label is removed; a label already gone is
			// ignored.
			if (commentLabel == null)
				return;
			if (!commentCanvas.Children.Contains(commentLabel))
				return;
			double labelWidth, canvasWidth;
			labelWidth = commentLabel.ActualWidth;
			canvasWidth = commentCanvas.ActualWidth;
			SetShadowOffset(commentLabel.ActualHeight);
			shadowTopConverter.shadow = shadowOffset * shadowTopRate;

if(commentType == 1)
{
Canvas.SetLeft(commentLabel, (canvasWidth - labelWidth) * 0.5);
if (shadowLabel != null)
				{
					Canvas.SetLeft(shadowLabel, (canvasWidth - labelWidth) * 0.5 + shadowOffset);
				}
return;
}


			double left = Canvas.GetLeft(commentLabel);
			// The remaining share is the distance still to travel over the total distance. With
			// speed 8 (4000 ms), last canvas 800, last label 200 and left 300, it is 500/1000,
			// giving 2000 ms.
			double duration = speed * 500 * ((left + lastLabelWidth) / (lastCanvasWidth + lastLabelWidth));
			duration = duration <= 1 ? 1 : duration;
			// Scales the position to the new width, so left 300 on an 800 px canvas resized to
			// 1000 becomes 375. Clamping just inside -labelWidth keeps a nonzero distance.
			double from = left * (canvasWidth / lastCanvasWidth);
			from = from <= -labelWidth ? -labelWidth + 1 : from;
			moveClock.Controller.Stop();
			moveAnimation.From = from;
			moveAnimation.To = -labelWidth;
			moveAnimation.BeginTime = new TimeSpan(0, 0, 0);
			moveAnimation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, (int)duration));
			moveClock = moveAnimation.CreateClock();
			if (shadowLabel != null)
			{
				shadowClock.Controller.Stop();
				shadowAnimation = moveAnimation;
				shadowAnimation.From = shadowAnimation.From + shadowOffset;
				shadowAnimation.To = shadowAnimation.To + shadowOffset;
				shadowClock = shadowAnimation.CreateClock();
			}
			commentLabel.ApplyAnimationClock(Canvas.LeftProperty, moveClock);
			if (shadowLabel != null)
			{
				shadowLabel.ApplyAnimationClock(Canvas.LeftProperty, shadowClock);
			}
			// Updating the references makes the next resize compute from this layout.
			lastCanvasWidth = canvasWidth;
			lastLabelWidth = labelWidth;
			// The new clocks start running, so an active pause must be reapplied.
			if (pauseCheck.IsChecked.Value)
			{
				moveClock.Controller.SpeedRatio = 0;
				if (shadowLabel != null)
				{

					shadowClock.Controller.SpeedRatio = 0;
				}
			}
		}

		/// <summary>
		/// Runs when the scroll ends. Nulling commentLabel makes any later SizeChanged call return
		/// early.
		/// </summary>
		private void MoveAnimation_Completed(object sender, EventArgs e)
		{
			if (isClickedNG)
			{
				isClickedNG = false;
				// A marked comment's ID is appended to the log file, and the ID is also added to
				// the list passed in by the caller.
				System.IO.File.AppendAllText(ngLogPath, commentId + "\r\n"); //ＮＧ一覧用ログ書き出し
				NG_ID ngId = new NG_ID();
				ngId.id = commentId;
				ngIdList.Add(ngId);

			}
			commentCanvas.Children.Remove(commentLabel);
			commentLabel = null;
			if (shadowLabel != null)
			{
				commentCanvas.Children.Remove(shadowLabel);
				shadowLabel = null;
			}
			commentCanvas.SizeChanged -= new SizeChangedEventHandler(refcanvas_SizeChanged);
			pauseCheck.Unchecked -= new RoutedEventHandler(PauseCheck_Changed);
			pauseCheck.Checked -= new RoutedEventHandler(PauseCheck_Changed);
		}

		/// <summary>
		/// Removes the comment on the tenth tick. The label stays referenced, and the resize
		/// handler's Contains check skips it once it is off the canvas.
		/// </summary>
		private void FixedTimer_Tick(object sender, EventArgs e)
		{
			tickCount++;
			if (tickCount != 10)
			{
				return;
			}
			fixedTimer.Stop();
			if (isClickedNG)
			{
				isClickedNG = false;
				System.IO.File.AppendAllText(ngLogPath, commentId + "\r\n"); //ＮＧ一覧用ログ書き出し
				NG_ID ngId = new NG_ID();
				ngId.id = commentId;
				ngIdList.Add(ngId);
			}
			commentCanvas.Children.Remove(commentLabel);
			if (shadowLabel != null)
			{
				commentCanvas.Children.Remove(shadowLabel);
			}
			commentCanvas.SizeChanged -= new SizeChangedEventHandler(refcanvas_SizeChanged);
			pauseCheck.Unchecked -= new RoutedEventHandler(PauseCheck_Changed);
			pauseCheck.Checked -= new RoutedEventHandler(PauseCheck_Changed);
		}
	}

	public class FontConverter : IValueConverter
	{
		/// <summary>
		/// value is the canvas ActualHeight. The result is the height in thousandths times the
		/// parameter, rounded up, with 1 used when the product is not positive.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double size = (double)value / 1000.0 * (double)parameter;
 			size = (size <= 0.0 ? 1.0 : size);
			return Math.Ceiling(size);
		}
		/// <summary>
		/// The bindings are one-way, so conversion back is never requested.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

	}

	/// <summary>
	/// fix and shadow are set before the binding is applied. Each Bulletin owns its converter, so
	/// these fields affect only that comment.
	/// </summary>
	public class TopConverter : IValueConverter
	{
		public double fix;
		public double shadow;
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Top = height*(parameter + fix) + shadow. For height 600, parameter 0.3, fix 0.05 and
			// shadow 0, it returns 210.
			return ((double)value * (double)parameter) + (fix * (double)value) + shadow;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
