/*
 * Holds the application's settings with their defaults and is marked serializable so that a whole
 * Status can be stored and restored. NG_Command is a set of per-command flags that Status carries
 * in ng_comm. Copy takes every field from another Status and raises comment_size, telop_size and
 * limit to 1 when they are zero or negative. ng_comm is copied as a reference, so both objects
 * then share one NG_Command.
 */
using System;
using System.Xml.Serialization;

namespace Cometan
{
    [Serializable()]
    public class Status
    {
        public double width = 1;
        public double height = 15;
        /// <summary>
        /// Fields with no initializer, such as IsSide_Panel, IsMute and IsAuto, start as false.
        /// </summary>
        public bool IsSide_Panel;
        public bool IsBulletin = true;
        public bool IsMute;
        public double vol = 0.5;
        public int speed = 8;
        public int comment_size = 14;
        public int telop_size = 100;
        public int effect = 1;
        public double comment_opacity = 1;
        public int shift = 0;
        public bool IsAuto;
        public bool viewcontrol = false;
        public bool IsPause = true;
        /// <summary>
        /// Default 5000; Copy never lets it fall below 1.
        /// </summary>
        public int limit=5000;
        public int view_limit=15;
        public string server = "http://himado.in/";
        public bool scroll=false;

        public double width_Side_Panel = 200;

        public int ng_long=30;
        public int ng_same=10;
        public bool IsNg=true;

        public string nico_mail = "";
        public string nico_pass = "";

        public NG_Command ng_comm = new NG_Command();
        public bool ng_hangeul = true;

        public bool bool1 = false;
        public bool bool2 = true;

        public string momo_token = "YOUR_MOMO_TOKEN";

        public string str1 = "Meiryo";
        public string str2 = "";
        public string str3 = "";
        public string str4 = "";
        public string str5 = "";

        public int int1 = 0;
        public int int2 = 0;
        public int int3 = 0;
        public int int4 = 0;
        public int int5 = 0;
        public int int6 = 0;
        public int int7 = 0;
        public int int8 = 0;
        public int int9 = 0;


        public bool IsClickNG=false;
        public bool IsCommFileAdd=false;

        public bool ng_colorcode=false;
        public bool not_load_com;

        public bool IsAutoSave;
        public string SpecFolder = "";
        public bool IsSaveSpecFolder;
        public bool IsSelectComment;

        public bool IsHideTitlebar;

        /// <summary>
        /// Field-by-field copy. A newly added field has to be listed here too, or Copy will leave
        /// its old value in place.
        /// </summary>
        public void Copy(Status st)
        {
            width = st.width;
            height = st.height;
            IsSide_Panel = st.IsSide_Panel;
            IsBulletin = st.IsBulletin;
            IsMute = st.IsMute;
            vol = st.vol;
            speed = st.speed;
            // Zero or negative sizes become 1: a loaded 0 or -3 gives 1, while 14 stays 14.
            comment_size = st.comment_size<=0?1:st.comment_size;
            telop_size = st.telop_size <= 0 ? 1 : st.telop_size;
            effect = st.effect;
            comment_opacity = st.comment_opacity;
            shift = st.shift;
            IsAuto = st.IsAuto;
            viewcontrol = st.viewcontrol;
            IsPause = st.IsPause;
            // Same floor as the sizes, so limit is always at least 1 after Copy.
            limit = st.limit<=0?1:st.limit;
            view_limit = st.view_limit;
            server = st.server;
            scroll = st.scroll;

            width_Side_Panel = st.width_Side_Panel;

            ng_long = st.ng_long;
            ng_same = st.ng_same;
            IsNg = st.IsNg;

            nico_mail = st.nico_mail;
            nico_pass = st.nico_pass;

            // Reference assignment, so a later change to either object's ng_comm shows in both.
            ng_comm=st.ng_comm;
            ng_hangeul=st.ng_hangeul;

            bool1=st.bool1;
            bool2 = st.bool2;

            momo_token = st.momo_token;

            str1 = st.str1;
            str2 = st.str2;
            str3 = st.str3;
            str4 = st.str4;
            str5 = st.str5;

            int1 = st.int1;
            int2 = st.int2;
            int3 = st.int3;
            int4 = st.int4;
            int5 = st.int5;
            int6 = st.int6;
            int7 = st.int7;
            int8 = st.int8;
            int9 = st.int9;

            IsClickNG=st.IsClickNG;
            IsCommFileAdd = st.IsCommFileAdd;

            ng_colorcode = st.ng_colorcode;
            not_load_com = st.not_load_com;

            IsAutoSave = st.IsAutoSave;
            SpecFolder = st.SpecFolder;
            IsSaveSpecFolder = st.IsSaveSpecFolder;
            IsSelectComment = st.IsSelectComment;


            IsHideTitlebar = st.IsHideTitlebar;
        }

    }

    /// <summary>
    /// Serializable like Status, since it is stored inside it through ng_comm.
    /// </summary>
    [Serializable()]
    public class NG_Command
    {
        /// <summary>
        /// Every flag in this class defaults to true.
        /// </summary>
        public bool ue = true;
        public bool shita = true;

        public bool big = true;
        public bool small = true;

        public bool red = true;
        public bool pink = true;
        public bool orange = true;
        public bool yellow = true;
        public bool green = true;
        public bool cyan = true;
        public bool blue = true;
        public bool purple = true;
        public bool black = true;

        public bool naka=true;
        public bool hidari=true;
        public bool migi=true;

        public bool chu=true;

    }
}
