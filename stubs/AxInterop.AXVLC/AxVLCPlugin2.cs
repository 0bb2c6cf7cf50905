// Stub: a plain stand-in for AxInterop.AXVLC.dll, the WinForms host of the VLC ActiveX plug-in,
// which is generated on Windows and cannot be had here. It holds only the members Cometan2 calls
// and hands them to the AXVLC stand-in; the control itself draws a black area.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AXVLC;

namespace AxAXVLC
{
    public class DVLCEvents_MediaPlayerTimeChangedEvent
    {
        /// <summary>Milliseconds.</summary>
        public int time;
        public DVLCEvents_MediaPlayerTimeChangedEvent(int time)
        {
            this.time = time;
        }
    }
    public delegate void DVLCEvents_MediaPlayerTimeChangedEventHandler(object sender, DVLCEvents_MediaPlayerTimeChangedEvent e);

    public class AxVLCPlugin2 : Control, ISupportInitialize
    {
        VLCPlugin ocx = new VLCPlugin();

        public event EventHandler MediaPlayerPlaying;
        public event EventHandler MediaPlayerPaused;
        public event EventHandler MediaPlayerEndReached;
        public event DVLCEvents_MediaPlayerTimeChangedEventHandler MediaPlayerTimeChanged;

        public AxVLCPlugin2()
        {
            BackColor = Color.Black;
            ocx.MediaPlayerPlaying += (s, e) => MediaPlayerPlaying?.Invoke(this, e);
            ocx.MediaPlayerPaused += (s, e) => MediaPlayerPaused?.Invoke(this, e);
            ocx.MediaPlayerEndReached += (s, e) => MediaPlayerEndReached?.Invoke(this, e);
            ocx.MediaPlayerTimeChanged += time => MediaPlayerTimeChanged?.Invoke(this, new DVLCEvents_MediaPlayerTimeChangedEvent(time));
        }

        /// <summary>The saved state of the ActiveX control, kept as it is given.</summary>
        public AxHost.State OcxState { get; set; }
        public VLCPlaylist playlist { get { return ocx.playlist; } }
        public VLCInput input { get { return ocx.input; } }
        public VLCAudio audio { get { return ocx.audio; } }
        public VLCVideo video { get { return ocx.video; } }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
