/*
 * This partial MainWindow code applies saved display settings to the comment grid and title bar.
 * It also runs the two ways comments are loaded: through a group-selection dialog, or directly for
 * a given id. DataGridInit_OrgSetting reads the status object to size the window, bind the title's
 * visibility and style dataGrid, then recomputes bulletStatus.max_row off the UI thread.
 * GroupComment_Get and RequestCData_OpenXML share the IsLoading flag as a guard: each does nothing
 * if a load is already running. Each sets the flag for its own run and clears it in a finally
 * block, where it also re-enables the btn_id button of the com window when that window exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using CommentTools;

namespace Cometan2
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary> 
    public partial class MainWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Because the method is async void, callers continue once the final await starts, so every
        /// styling step is in place when they resume but bulletStatus.max_row is assigned only
        /// later, when Calc_MaxRow completes.
        /// </summary>
        private async void DataGridInit_OrgSetting(bool sizeChk = false)
        {
            // Geometry is rescaled only when sizeChk is true and dpiRatio is not 1.0; for example,
            // def_w 800 with a ratio of 1.25 gives a width of 1000, and position is scaled the
            // same way.
            if (this.dpiRatio != 1.0 && sizeChk)
            {
                base.Width = this.status.def_w * this.dpiRatio;
                base.Height = this.status.def_h * this.dpiRatio;
                base.Left = this.status.def_x * this.dpiRatio;
                base.Top = this.status.def_y * this.dpiRatio;
            }
            if (this.status.MovieTitleView)
            {
                this.titleBinding = new System.Windows.Data.Binding();
                // preViewMode 0, 1 and 2 pick the control whose visibility the title follows;
                // other values leave Source and Path unset before the binding is applied.
                switch (this.preViewMode)
                {
                    case 0:
                        this.titleBinding.Source = this.border_Ctrl;
                        this.titleBinding.Path = new System.Windows.PropertyPath(UIElement.VisibilityProperty);
                        break;
                    case 1:
                        this.titleBinding.Source = this.stack_seekbar3;
                        this.titleBinding.Path = new System.Windows.PropertyPath(UIElement.VisibilityProperty);
                        break;
                    case 2:
                        this.titleBinding.Source = this.stack_seekbar2;
                        this.titleBinding.Path = new System.Windows.PropertyPath(UIElement.VisibilityProperty);
                        break;
                }
                // A binding is used instead of a one-time copy, so the title keeps appearing and
                // hiding together with the chosen control.
                this.dock_Title.SetBinding(UIElement.VisibilityProperty, this.titleBinding);
            }
            else
            {
                this.dock_Title.Visibility = MainWindow.ToVisibility(false);
            }
            this.UpdateButtonToolTips();
            BrushColor fontColor = new BrushColor();
            // activeCanvas takes mouse hits only while NG_click is set.
            this.activeCanvas.IsHitTestVisible = this.status.NG_click;
            // The splitter column width is applied only when IsBoolVisible accepts the side
            // panel's current visibility; otherwise the column keeps its size.
            if (MainWindow.IsBoolVisible(this.dockPanel_side.Visibility))
            {
                this.column_splitter.Width = new GridLength((double)this.status.splitter_width);
            }
            this.dataGrid.FontSize = (double)this.status.comm_size;
            this.dataGrid.FontFamily = new FontFamily(MainWindow.JudgeFont(this.status.commFontName));
            if (this.status.comm_Bold)
            {
                this.dataGrid.FontWeight = FontWeights.Bold;
            }
            else
            {
                this.dataGrid.FontWeight = FontWeights.Normal;
            }
            // comm_ForeColor is an index into ForeColors; the first three bytes of the entry
            // become R, G and B, and alpha is forced to 255 so the brush is opaque.
            byte[] colorCode = fontColor.ForeColors[this.status.comm_ForeColor];
            this.dataGrid.Foreground = new SolidColorBrush
            {
                Color = new System.Windows.Media.Color
                {
                    R = colorCode[0],
                    G = colorCode[1],
                    B = colorCode[2],
                    A = byte.MaxValue
                }
            };
            // One line-color entry feeds both the vertical and horizontal grid lines, each through
            // its own brush object.
            colorCode = fontColor.ForeColors[this.status.comm_LineColor];
            this.dataGrid.VerticalGridLinesBrush = new SolidColorBrush
            {
                Color = new System.Windows.Media.Color
                {
                    R = colorCode[0],
                    G = colorCode[1],
                    B = colorCode[2],
                    A = byte.MaxValue
                }
            };
            this.dataGrid.HorizontalGridLinesBrush = new SolidColorBrush
            {
                Color = new System.Windows.Media.Color
                {
                    R = colorCode[0],
                    G = colorCode[1],
                    B = colorCode[2],
                    A = byte.MaxValue
                }
            };
            colorCode = fontColor.BackColors[this.status.comm_BackColor1];
            this.dataGrid.Background = new SolidColorBrush
            {
                Color = new System.Windows.Media.Color
                {
                    R = colorCode[0],
                    G = colorCode[1],
                    B = colorCode[2],
                    A = byte.MaxValue
                }
            };
            // Rows share the grid's background brush, so only alternating rows show
            // comm_BackColor2.
            this.dataGrid.RowBackground = this.dataGrid.Background;
            colorCode = fontColor.BackColors[this.status.comm_BackColor2];
            this.dataGrid.AlternatingRowBackground = new SolidColorBrush
            {
                Color = new System.Windows.Media.Color
                {
                    R = colorCode[0],
                    G = colorCode[1],
                    B = colorCode[2],
                    A = byte.MaxValue
                }
            };
            if (this.status.comm_HideHeader)
            {
                this.dataGrid.HeadersVisibility = DataGridHeadersVisibility.None;
            }
            else
            {
                this.dataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
            }
            // comm_visible is read at indexes 0 and 2 through 6; index 1 is not read by this
            // method.
            this.dataGridColumn1.Visibility = MainWindow.ToVisibility(this.status.comm_visible[0]);
            this.dataGridColumn3.Visibility = MainWindow.ToVisibility(this.status.comm_visible[2]);
            this.dataGridColumn4.Visibility = MainWindow.ToVisibility(this.status.comm_visible[3]);
            this.dataGridColumn5.Visibility = MainWindow.ToVisibility(this.status.comm_visible[4]);
            this.dataGridColumn6.Visibility = MainWindow.ToVisibility(this.status.comm_visible[5]);
            this.dataGridColumn7.Visibility = MainWindow.ToVisibility(this.status.comm_visible[6]);
            // The maximum row count is calculated on a thread-pool thread through Calc_MaxRow, and
            // the result is stored once that work finishes.
            this.bulletStatus.max_row = await this.Calc_MaxRow();
        }

        /// <summary>
        /// Runs GetMaxCount on a thread-pool thread and returns its result.
        /// </summary>
        private async Task<int> Calc_MaxRow()
        {
            return await Task.Run<int>(new Func<int>(this.GetMaxCount));
        }

        public async Task<string> GroupComment_Get()
        {
            if (!this.IsLoading)
            {
                this.IsLoading = true;
                global::CommentTools.Cometan.GroupId[] gid = null;
                try
                {
                    if (this.com != null)
                    {
                        this.com.btn_id.IsEnabled = false;
                    }
                    string wk_id = null;
                    // The id is chosen in priority order: text typed into com's tb_id, then
                    // current_id when alwaysIDSearch is on, else the file name of current_source
                    // without extension (for example "abc.mp4" gives "abc"). Only that last case
                    // passes false to GroupIDsGetAsync.
                    if (this.com != null && !string.IsNullOrEmpty(this.com.tb_id.Text))
                    {
                        wk_id = this.com.tb_id.Text;
                        gid = await this.ct.GroupIDsGetAsync(wk_id, true);
                    }
                    else
                    {
                        if (this.status.alwaysIDSearch && !string.IsNullOrWhiteSpace(this.current_id))
                        {
                            wk_id = this.current_id;
                            gid = await this.ct.GroupIDsGetAsync(wk_id, true);
                        }
                        else
                        {
                            wk_id = Path.GetFileNameWithoutExtension(this.current_source);
                            gid = await this.ct.GroupIDsGetAsync(wk_id, false);
                        }
                    }
                    // last_id falls back to ct.movie_id, read after the await, only in the
                    // file-name case; the two other branches repeat the earlier conditions so they
                    // return the same id they searched with.
                    string last_id = this.ct.movie_id;
                    if (this.com != null && !string.IsNullOrEmpty(this.com.tb_id.Text))
                    {
                        last_id = wk_id;
                    }
                    else
                    {
                        if (this.status.alwaysIDSearch && !string.IsNullOrWhiteSpace(this.current_id))
                        {
                            last_id = this.current_id;
                        }
                    }
                    // The dialog is owned by the window containing ow when ow is set, otherwise by
                    // this window.
                    this.gw = new GroupWindow(last_id, this.status.group_Mode, gid)
                    {
                        Owner = ((this.ow != null) ? Window.GetWindow(this.ow) : Window.GetWindow(this))
                    };
                    // ShowDialog is modal, so this method waits here until the group window
                    // closes.
                    Mouse.OverrideCursor = this.mouseCursor;
                    this.gw.ShowDialog();
                    bool? dialogResult = this.gw.DialogResult;
                    // Only a DialogResult of true continues to the download; false or null ends
                    // the method with null.
                    bool cometan_status = dialogResult.GetValueOrDefault() && dialogResult != null;
                    if (cometan_status)
                    {
                        this.label_commCount.Content = "Loading....";
                        this.activeDownStatusLabel.Content = "Loading....";
                        if (this.com != null)
                        {
                            this.com.labelCount.Content = "Loading....";
                        }
                        // The message timer is stopped and the loading rings and their timer
                        // started before the download; none of them is stopped again in this
                        // method.
                        this.timer_messageOut.Stop();
                        this.activeDownStatusLabel.Visibility = Visibility.Visible;
                        this.ring_Comm.Visibility = Visibility.Visible;
                        if (this.dgw != null && this.dgw.IsVisible)
                        {
                            this.dgw.ring_Comm.Visibility = Visibility.Visible;
                        }
                        this.timer_loadingRing.Start();
                        // The selections the dialog gathered in rslt and last_res are passed as
                        // arrays, and the downloaded result is kept in current_xml for the caller
                        // to use with the returned id.
                        this.current_xml = await global::CommentTools.Cometan.hima_GetCommentAsync(this.gw.rslt.ToArray(), this.gw.last_res.ToArray(), this.status.is20141205, this.status.down_Max, false);
                        return last_id;
                    }
                    else
                    {
                        return null;
                    }
                }
                finally
                {
                    // This block runs on both return paths and when the dialog or download throws,
                    // so the button and IsLoading are always restored.
                    if (this.com != null)
                    {
                        this.com.btn_id.IsEnabled = true;
                    }
                    this.IsLoading = false;
                }
            }
            // Reached only when a load was already running, so the caller gets the same null as a
            // cancelled dialog.
            return null;
        }

        /// <summary>
        /// Resets the comment list and position state, loads comments for temp_id through
        /// LoadComments, and refreshes the count labels. The call is skipped entirely while
        /// another load is running.
        /// </summary>
        public async Task RequestCData_OpenXML(string temp_id)
        {
            if (!this.IsLoading)
            {
                this.IsLoading = true;
                try
                {
                    // DataContext is cleared before cd is replaced, so the grid drops the old list
                    // while the new, empty one is being filled.
                    this.DataContext = null;
                    this.cd = new List<CommentData>();
                    this.bulletStatus.InitCommentPos(true);
                    this.ring_Comm.Visibility = Visibility.Visible;
                    if (this.dgw != null && this.dgw.IsVisible)
                    {
                        this.dgw.ring_Comm.Visibility = Visibility.Visible;
                    }
                    this.timer_loadingRing.Start();
                    if (this.com != null)
                    {
                        this.com.btn_id.IsEnabled = false;
                    }
                    this.current_id = temp_id;
                    this.LoadComments(false, false);
                    // current_server is reset to 0 after loading and later pushed into
                    // comb_server's selected index.
                    this.current_server = 0;
                    // current_id is assigned again after LoadComments, so AutoSave and the labels
                    // use temp_id even if that call changes it.
                    this.current_id = temp_id;
                    this.AutoSave();
                    // The grid is bound to cd only after AutoSave has run.
                    this.DataContext = this.cd;
                    int count;
                    int count2;
                    // With current_id "abc" and 42 comments, the labels read "ID:abc/コメント数:42" and
                    // "comment:42"; a null cd shows an empty id and zero.
                    if (this.cd != null)
                    {
                        Label labelCount = this.label_commCount;
                        string str = "ID:";
                        string str2 = this.current_id;
                        string text = "/コメント数:";
                        count = this.cd.Count;
                        labelCount.Content = str + str2 + text + count.ToString();
                        Label labelOverlay = this.activeDownStatusLabel;
                        string str3 = "comment:";
                        count2 = this.cd.Count;
                        labelOverlay.Content = str3 + count2.ToString();
                    }
                    else
                    {
                        this.label_commCount.Content = "ID:/コメント数:";
                        this.activeDownStatusLabel.Content = "comment:0";
                    }
                    if (this.com != null)
                    {
                        // btn_id is enabled here on success and again in finally, which also
                        // covers an exception thrown before this point.
                        this.com.btn_id.IsEnabled = true;
                        this.com.comb_server.SelectedIndex = this.current_server;
                        this.com.labelCount.Content = this.label_commCount.Content;
                    }
                    this.timer_messageOut.Start();
                    // Movie information is refreshed only when its window exists and is shown, and
                    // IsLoading stays set while it is awaited.
                    if (this.miw != null && this.miw.IsVisible)
                    {
                        await this.miw.SetMovieInfo();
                    }
                }
                finally
                {
                    // IsLoading is cleared only after the optional movie-info refresh, and also
                    // when a step throws, so later loads are not blocked.
                    if (this.com != null)
                    {
                        this.com.btn_id.IsEnabled = true;
                    }
                    this.IsLoading = false;
                    // Only the main loading ring is hidden here; the ring in dgw and
                    // timer_loadingRing are not changed by this method.
                    this.ring_Comm.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
