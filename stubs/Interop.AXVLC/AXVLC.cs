// Stub: a plain stand-in for Interop.AXVLC.dll, the VLC ActiveX plug-in type library interop,
// which is generated on Windows and cannot be had here. It holds only the members Cometan2 calls.
// It decodes and shows nothing: it keeps what is set (playlist, state, position, volume, rate,
// mute, audio track, deinterlace) and reports playing, paused and time changes, so the calling
// code runs.
using System;
using System.Collections.Generic;
using System.Threading;

namespace AXVLC
{
    /// <summary>
    /// The plug-in object behind the control.
    /// </summary>
    public class VLCPlugin
    {
        public VLCPlaylist playlist { get; }
        public VLCInput input { get; }
        public VLCAudio audio { get; } = new VLCAudio();
        public VLCVideo video { get; } = new VLCVideo();

        public event EventHandler MediaPlayerPlaying;
        public event EventHandler MediaPlayerPaused;
        public event EventHandler MediaPlayerEndReached;
        /// <summary>The time in milliseconds.</summary>
        public event Action<int> MediaPlayerTimeChanged;

        public VLCPlugin()
        {
            playlist = new VLCPlaylist(this);
            input = new VLCInput(this);
        }

        internal void Playing()
        {
            Raise(() => MediaPlayerPlaying?.Invoke(this, EventArgs.Empty));
            Raise(() => MediaPlayerTimeChanged?.Invoke((int)input.Time));
        }

        internal void Paused()
        {
            Raise(() => MediaPlayerPaused?.Invoke(this, EventArgs.Empty));
        }

        // Raised later on the caller's thread, as the real plug-in raises its events after the
        // call that caused them has returned.
        static void Raise(Action raise)
        {
            SynchronizationContext sc = SynchronizationContext.Current;
            if (sc != null)
                sc.Post(_ => raise(), null);
            else
                raise();
        }
    }

    public class VLCPlaylistItems
    {
        internal List<string> mrls = new List<string>();

        internal int count { get { return mrls.Count; } }

        public void clear()
        {
            mrls.Clear();
        }
    }

    public class VLCPlaylist
    {
        VLCPlugin plugin;
        public VLCPlaylistItems items { get; } = new VLCPlaylistItems();
        /// <summary>The item in play, -1 for none.</summary>
        internal int currentItem { get; private set; } = -1;
        internal bool isPlaying { get; private set; }

        internal VLCPlaylist(VLCPlugin plugin)
        {
            this.plugin = plugin;
        }

        /// <summary>Adds an item and returns its number, counted from 0.</summary>
        public int add(string mrl, string name, object options)
        {
            items.mrls.Add(mrl);
            return items.mrls.Count - 1;
        }

        public void playItem(int itemId)
        {
            currentItem = itemId;
            plugin.input.Position = 0;
            isPlaying = true;
            plugin.Playing();
        }

        public void play()
        {
            if (currentItem < 0 && items.count > 0)
                currentItem = 0;
            if (currentItem < 0 || isPlaying)
                return;
            isPlaying = true;
            plugin.Playing();
        }

        public void pause()
        {
            if (!isPlaying)
                return;
            isPlaying = false;
            plugin.Paused();
        }
    }

    public class VLCInput
    {
        VLCPlugin plugin;

        internal VLCInput(VLCPlugin plugin)
        {
            this.plugin = plugin;
        }

        /// <summary>The position as a fraction of Length, 0..1.</summary>
        public double Position { get; set; }
        /// <summary>Milliseconds; 0 while unknown, as nothing is decoded here.</summary>
        public double Length { get; set; }
        /// <summary>Milliseconds.</summary>
        public double Time
        {
            get { return (Length > 0) ? Position * Length : 0; }
            set { Position = (Length > 0) ? value / Length : 0; }
        }
        public double rate { get; set; } = 1;
        /// <summary>True while an item of the playlist is loaded.</summary>
        public bool hasVout { get { return plugin.playlist.currentItem >= 0 && plugin.playlist.currentItem < plugin.playlist.items.count; } }
    }

    public class VLCAudio
    {
        /// <summary>Tracks, counting "Disable" as the first; 0 while unknown.</summary>
        public int count { get; set; }
        public int track { get; set; }
        public bool mute { get; set; }
        /// <summary>0..200</summary>
        public int Volume { get; set; } = 100;

        public string description(int trackId)
        {
            return "Track " + trackId.ToString();
        }
    }

    public class VLCDeinterlace
    {
        /// <summary>The mode in use, null when off.</summary>
        public string mode { get; private set; }

        public void enable(string mode)
        {
            this.mode = mode;
        }

        public void disable()
        {
            mode = null;
        }
    }

    public class VLCVideo
    {
        /// <summary>0 while unknown, as nothing is decoded here.</summary>
        public int width { get; set; }
        public int height { get; set; }
        public VLCDeinterlace deinterlace { get; } = new VLCDeinterlace();

        /// <summary>The real plug-in saves the picture in play; here there is none to save.</summary>
        public void takeSnapshot()
        {
        }
    }
}
