/*
 * Models one timed comment and the fixed colour tables used to draw it. CommentData keeps a
 * comment's text, poster data and screen layout bytes, and stores its play position only as a
 * TimeSpan. vpos2 reads that TimeSpan in hundredths of a second and writes it back through
 * CommentTools.ConvertVpos2. BrushColor keeps each colour as a shared static RGB triple, and its
 * two lists choose colours by index.
 */
using System;
using System.Collections.Generic;

namespace Cometan2
{
    public class CommentData
    {
        public int score { get; set; }             //スコア
        public int ng { get; set; }                //ＮＧレベル
        /// <summary>
        /// The colour starts at 255,255,255 for each channel, so a comment whose colour is never
        /// set is drawn in that value.
        /// </summary>
        public byte r = 255, g = 255, b = 255;     //色
        public byte tate_pos;                      //画面縦位置
        public byte yoko_pos;                      //画面横位置
        public byte size;                          //文字サイズ
        public bool IsColor;                       //全カラーコメント
        public byte enter;                         //改行フラグ
        public TimeSpan time { get; set; }         //再生時間
        /// <summary>
        /// 再生時間の vpos 値(100分の1秒表記): time under the name the comment loader and the
        /// play-order sort use.
        /// </summary>
        public int vpos2
        {
            // One hundredth of a second is TicksPerMillisecond*10 = 100,000 ticks. For a time of
            // 12.34 s (123,400,000 ticks) this gives 1234. Integer division drops any remainder,
            // so 1.239 s reads back as 123.
            get { return (int)(time.Ticks / (TimeSpan.TicksPerMillisecond * 10)); }
            set { time = CommentTools.ConvertVpos2(value); }
        }
        public string id { get; set; }             //ユーザーＩＤ
        public string command { get; set; }        //mail:184等
        public string comment { get; set; }        //コメントテキスト
        public DateTime date { get; set; }         //コメント投稿日時
        public int no { get; set; }                //コメント番号
    }
    /// <summary>
    /// 色情報管理クラス
    /// </summary>
    public class BrushColor
    {
        /// <summary>
        /// Holds 255,255,255 and is entry 0 of both lists below.
        /// </summary>
        private static byte[] ktBlack = new byte[3] { 255, 255, 255 };     //白
        private static byte[] ktRed = new byte[3] { 255, 0, 0 };           //赤
        private static byte[] ktPink = new byte[3] { 255, 128, 128 };      //桃
        private static byte[] ktOrange = new byte[3] { 255, 192, 0 };      //橙
        private static byte[] ktYellow = new byte[3] { 255, 255, 0 };      //黄
        private static byte[] ktGreen = new byte[3] { 0, 128, 0 };         //緑
        private static byte[] ktCyan = new byte[3] { 0, 255, 255 };        //水
        private static byte[] ktBlue = new byte[3] { 0, 0, 255 };          //青
        private static byte[] ktPurple = new byte[3] { 128, 0, 128 };      //紫
        private static byte[] ktBlack2 = new byte[3] { 0, 0, 0 };          //ﾌﾟﾚﾐｱﾑ黒
        private static byte[] ktkt = new byte[3] { 255, 182, 193 };        //薄桃
        private static byte[] ktGray = new byte[3] { 211, 211, 211 };      //灰
        private static byte[] ktLGreen = new byte[3] { 144, 238, 144 };    //薄緑
        private static byte[] ktCyan2 = new byte[3] { 224, 255, 255 };    //薄水

        // 文字色用
        public List<byte[]> ForeColors = new List<byte[]>()
        {
            ktBlack,ktRed,ktPink,ktOrange,ktYellow,ktGreen,ktCyan,ktBlue,ktPurple,ktBlack2
        };

        // 背景色用
        public List<byte[]> BackColors = new List<byte[]>()
        {
            ktBlack,ktkt,ktGray,ktLGreen,ktCyan2,ktBlack2 
        };
    }
}
