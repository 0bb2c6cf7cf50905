/*
 * A dialog that lists the comment groups of one movie and lets the user choose which to download.
 * The constructor converts GroupId entries into CommentGroup rows, skipping any with a blank id or
 * last_res, preselects rows according to mode, and binds the list as DataContext. CommentGroup
 * raises no change notifications, so each bulk-select button resets DataContext to make the
 * checkboxes refresh. Download copies the chosen ids and their response numbers into rslt and
 * last_res, which the caller reads after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CommentTools;
using System.Diagnostics;
using static CommentTools.Cometan;

namespace Cometan2
{
   /// <summary>
   /// GroupWindow.xaml の相互作用ロジック
   /// </summary>
   public partial class GroupWindow : Window
   {

      List<CommentGroup> grps = new List<CommentGroup>();
      List<int> last = new List<int>();
      /// <summary>
      /// Parallel lists: index i of rslt and index i of last_res describe the same selected group,
      /// in display order.
      /// </summary>
      public List<string> rslt = new List<string>();
      public List<int> last_res = new List<int>();

      public GroupWindow(string movieid, int mode, GroupId []grps)
      {
         InitializeComponent();

         for(int i=0;i<grps.Length;i++)
         {
            if(!String.IsNullOrWhiteSpace(grps[i].id))
            {
               if (!String.IsNullOrWhiteSpace(grps[i].last_res))
               {
                  CommentGroup ncg = new CommentGroup();
                  ncg.id = grps[i].id;
                  ncg.res = grps[i].last_res;
                  ncg.official=grps[i].official;
                  ncg.source = grps[i].source;
                  // Preselection by mode: 0 selects only official "1", 2 selects "1" or "2", and 1
                  // selects all. Mode 3 selects only input index 0, so if that entry was skipped
                  // for a blank field, nothing is preselected. Any other mode selects all.
                  switch (mode)
                  {
                     case 2:
                        //公式
                        if (ncg.official == "1" || ncg.official == "2")
                        {
                           ncg.use = true;
                        }
                        break;
                     case 0:
                        //公式
                        if (ncg.official == "1")
                        {
                           ncg.use = true;
                        }
                        break;
                     case 1:
                        ncg.use = true;
                        break;
                     default:
                        if (mode == 3 && i > 0)
                        {
                        }
                        else
                        {
                           ncg.use = true;
                        }
                        break;

                  }
                  {
                     this.grps.Add(ncg);
                  }
               }
            }
         }

         this.DataContext = null;
         this.DataContext = this.grps;
         this.Title = "動画ID:" + movieid;
      }

      private void btn_Download_Click(object sender, RoutedEventArgs e)
      {
         // retval appends without clearing, so it relies on running once; Close follows directly.
         retval();

         //一つも選択されていない場合は「キャンセルした」ものとみなす
         if (rslt.Count == 0)
         {
            this.DialogResult = false;
         }
         else
         {
            this.DialogResult = true;
         }
         this.Close();
      }

      private void retval()
      {
         foreach (CommentGroup cg in this.grps)
         {
            if (cg.use)
            {
               rslt.Add(cg.id);
               // int.Parse needs res to be integer text. The constructor only checked that it is
               // not blank.
               last_res.Add(int.Parse( cg.res));
            }
         }
      }

      private void Hyperlink_Click(object sender, RoutedEventArgs e)
      {
         Hyperlink l = (Hyperlink)e.OriginalSource;
         // The link opens through the system's default handler, at a base address joined with the
         // hyperlink's NavigateUri text.
         System.Diagnostics.Process.Start(CommentTools.server_hima + l.NavigateUri.OriginalString);
      }

      private void btn_allsel_Click(object sender, RoutedEventArgs e)
      {
         foreach (CommentGroup cg in grps)
         {
            cg.use = true;
         }
         // Setting DataContext to null and back forces the bindings to read use again.
         this.DataContext = null;
         this.DataContext = grps;
      }

      private void btn_allclear_Click(object sender, RoutedEventArgs e)
      {
         foreach (CommentGroup cg in grps)
         {
            cg.use = false;
         }

         this.DataContext = null;
         this.DataContext = grps;

      }

      private void btn_onlyOfficial_Click(object sender, RoutedEventArgs e)
      {
         foreach (CommentGroup cg in grps)
         {
            // Only official "1" stays selected; every other value is cleared.
            if (cg.official == "1")
            {
               cg.use = true;
            }
            else
            {
               cg.use = false;
            }
         }
         this.DataContext = null;
         this.DataContext = grps;
      }

      private void btn_onlyUser_Click(object sender, RoutedEventArgs e)
      {
         foreach (CommentGroup cg in grps)
         {
            // Only official "2" stays selected; every other value is cleared.
            if (cg.official == "2")
            {
               cg.use = true;
            }
            else
            {
               cg.use = false;
            }
         }
         this.DataContext = null;
         this.DataContext = grps;
      }

      private void CheckBox_Click(object sender, RoutedEventArgs e)
      {
         //クリックされた行のグループ（選択中の行とは限らない）
         int number=grps.IndexOf(((CheckBox)sender).DataContext as CommentGroup);
         // IndexOf returns -1 when the checkbox's DataContext is not one of these groups.
         if (number == -1 || number >= grps.Count)
         {
            return;
         }
         CheckBox cb = (CheckBox)sender;
         // IsChecked is bool?, and the cast assumes a two-state checkbox that never reports null.
         grps[number].use = (bool)cb.IsChecked;
      }
   }
}
