/*
 * Wires the main window's buttons, context menus and resize events to the player, the comment
 * windows, the option dialog and the shift, bookmark and preset lists. Each time the main or
 * comment menu opens, its check marks, enabled states and colours are rebuilt from the shared
 * status object, the player and the current lists, and the history, playlist, bookmark, shift and
 * preset submenus are cleared and refilled. Click handlers then act on those rebuilt items, mostly
 * by reading the item header back as a file path. Resize handlers size the player or its host to
 * the chosen aspect ratio and write the displayed and natural video sizes into the window title.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using AxAXVLC;
using CommentPlugin;

namespace Cometan2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Opens the option dialog modally and, only when it returns true, reloads the saved
        /// settings from cfgPath into the shared status object and pushes them into the grid, the
        /// comment list window and the plugins.
        /// </summary>
        private void OnSettingsClick(object sender, RoutedEventArgs e)
        {
            // A dialog that is already showing is left alone, so a second click cannot open a
            // second instance.
            if (optw != null && optw.IsVisible)
            {
                return;
            }
            try
            {
                // The button is disabled while the modal dialog runs, and the finally block turns
                // it back on even if building or showing the dialog throws.
                btn_settings.IsEnabled = false;
                optw = new OptionWindow(this, status, cfgPath, plugins);
                // The dialog is owned by the window ow when one exists, otherwise by this window,
                // so it stays above whichever window is current.
                if (ow != null)
                {
                    optw.Owner = Window.GetWindow(ow);
                }
                else
                {
                    optw.Owner = Window.GetWindow(this);
                }
                optw.ShowDialog();

                if (optw.DialogResult == true)
                {
                    // Settings are read back from the file rather than taken from the dialog, then
                    // copied into the existing status instance so every holder of that reference
                    // sees the new values.
                    SaveStatus saved = FileEdit.ReadStatus(cfgPath);
                    status.Copy(saved);
                    DataGridInit_OrgSetting(false);
                    if (dgw != null && dgw.IsVisible)
                    {
                        // The list window gets the transparent look only when dwTransMode is on
                        // and that window is not the active one.
                        dgw.UISetting(status.dwTransMode && !dgw.IsActive);
                    }
                    if (plugins != null)
                    {
                        foreach (CommentIPlugin plugin in plugins)
                        {
                            // Only plugins that need a login and have a saved account under their
                            // viewName are touched; the stored password bytes are turned back into
                            // text with SaveStatus.Unprotect before comparing.
                            if (plugin.needLogin && status.pluginsAccount.ContainsKey(plugin.viewName))
                            {
                                KeyValuePair<string, byte[]> account = status.pluginsAccount[plugin.viewName];
                                string password = SaveStatus.Unprotect(account.Value);
                                // isLogin is cleared only when the account or password actually
                                // changed, so an unchanged login survives saving the settings.
                                if (plugin.account != account.Key || plugin.password != password)
                                {
                                    plugin.isLogin = false;
                                    plugin.account = account.Key;
                                    plugin.password = password;
                                }
                            }
                            // The append flag and the limit are copied only for plugins that
                            // support them and have an entry under their viewName; other plugins
                            // keep their current values.
                            if (plugin.canAppend && status.pluginAdd.ContainsKey(plugin.viewName))
                            {
                                plugin.isAppend = status.pluginAdd[plugin.viewName];
                            }
                            if (plugin.canLimit && status.pluginLimit.ContainsKey(plugin.viewName))
                            {
                                plugin.limit = status.pluginLimit[plugin.viewName];
                            }
                        }
                    }
                }
            }
            finally
            {
                btn_settings.IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens the debug window without a modal loop, and only when no visible one exists.
        /// </summary>
        private void OnDebugClick(object sender, RoutedEventArgs e)
        {
            if (dbg != null && dbg.IsVisible)
            {
                return;
            }
            dbg = new debugWindow(this);
            dbg.Show();
        }

        private void OnCommentControlClick(object sender, RoutedEventArgs e)
        {
            ChangeComCtrlView();
        }

        /// <summary>
        /// Toggles the comment control window: a visible one is collapsed, a hidden one is shown
        /// again, and the first call creates it. The instance is kept and reused rather than
        /// recreated.
        /// </summary>
        public void ChangeComCtrlView()
        {
            if (com != null && com.IsVisible)
            {
                com.Visibility = Visibility.Collapsed;
                return;
            }

            if (com != null)
            {
                com.Visibility = Visibility.Visible;
            }
            else
            {
                // Ownership follows the same rule as the option dialog: ow when it exists,
                // otherwise this window.
                com = new CommentWindow(this);
                if (ow != null)
                {
                    com.Owner = Window.GetWindow(ow);
                }
                else
                {
                    com.Owner = Window.GetWindow(this);
                }
                com.Show();
            }
            // Focus goes to the close button both when the window is created and when it is shown
            // again.
            com.btn_close.Focus();
        }

        /// <summary>
        /// Refreshes the comment grid's context menu just before it appears.
        /// </summary>
        private void OnCommentMenuOpened(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = mouseCursor;

            // Every selection-dependent entry copies this one flag, so with no selected row all
            // seven are disabled together and greyed through MenuColor.
            menu_copyComm.IsEnabled = dataGrid.SelectedItem != null;
            menu_copyID.IsEnabled = menu_copyComm.IsEnabled;
            menu_copyOpt.IsEnabled = menu_copyComm.IsEnabled;
            menu_NGID.IsEnabled = menu_copyComm.IsEnabled;
            menu_JumpComm.IsEnabled = menu_copyComm.IsEnabled;
            menu_addBookComm.IsEnabled = menu_copyComm.IsEnabled;
            menu_addBookCommAll.IsEnabled = menu_copyComm.IsEnabled;

            menu_copyComm.Foreground = MenuColor(menu_NGID.IsEnabled, false);
            menu_copyID.Foreground = menu_copyComm.Foreground;
            menu_copyOpt.Foreground = menu_copyComm.Foreground;
            menu_NGID.Foreground = menu_copyComm.Foreground;
            menu_JumpComm.Foreground = menu_copyComm.Foreground;
            menu_addBookComm.Foreground = menu_copyComm.Foreground;
            menu_addBookCommAll.Foreground = menu_copyComm.Foreground;

            menu_AutoScroll.IsChecked = status.IsAutoScroll;
            // Column check marks read the live column visibility, so they match the grid even if a
            // column was changed somewhere else.
            menu_viewTime.IsChecked = IsBoolVisible(dataGridColumn1.Visibility);
            menu_viewOpt.IsChecked = IsBoolVisible(dataGridColumn3.Visibility);
            menu_viewID.IsChecked = IsBoolVisible(dataGridColumn4.Visibility);
            menu_viewNG.IsChecked = IsBoolVisible(dataGridColumn5.Visibility);
            menu_viewdate.IsChecked = IsBoolVisible(dataGridColumn6.Visibility);
            menu_viewNum.IsChecked = IsBoolVisible(dataGridColumn7.Visibility);
            menu_viewHeader.IsChecked = !status.comm_HideHeader;
            menu_vposRight.IsChecked = status.vposRight;
            // The left and right entries are set as opposite sides of one flag, so exactly one of
            // each pair is checked.
            menu_vposLeft.IsChecked = !status.vposRight;
            menu_dateRight.IsChecked = status.dateRight;
            menu_dateLeft.IsChecked = !status.dateRight;
            menu_viewSort.IsChecked = status.viewSort;
        }

        /// <summary>
        /// Rebuilds the whole main menu from current state every time it opens; dynamic submenus
        /// are cleared first so their entries are never added twice.
        /// </summary>
        private void OnMainMenuOpened(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = mouseCursor;

            // With a separate comment window, the list entry shows whether that window is visible;
            // otherwise it shows whether the docked side panel is visible.
            if (status.IsCommWindow)
            {
                menu_commentlist.IsChecked = dgw != null && dgw.IsVisible;
            }
            else
            {
                menu_commentlist.IsChecked = dockPanel_side.Visibility == Visibility.Visible;
            }

            menu_NoFrame.IsChecked = !status.IsTitleBar;
            menu_ViewTop.IsChecked = status.IsTopMost;
            menu_AutoStart.IsChecked = !status.StartPause;
            menu_Loop.IsChecked = status.IsRepeat;
            menu_AutoplayStep.IsChecked = status.IsAutoNext;
            menu_Random.IsChecked = status.IsRandom;
            menu_Stop.IsChecked = status.IsStopEnd;

            // Speed entries compare the ratio exactly, so a speed other than 0.5, 1.0, 1.5 or 2.0
            // leaves all four unchecked.
            menu_spd50.IsChecked = player.SpeedRatio == 0.5;
            menu_spd100.IsChecked = player.SpeedRatio == 1.0;
            menu_spd150.IsChecked = player.SpeedRatio == 1.5;
            menu_spd200.IsChecked = player.SpeedRatio == 2.0;

            // telop_mode values 0 to 4 map one to one onto the five mode entries; any other value
            // checks none of them.
            menu_telopmode1.IsChecked = status.telop_mode == 0;
            menu_telopmode2.IsChecked = status.telop_mode == 1;
            menu_telopmode3.IsChecked = status.telop_mode == 2;
            menu_telopmode4.IsChecked = status.telop_mode == 3;
            menu_telopmode5.IsChecked = status.telop_mode == 4;

            menu_mediaMidPos.IsChecked = status.telop_mediaPos == 0;
            menu_mediaTopPos.IsChecked = status.telop_mediaPos == 1;
            menu_mediaUnderPos.IsChecked = status.telop_mediaPos == 2;

            // An aspectHeight of 0 marks the automatic mode. The 16:9 and 4:3 entries are matched
            // on aspectHeight alone, and the 1.85 and 2.35 entries on aspectWidth alone.
            menu_aspectAuto.IsChecked = aspectHeight == 0.0;
            menu_aspect16_9.IsChecked = aspectHeight == 9.0;
            menu_aspect4_3.IsChecked = aspectHeight == 12.0;
            menu_aspect185.IsChecked = aspectWidth == 18.5;
            menu_aspect235.IsChecked = aspectWidth == 23.5;

            // The folder entries are enabled only when a media or comment path is set; a blank or
            // whitespace-only path counts as unset.
            menu_openMovieFolder.IsEnabled = !string.IsNullOrWhiteSpace(current_source);
            menu_openCommFolder.IsEnabled = !string.IsNullOrWhiteSpace(current_commPath);
            menu_openMovieFolder.Foreground = MenuColor(menu_openMovieFolder.IsEnabled, true);
            menu_openCommFolder.Foreground = MenuColor(menu_openCommFolder.IsEnabled, true);

            int playerType = player.playerType;
            // Player types 1 and 2 cannot use the aspect presets or picture saving, so those seven
            // entries are disabled and greyed.
            if (playerType == 1 || playerType == 2)
            {
                MenuItem[] unsupported =
                {
                    menu_aspectAuto, menu_aspect16_9, menu_aspect4_3, menu_aspect185,
                    menu_aspect235, menu_savePic, menu_savePicWith
                };
                foreach (MenuItem item in unsupported)
                {
                    item.IsEnabled = false;
                    item.Foreground = MenuColor(false, true);
                }

                if (playerType == 2)
                {
                    // The deinterlace submenu is offered only for player type 2.
                    menu_DeInterlaced.IsEnabled = true;
                    menu_DeInterlaced.Foreground = MenuColor(true, false);
                    menu_Deint_Reset.IsChecked = status.deint_reset;
                    // The last two items of the submenu are left out of both loops; only the items
                    // before them are treated as mode choices and cleared first.
                    for (int i = 0; i < menu_DeInterlaced.Items.Count - 2; i++)
                    {
                        ((MenuItem)menu_DeInterlaced.Items[i]).IsChecked = false;
                    }
                    // An empty or whitespace deint setting checks the disable entry; otherwise the
                    // search starts at index 1 and checks the first item whose header text equals
                    // the setting exactly.
                    if (string.IsNullOrWhiteSpace(status.deint))
                    {
                        menu_DisableDeint.IsChecked = true;
                    }
                    else
                    {
                        for (int i = 1; i < menu_DeInterlaced.Items.Count - 2; i++)
                        {
                            MenuItem item = (MenuItem)menu_DeInterlaced.Items[i];
                            if (status.deint == item.Header.ToString())
                            {
                                item.IsChecked = true;
                                break;
                            }
                        }
                    }
                }

                // With no audio tracks the track submenu is disabled; otherwise exactly the item
                // for the current track is checked.
                if (audioTrackCount == 0)
                {
                    menu_AudioTrack.IsEnabled = false;
                    menu_AudioTrack.Foreground = MenuColor(false, false);
                }
                else
                {
                    menu_AudioTrack.IsEnabled = true;
                    menu_AudioTrack.Foreground = MenuColor(true, false);
                    int count = menu_AudioTrack.Items.Count;
                    // CurrentAudioTrack is treated as one-based: track 2 checks the item at index
                    // 1, and a current value of 0 gives index -1, which checks nothing.
                    int current = player.CurrentAudioTrack - 1;
                    // The flag is raised only while these check marks are set by code, so other
                    // code that reads it can tell these changes apart from user picks.
                    isAudioTrackUpdating = true;
                    for (int i = 0; i < count; i++)
                    {
                        ((MenuItem)menu_AudioTrack.Items[i]).IsChecked = i == current;
                    }
                    isAudioTrackUpdating = false;
                }
            }

            menu_viewAuto.IsChecked = status.ViewControl == 0;
            menu_viewSeek.IsChecked = status.ViewControl == 2;
            menu_viewOff.IsChecked = status.ViewControl == 3;

            menu_viewMove.IsChecked = status.ViewChange == 0;
            menu_viewClick.IsChecked = status.ViewChange == 1;
            menu_viewNo.IsChecked = status.ViewChange == 2;

            menu_history.Items.Clear();
            if (resume.Nodes.Count > 0)
            {
                // A history_count below 1 falls back to 10 entries.
                int historyCount = status.history_count;
                if (historyCount < 1)
                {
                    historyCount = 10;
                }
                foreach (string path in resume.GetHistory(historyCount))
                {
                    MenuItem item = new MenuItem();
                    item.Foreground = menu_sizeS.Foreground;
                    item.Header = path;
                    // Each history entry stores its path as the header, and the click handler
                    // opens whatever the header holds.
                    item.Click += OnHistoryItemClick;
                    menu_history.Items.Add(item);
                }
            }

            menu_playlistCurrent.Items.Clear();
            // The entry for the file now playing takes the title label's colour to stand out; the
            // focus handlers swap that colour while the item has focus.
            if (playlist != null && playlist.Count > 0)
            {
                foreach (string path in playlist)
                {
                    MenuItem item = new MenuItem();
                    if (path == current_source)
                    {
                        item.Foreground = lbl_movieTitle.Foreground;
                    }
                    else
                    {
                        item.Foreground = menu_sizeS.Foreground;
                    }
                    item.Header = path;
                    item.GotFocus += OnPlaylistItemGotFocus;
                    item.LostFocus += OnPlaylistItemLostFocus;
                    item.Click += OnPlaylistItemClick;
                    menu_playlistCurrent.Items.Add(item);
                }
            }

            bool canAddShift = true;
            bool canAddBookMark = true;
            // An advance shift or bookmark can be added only if none exists at the same position
            // to the second. Positions are compared as hh:mm:ss text, so 00:01:05.3 and 00:01:05.9
            // count as one position. When IsAfter is set, both adds are blocked.
            if (!IsAfter)
            {
                if (advShifts.Count > 0)
                {
                    foreach (AdvanceShift shift in advShifts)
                    {
                        if (shift.Position.ToString(@"hh\:mm\:ss") == CurrentTS.ToString(@"hh\:mm\:ss"))
                        {
                            canAddShift = false;
                            break;
                        }
                    }
                }
                if (bookMarks.Count > 0)
                {
                    foreach (BookMark mark in bookMarks)
                    {
                        if (mark.Position.ToString(@"hh\:mm\:ss") == CurrentTS.ToString(@"hh\:mm\:ss"))
                        {
                            canAddBookMark = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                canAddShift = false;
                canAddBookMark = false;
            }

            menu_overSaveComment.IsEnabled = !string.IsNullOrWhiteSpace(current_commPath);
            menu_overSaveComment.Foreground = MenuColor(menu_overSaveComment.IsEnabled, true);
            menu_addAdvShfit.IsEnabled = canAddShift;
            menu_addBookMark.IsEnabled = canAddBookMark;
            menu_addAdvShfit.Foreground = MenuColor(menu_addAdvShfit.IsEnabled, false);
            menu_addBookMark.Foreground = MenuColor(menu_addBookMark.IsEnabled, true);
            // Parent submenus are enabled only when they have entries to show.
            menu_BookMark.IsEnabled = bookMarks.Count > 0;
            menu_advShfit.IsEnabled = advShifts.Count > 0;
            menu_playlistCurrent.IsEnabled = playlist.Count > 0;
            menu_BookMark.Foreground = MenuColor(menu_BookMark.IsEnabled, false);
            menu_advShfit.Foreground = MenuColor(menu_advShfit.IsEnabled, false);
            menu_playlistCurrent.Foreground = MenuColor(menu_playlistCurrent.IsEnabled, false);

            // Each bookmark becomes an item titled with its time, three spaces and its name,
            // carrying three action subitems whose click handlers are wired below.
            menu_BookMark.Items.Clear();
            foreach (BookMark mark in bookMarks)
            {
                MenuItem markItem = new MenuItem();
                markItem.Foreground = menu_sizeS.Foreground;
                markItem.Header = mark.Position.ToString(@"hh\:mm\:ss") + "   " + mark.name;
                menu_BookMark.Items.Add(markItem);

                MenuItem moveItem = new MenuItem();
                moveItem.Foreground = menu_sizeS.Foreground;
                moveItem.Header = "移動";
                moveItem.Click += menu_aShiftEdit_Click;
                markItem.Items.Add(moveItem);

                MenuItem renameItem = new MenuItem();
                renameItem.Foreground = menu_sizeS.Foreground;
                renameItem.Header = "名前の変更";
                renameItem.Click += AdvShiftMenu_name;
                markItem.Items.Add(renameItem);

                MenuItem deleteItem = new MenuItem();
                deleteItem.Foreground = menu_sizeS.Foreground;
                deleteItem.Header = "削除";
                deleteItem.Click += TextRemove_Click;
                markItem.Items.Add(deleteItem);
            }
            // The separator and the clear-all entry are appended even when there are no bookmarks;
            // the submenu is then disabled anyway.
            Separator bookMarkSeparator = new Separator();
            bookMarkSeparator.Foreground = menu_sizeS.Foreground;
            MenuItem clearBookMarks = new MenuItem();
            clearBookMarks.Foreground = menu_sizeS.Foreground;
            clearBookMarks.Header = "全削除";
            clearBookMarks.Click += OnClearBookMarksClick;
            menu_BookMark.Items.Add(bookMarkSeparator);
            menu_BookMark.Items.Add(clearBookMarks);

            menu_addAdvShfit_preset.Items.Clear();
            foreach (AdvPreset preset in advPres.presets)
            {
                // Each preset gets its own context object that holds this window and the preset,
                // so its apply and remove handlers know which preset was clicked without reading
                // the menu header.
                PresetMenuContext context = new PresetMenuContext();
                context.window = this;
                context.preset = preset;

                MenuItem presetItem = new MenuItem();
                presetItem.Foreground = menu_sizeS.Foreground;
                presetItem.Header = context.preset.name;

                MenuItem applyItem = new MenuItem();
                applyItem.Foreground = menu_sizeS.Foreground;
                applyItem.Header = "適用";
                applyItem.Click += context.Apply;

                MenuItem removeItem = new MenuItem();
                removeItem.Foreground = menu_sizeS.Foreground;
                removeItem.Header = "削除";
                removeItem.Click += context.Remove;

                presetItem.Items.Add(applyItem);
                presetItem.Items.Add(removeItem);
                menu_addAdvShfit_preset.Items.Add(presetItem);
            }

            menu_advShfit.Items.Clear();
            foreach (AdvanceShift shift in advShifts)
            {
                MenuItem shiftItem = new MenuItem();
                shiftItem.Foreground = menu_sizeS.Foreground;
                // Shift entries are titled as the position, an arrow, then the shift value in its
                // default text form.
                shiftItem.Header = shift.Position.ToString(@"hh\:mm\:ss") + "-> " + shift.Shift.ToString();
                menu_advShfit.Items.Add(shiftItem);

                MenuItem changeItem = new MenuItem();
                changeItem.Foreground = menu_sizeS.Foreground;
                changeItem.Header = "変更";
                changeItem.Click += AdvShiftMenu_edit;
                shiftItem.Items.Add(changeItem);

                MenuItem deleteItem = new MenuItem();
                deleteItem.Foreground = menu_sizeS.Foreground;
                deleteItem.Header = "削除";
                deleteItem.Click += AdvShiftMenu_del;
                shiftItem.Items.Add(deleteItem);
            }
            // After the shifts come an add-current-settings-as-preset entry and a clear-all entry,
            // each set off by a separator and appended whether or not any shifts exist.
            Separator presetSeparator = new Separator();
            presetSeparator.Foreground = menu_sizeS.Foreground;
            menu_advShfit.Items.Add(presetSeparator);

            MenuItem addPreset = new MenuItem();
            addPreset.Foreground = menu_sizeS.Foreground;
            addPreset.Header = "現在の設定をプリセットに追加";
            addPreset.Click += OnAddShiftPresetClick;
            menu_advShfit.Items.Add(addPreset);

            Separator clearSeparator = new Separator();
            clearSeparator.Foreground = menu_sizeS.Foreground;
            MenuItem clearShifts = new MenuItem();
            clearShifts.Foreground = menu_sizeS.Foreground;
            clearShifts.Header = "全削除";
            clearShifts.Click += OnClearAdvanceShiftsClick;
            menu_advShfit.Items.Add(clearSeparator);
            menu_advShfit.Items.Add(clearShifts);
        }

        /// <summary>
        /// Does nothing when there are no shifts. Otherwise it asks for a preset name and, only on
        /// confirmation, passes the field temp together with the current shift list to AddPreset.
        /// </summary>
        private void OnAddShiftPresetClick(object sender, RoutedEventArgs e)
        {
            if (advShifts == null || advShifts.Count == 0)
            {
                return;
            }
            TextBoxWindow dialog = new TextBoxWindow(this, "", status.IsOSK, "プリセット名", true);
            dialog.ShowDialog();
            if (dialog.DialogResult == true)
            {
                advPres.AddPreset(temp, advShifts);
            }
        }

        /// <summary>
        /// On losing focus, the playlist item for the file now playing gets its highlight colour
        /// back; any other item returns to the normal menu colour.
        /// </summary>
        private void OnPlaylistItemLostFocus(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            if (item.Header.ToString() == current_source)
            {
                item.Foreground = lbl_movieTitle.Foreground;
            }
            else
            {
                item.Foreground = menu_sizeS.Foreground;
            }
        }

        /// <summary>
        /// While focused, every playlist item uses the normal menu colour, including the one for
        /// the file now playing.
        /// </summary>
        private void OnPlaylistItemGotFocus(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            item.Foreground = menu_sizeS.Foreground;
        }

        /// <summary>
        /// Clearing replaces the list with a new empty one, and it is written out through AutoSave
        /// only when saveShift is on.
        /// </summary>
        private void OnClearAdvanceShiftsClick(object sender, RoutedEventArgs e)
        {
            advShifts = new List<AdvanceShift>();
            if (status.saveShift)
            {
                AutoSave();
            }
        }

        /// <summary>
        /// Bookmarks are cleared the same way and are also saved only under the saveShift setting.
        /// </summary>
        private void OnClearBookMarksClick(object sender, RoutedEventArgs e)
        {
            bookMarks = new List<BookMark>();
            if (status.saveShift)
            {
                AutoSave();
            }
        }

        /// <summary>
        /// Opens the file whose path is the clicked item's header, as a one-element array.
        /// </summary>
        private void OnPlaylistItemClick(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            OpenFiles(new string[] { item.Header.ToString() });
        }

        private void OnHistoryItemClick(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            OpenFiles(new string[] { item.Header.ToString() });
        }

        /// <summary>
        /// Resizes the player only when a fixed aspect is chosen; with aspectHeight at 0
        /// (automatic) the player size is left alone.
        /// </summary>
        private void OnMediaGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (aspectHeight > 0.0)
            {
                FitPlayerToAspect();
            }
        }

        /// <summary>
        /// Fits the player inside the media grid at the ratio aspectWidth:aspectHeight, filling one
        /// side. Example with aspectWidth 16 and aspectHeight 9: a 1600×1000 grid needs height 900,
        /// which is less than 1000, so the player is 1600×900. A 1600×800 grid takes the second
        /// branch and becomes about 1422×800.
        /// </summary>
        private void FitPlayerToAspect()
        {
            double height = grid_media.ActualHeight;
            double width = grid_media.ActualWidth;
            if (height > width * (aspectHeight / aspectWidth))
            {
                player.Height = width * (aspectHeight / aspectWidth);
                player.Width = width;
            }
            else
            {
                player.Height = height;
                player.Width = height * (aspectWidth / aspectHeight);
            }
        }

        private void OnLeftGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeHost();
        }

        /// <summary>
        /// Sets the host height from its width and the player's AspectRatio, capped at the left
        /// grid's height. Example: width 1280 at ratio 0.5625 gives 720, cut to 600 if the grid is
        /// only 600 tall. Type 0 only refreshes the title, type 2 waits for loaded media, and other
        /// types do nothing.
        /// </summary>
        private void ResizeHost()
        {
            double height;
            switch (player.playerType)
            {
                case 0:
                    ShowActualSizeTitle();
                    return;
                case 1:
                    height = host1.ActualWidth * player.AspectRatio;
                    break;
                case 2:
                    if (!axAxVLC.hasMedia)
                    {
                        return;
                    }
                    height = host1.ActualWidth * player.AspectRatio;
                    break;
                default:
                    return;
            }
            if (height > grid_left.ActualHeight)
            {
                height = grid_left.ActualHeight;
            }
            host1.Height = height;
            ShowSizeTitle();
        }

        /// <summary>
        /// Writes the path, the displayed size and the natural video size into the title; with no
        /// known duration the title is cleared instead.
        /// </summary>
        private void ShowActualSizeTitle()
        {
            if (!player.NaturalDuration.HasTimeSpan)
            {
                Title = "";
                return;
            }
            // Displayed sizes are divided by dpiRatio and truncated to whole numbers by the int
            // cast.
            double width = player.ActualWidth / dpiRatio;
            double height = player.ActualHeight / dpiRatio;
            Title = current_source + "[" + ((int)width).ToString() + "*" + ((int)height).ToString() + " / "
                + player.NaturalVideoWidth.ToString() + "*" + player.NaturalVideoHeight.ToString() + "]";
        }

        private void ShowSizeTitle()
        {
            if (!player.NaturalDuration.HasTimeSpan)
            {
                Title = "";
                return;
            }
            double width = player.ActualWidth / dpiRatio;
            // Unlike the method above, this uses the player's Height property instead of
            // ActualHeight; otherwise the title is built the same way.
            double height = player.Height / dpiRatio;
            Title = current_source + "[" + ((int)width).ToString() + "*" + ((int)height).ToString() + " / "
                + player.NaturalVideoWidth.ToString() + "*" + player.NaturalVideoHeight.ToString() + "]";
        }

        /// <summary>
        /// The telop button is disabled while the toggle runs and re-enabled in finally, even if
        /// TelopOnOff throws.
        /// </summary>
        private void OnTelopClick(object sender, RoutedEventArgs e)
        {
            Button button = btn_telop;
            try
            {
                button.IsEnabled = false;
                TelopOnOff();
            }
            finally
            {
                button.IsEnabled = true;
            }
        }

        /// <summary>
        /// Flips IsBullet, shows or hides the telop canvas, sets the button text and shows a
        /// message.
        /// </summary>
        public void TelopOnOff()
        {
            status.IsBullet = !status.IsBullet;
            if (status.IsBullet)
            {
                activeCanvas.Visibility = ToVisibility(true);
                btn_telop.Content = "N";
                ShowMessage("Telop ON", false);
                return;
            }

            activeCanvas.Visibility = ToVisibility(false);
            btn_telop.Content = "";
            ShowMessage("Telop OFF", false);
            // Turning off also removes every comment element on the canvas and calls
            // InitCommentPos(true) on bulletStatus, so the next time it is on, display starts with
            // an empty canvas.
            activeCanvas.Children.Clear();
            bulletStatus.InitCommentPos(true);
        }

        /// <summary>
        /// Play and stop follow the same pattern: the button is disabled during the call and
        /// re-enabled in finally.
        /// </summary>
        private void OnPlayClick(object sender, RoutedEventArgs e)
        {
            Button button = btn_play;
            try
            {
                button.IsEnabled = false;
                PlayMedia();
            }
            finally
            {
                button.IsEnabled = true;
            }
        }

        private void OnStopClick(object sender, RoutedEventArgs e)
        {
            Button button = btn_stop;
            try
            {
                button.IsEnabled = false;
                StopMedia();
            }
            finally
            {
                button.IsEnabled = true;
            }
        }
    }
}
