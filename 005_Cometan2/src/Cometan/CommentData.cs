/*
 * Holds one comment's time position, id, display attributes, text and command. Copy overwrites
 * every field from another instance, so one object can be refilled in place. The byte fields start
 * at 0 until set.
 */
using System;
using System.Web;
using System.IO.Compression;
using System.Net.Sockets;

namespace Cometan
{
    public class CommentData
    {
        public TimeSpan vpos { get; set; }
        public string id { get; set; }
        public byte position=0;
        public byte yoko_position=0;
        public string colorcode { get; set; }
        public byte size=0;
        public byte num_brush = 0;
        public string comment { get; set; }
        public string command { get; set; }

        public void Copy(CommentData cd)
        {
            vpos = cd.vpos;
            id = cd.id;
            position = cd.position;
            yoko_position = cd.yoko_position;
            colorcode = cd.colorcode;
            size = cd.size;
            num_brush = cd.num_brush;
            comment = cd.comment;
            command = cd.command;
        }
    }
}
