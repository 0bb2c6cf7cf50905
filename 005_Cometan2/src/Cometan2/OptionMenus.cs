/*
 * Defines four fixed option lists that share one shape: a nested Item with a number and a header,
 * an items list filled in the constructor, and a GetIndex lookup. The number is an identifier that
 * can differ from the item's position in the list. GetIndex turns a stored number into that
 * position with a linear scan. Each class declares its own Item type, so items from one list
 * cannot be added to another.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Security.Cryptography;
using System.IO.Compression;

namespace Cometan2
{
    public class WheelMenu
    {
        public class Item
        {
            int _number;
            /// <summary>
            /// Identifier of the choice that GetIndex searches for; it need not equal the item's
            /// position in items.
            /// </summary>
            public int number
            {
                get
                {
                    return _number;
                }
                set
                {
                    _number = value;
                }
            }
            string _header;
            public string header
            {
                get
                {
                    return _header;
                }
                set
                {
                    _header = value;
                }
            }
        }

        /// <summary>
        /// Built by the constructor but public and reassignable, so GetIndex scans whatever list
        /// the field holds at call time.
        /// </summary>
        public List<Item> items;

        /// <summary>
        /// Returns the position of the first item whose number matches. An unknown number or an
        /// empty list gives 0, so a miss looks the same as a real match at the first position.
        /// Example: number 2 is found at position 4, because 10 and 11 are listed before it.
        /// </summary>
        public int GetIndex(int number)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].number == number)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// List order is not number order: 10 and 11 follow 1 directly, and 7 comes last. As a
        /// result, number 7 maps to position 11 and number 9 to position 10.
        /// </summary>
        public WheelMenu()
        {
            items = new List<Item>();

            items.Add(new Item() { number = 0, header = "音声ボリュームの変更" });
            items.Add(new Item() { number = 1, header = "再生速度の変更" });
            items.Add(new Item() { number = 10, header = "再生位置->指定秒数 進む/戻る" });
            items.Add(new Item() { number = 11, header = "再生位置->次/前のブックマーク" });
            items.Add(new Item() { number = 2, header = "テロップ->文字サイズの変更" });
            items.Add(new Item() { number = 3, header = "テロップ->スピードの変更" });
            items.Add(new Item() { number = 4, header = "テロップ->不透明度の変更" });
            items.Add(new Item() { number = 8, header = "テロップ->最大表示数の変更" });
            items.Add(new Item() { number = 5, header = "コメントパネル->パネル幅の変更" });
            items.Add(new Item() { number = 6, header = "コメントパネル->文字サイズの変更" });
            items.Add(new Item() { number = 9, header = "動画エリア->拡大/縮小率の変更" });
            items.Add(new Item() { number = 7, header = "無効" });




        }
    }
    public class CenterButtonMenu
    {
        public class Item
        {
            int _number;
            public int number
            {
                get
                {
                    return _number;
                }
                set
                {
                    _number = value;
                }
            }
            string _header;
            public string header
            {
                get
                {
                    return _header;
                }
                set
                {
                    _header = value;
                }
            }
        }

        public List<Item> items;

        /// <summary>
        /// Numbers here run 0 to 5 in list order, so any known number returns itself and anything
        /// else, such as 8, returns 0.
        /// </summary>
        public int GetIndex(int number)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].number == number)
                {
                    return i;
                }
            }
            return 0;
        }

        public CenterButtonMenu()
        {
            // Six entries numbered 0 through 5, each number equal to its position in the list.
            items = new List<Item>();
            items.Add(new Item() { number = 0, header = "再生/一時停止" });
            items.Add(new Item() { number = 1, header = "コメントリロード" });
            items.Add(new Item() { number = 2, header = "テロップ->表示切替" });
            items.Add(new Item() { number = 3, header = "コメントパネル->表示切替" });
            items.Add(new Item() { number = 4, header = "ブックマークの追加" });
            items.Add(new Item() { number = 5, header = "無効" });
        }
    }

    public class ControlButtonMenu
    {
        public class Item
        {
            int _number;
            public int number
            {
                get
                {
                    return _number;
                }
                set
                {
                    _number = value;
                }
            }
            string _header;
            public string header
            {
                get
                {
                    return _header;
                }
                set
                {
                    _header = value;
                }
            }
        }

        public List<Item> items;

        /// <summary>
        /// Numbers 0 to 4 match their positions, so the result equals the input for 0 to 4 and is 0
        /// otherwise; for example, 9 gives 0.
        /// </summary>
        public int GetIndex(int number)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].number == number)
                {
                    return i;
                }
            }
            return 0;
        }

        public ControlButtonMenu()
        {
            // Five entries numbered in list order, so a number and its position stay
            // interchangeable as long as this order is kept.
            items = new List<Item>();
            items.Add(new Item() { number = 0, header = "指定秒数 進む/戻る" });
            items.Add(new Item() { number = 1, header = "次/前のブックマーク" });
            items.Add(new Item() { number = 2, header = "次/前の動画" });
            items.Add(new Item() { number = 3, header = "再生速度の変更" });
            items.Add(new Item() { number = 4, header = "無効" });
        }
    }
    public class MoviePlayers
    {
        public class Item
        {
            int _number;
            public int number
            {
                get
                {
                    return _number;
                }
                set
                {
                    _number = value;
                }
            }
            string _header;
            public string header
            {
                get
                {
                    return _header;
                }
                set
                {
                    _header = value;
                }
            }
        }

        public List<Item> items;

        /// <summary>
        /// Numbers 0 to 2 sit in order, so 1 gives 1 and an out-of-range value such as 3 falls back
        /// to 0, the first entry.
        /// </summary>
        public int GetIndex(int number)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].number == number)
                {
                    return i;
                }
            }
            return 0;
        }

        public MoviePlayers()
        {
            // Three entries numbered 0, 1 and 2; a new choice must be given a number and a header
            // the same way.
            items = new List<Item>();
            items.Add(new Item() { number = 0, header = "MediaElement" });
            items.Add(new Item() { number = 1, header = "AxWindowsMediaPlayer" });
            items.Add(new Item() { number = 2, header = "VLC ActiveX Plugin(要VLCインストール)" });
        }
    }
}
