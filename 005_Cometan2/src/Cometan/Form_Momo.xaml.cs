/*
 * Shows a dialog that lists comment groups in a grid with a checkbox on each row. On OK it gathers
 * the checked group IDs into rslt as a comma-separated string. The constructor pairs each
 * non-blank group ID with the res entry at the same index and binds that list to the grid.
 * Selecting a row flips its checkbox through the selection-changed handler. load_end turns that
 * handler off while the constructor runs and while OK reads the rows, because reading the rows
 * also changes the selection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.CompilerServices;
using System.Windows.Media.Effects;
using System.Windows.Interop;

namespace Cometan
{
    /// <summary>
    /// form_Momo.xaml の相互作用ロジック
    /// </summary>
    public partial class form_Momo : Window
    {

        /// <summary>
        /// Rows bound to the grid, in groupid order with blank IDs skipped.
        /// </summary>
        List<CommentGroup> li = new List<CommentGroup>();
        bool load_end;

        public form_Momo(string movieid,List<string> groupid,List<string> res)
        {
            InitializeComponent();

            // groupid and res are read in parallel, so res needs at least as many entries as
            // groupid.
            for (int i = 0; i < groupid.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(groupid[i]))
                {
                    CommentGroup co = new CommentGroup();
                    co.groupID = groupid[i];
                    co.res = res[i];
                    li.Add(co);
                }
            }
            this.DataContext = null;
            this.DataContext = li;
            lbl_movieID.Content = movieid;

            load_end = true;
        }

        private void OK(object send, RoutedEventArgs e)
        {
            // DataSelect moves SelectedIndex from row to row; with load_end false, those moves
            // leave the checkboxes as they are.
            load_end = false;
            DataSelect();
            load_end = true;

            this.DialogResult = true;
            this.Close();
        }
       public string rslt="";
        /// <summary>
        /// Selects each row so that SelectedCells holds that row's cells, reads the checkbox from
        /// the first cell and the text from the second, then joins the checked texts with commas.
        /// For rows a, b, c with a and c checked, the result is "a,c" once the trailing comma is
        /// cut; with none checked it is an empty string.
        /// </summary>
        void DataSelect() // checkboxにチェックしたデータを取り出す
        {
            DataGrid datagrid = datagrid_IDs;
            string reslt = "";

            //データをまとめる
            for (int i = 0; i < datagrid.Items.Count; i++)
            {
                datagrid.SelectedIndex = i;
                DataGridRow dgrow = datagrid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                CheckBox check = (CheckBox)datagrid.SelectedCells[0].Column.GetCellContent(dgrow);
                if (check.IsChecked.Value)
                {
                    reslt += ((TextBlock)datagrid.SelectedCells[1].Column.GetCellContent(dgrow)).Text;
                    reslt += ",";
                }
            }

            if (reslt.Length > 0)
            { reslt = reslt.Substring(0, reslt.Length - 1); }
            
            rslt = reslt;

        }

        /// <summary>
        /// Each SelectedIndex change fires the selection handler while load_end is true, so every
        /// row's checkbox is flipped once.
        /// </summary>
        void AllSelect() // 全て選択
        {
            DataGrid datagrid=datagrid_IDs;
            for (int i = 0; i < datagrid.Items.Count; i++)
            {
                datagrid.SelectedIndex = i;
            }
        }

        void datagrid_IDs_SelectedCellsChanged(object sende, SelectedCellsChangedEventArgs e)//checkboxチェック時に、クリック判定を適用
        {
            if (!load_end) { return; }
            DataGrid datagrid = sende as DataGrid;
            // Acts only when SelectedIndex names a row. The -1 written at the end re-enters this
            // handler, matches no row and does nothing, and it lets the same row be clicked again.
            int prev = datagrid.SelectedIndex;
            for (int i = 0; i < datagrid.Items.Count; i++)
            {
                if (i != prev)
                {
                    continue;
                }

                // Finds the row of the first added cell by item identity, then flips the checkbox
                // in that cell's column of that row.
                int index = -1;
                var added = e.AddedCells[0];
                var obj = added.Item;
                for (int j = 0; j < datagrid.Items.Count; j++)
                {
                    if (datagrid.Items[j] == obj)
                    {
                        index = j;
                        break;
                    }
                }
                DataGridRow dgrow = datagrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
                var cellInfo = e.AddedCells[0];
                CheckBox ch = (CheckBox)cellInfo.Column.GetCellContent(dgrow);
                ch.IsChecked = !ch.IsChecked.Value;

                datagrid.SelectedIndex = -1;
            }
        }



        /// <summary>
        /// Runs at load and flips each row's checkbox through AllSelect.
        /// </summary>
        private void Select(object send, RoutedEventArgs e)//読み込み時、全項目選択に
        {
            AllSelect();
        }



        private void Cancel(object sender, RoutedEventArgs e)
        {
        }
    }

    /// <summary>
    /// Row model for the grid: a group ID and its res value.
    /// </summary>
    public class CommentGroup
    {
        string gID;
        string rs;

        public string groupID
        {
            get { return gID; }
            set { gID = value; }
        }
        public string res
        {
            get { return rs; }
            set { rs = value; }
        }
    }
}
