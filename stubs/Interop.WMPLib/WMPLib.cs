// Stub: a plain stand-in for Interop.WMPLib.dll, the Windows Media Player type library interop,
// which is generated on Windows and cannot be had here. It holds only the members Cometan2 calls.
// It decodes and shows nothing: it keeps what is set (URL, play state, position, volume, rate,
// mute, audio track) and reports play state changes, so the calling code runs.
using System;
using System.Threading;

namespace WMPLib
{
    public interface IWMPControls
    {
        double currentPosition { get; set; }
        void play();
        void pause();
        void stop();
    }

    public interface IWMPControls3 : IWMPControls
    {
        int audioLanguageCount { get; }
        int currentAudioLanguageIndex { get; set; }
    }

    public class WMPSettings
    {
        public bool autoStart { get; set; } = true;
        public bool mute { get; set; }
        /// <summary>0..100</summary>
        public int volume { get; set; } = 50;
        public double rate { get; set; } = 1;
    }

    public class WMPMedia
    {
        /// <summary>Seconds; 0 while unknown, as nothing is decoded here.</summary>
        public double duration { get; set; }
        public int imageSourceWidth { get; set; }
        public int imageSourceHeight { get; set; }
    }

    /// <summary>
    /// The player object behind the control: play states are 1 stopped, 2 paused, 3 playing.
    /// </summary>
    public class WindowsMediaPlayer : IWMPControls3
    {
        string _url = "";
        public WMPSettings settings { get; } = new WMPSettings();
        public WMPMedia currentMedia { get; private set; }
        public int playState { get; private set; } = 1;
        public event Action<int> PlayStateChange;

        public string URL
        {
            get { return _url; }
            set
            {
                _url = value ?? "";
                currentMedia = (_url.Length > 0) ? new WMPMedia() : null;
                currentPosition = 0;
                SetState(1);
                if (currentMedia != null && settings.autoStart)
                    play();
            }
        }

        public string status
        {
            get { return (playState == 3) ? "Playing" : (playState == 2) ? "Paused" : "Stopped"; }
        }

        public void close()
        {
            URL = "";
        }

        public double currentPosition { get; set; }
        public int audioLanguageCount { get { return 0; } }
        public int currentAudioLanguageIndex { get; set; }

        public void play()
        {
            if (currentMedia != null)
                SetState(3);
        }

        public void pause()
        {
            if (playState == 3)
                SetState(2);
        }

        public void stop()
        {
            currentPosition = 0;
            SetState(1);
        }

        void SetState(int state)
        {
            if (playState == state)
                return;
            playState = state;
            // Raised later on the caller's thread, as the real control raises its events after
            // the call that caused them has returned.
            SynchronizationContext sc = SynchronizationContext.Current;
            if (sc != null)
                sc.Post(_ => PlayStateChange?.Invoke(state), null);
            else
                PlayStateChange?.Invoke(state);
        }
    }
}
