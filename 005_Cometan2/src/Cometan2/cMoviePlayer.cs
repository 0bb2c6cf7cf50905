/*
 * Puts one set of playback, sizing and audio members over three engines: a WPF MediaElement, and
 * the Windows Media Player control and VLC wrapper hosted in a WindowsFormsHost. The constructor
 * inspects the object it receives and records the engine in playerType. Every member then switches
 * on that number and forwards to the matching control, converting units on the way. Layout members
 * of the hosted engines act on the host rather than the control. The Source setter rewrites plain
 * and mapped network drive paths into absolute URIs before MediaElement sees them.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using AxWMPLib;
using AXVLC;
using WMPLib;

using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace Cometan2
{
    /// <summary>
    /// The engines chosen by SaveStatus.movie_player; any other value plays through MediaElement.
    /// </summary>
    public enum players
    {
        /// <summary>
        /// Values match the playerType numbers that the constructor assigns and that the switches
        /// test.
        /// </summary>
        AxWindMediaPlayer = 1,
        libVLC = 2,
    }

    public class cMoviePlayer
    {
        /// <summary>
        /// Set only when the constructor receives a WindowsFormsHost; the hosted engines route
        /// size, alignment and transform through it.
        /// </summary>
        public WindowsFormsHost host;
        cAxWMP           aWMP;
        MediaElement     mediaElement;
        cAxVLC           aVLC;
        /// <summary>
        /// The WMP Ctlcontrols cast to IWMPControls3, which carries the audio language index and
        /// count used for track selection.
        /// </summary>
        IWMPControls3    wmpControls;
        /// <summary>
        /// 0 for MediaElement, 1 for Windows Media Player, 2 for VLC; it keeps its default 0 when
        /// neither a matching host child nor a MediaElement is given.
        /// </summary>
        public int playerType;
        /// <summary>
        /// Set by the Source setter when WMP receives a non-empty path, and on every VLC
        /// assignment.
        /// </summary>
        public bool FirstPlay = false;
        public bool FirstPause = false;

        public bool _mute = false;
        double nVolume = 0;

        /// <summary>
        /// Win32 call in mpr.dll that fills remoteName with the network name a local drive such as
        /// "Z:" is mapped to; length passes the buffer size.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName,
                                            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
                                            ref int length);

        public cMoviePlayer(object player) 
        {
            // The host's child type decides the engine; a host with any other child sets no engine
            // field.
            if (player as WindowsFormsHost != null) {
                host = (WindowsFormsHost)player;
                if (host.Child is cAxWMP) {
                    playerType = 1;
                    aWMP = (cAxWMP)(host.Child);
                    // Turns off WPF hit testing for the host.
                    host.IsHitTestVisible = false;
                    // Hides WMP's own controls, turns off auto-start and the context menu, and
                    // stretches video to the host, so playback starts only when Play or the Source
                    // setter calls play.
                    aWMP.uiMode = "none";
                    aWMP.settings.autoStart = false;
                    aWMP.enableContextMenu = false;
                    aWMP.stretchToFit = true;
                    wmpControls = (IWMPControls3)aWMP.Ctlcontrols;
                } else if (host.Child is cAxVLC) {
                    playerType = 2;
                    aVLC = (cAxVLC)(host.Child);
                    host.IsHitTestVisible = false;
                }
            }
            else if (player as MediaElement != null) {
                playerType = 0;
                mediaElement = (MediaElement)player;
            }           
        }
        public void PlayerClose() { }

        public int CurrentAudioTrack
        {
            get {
                switch (playerType) {
                    case 0: return 0;
                    case 1:
                        // With no media loaded, WMP reports track 0 instead of reading the audio
                        // language index.
                        if (aWMP.currentMedia == null) { return 0; }
                        return wmpControls.currentAudioLanguageIndex;
                    case 2: return aVLC.AudioTrack;
                    default: return 0;
                }
            }
        }
        public int CountAudioTrack
        {
            get {
                switch (playerType) {
                    case 0: return 0;
                    case 1:
                        if (aWMP.currentMedia == null) { return 0; }
                        return wmpControls.audioLanguageCount;
                    // Goes through cAxVLC.AudioCount, which is one less than the control's raw
                    // count.
                    case 2: return aVLC.AudioCount;
                    default: return 0;
                }
            }
        }
        /// <summary>
        /// Switches to audio track num, counted from 1 as the audio track menu counts them.
        /// </summary>
        public void AudioTrack(int num)
        {
            switch (playerType) {
                case 1:
                    // Ignored on WMP while no media is loaded; MediaElement has no track selection
                    // here, so type 0 does nothing.
                    if (aWMP.currentMedia == null) { return; }
                    wmpControls.currentAudioLanguageIndex = num;
                    break;
                case 2: aVLC.AudioTrack = num; break;
                default: break;
            }
        }
        public string TrackName(int num)
        {
            // Only the VLC engine supplies track descriptions; the other engines give an empty
            // string.
            if (playerType == 2) { return aVLC.TrackName(num); }

            return "";
        }

        public void Play()
        {
            switch (playerType) {
                case 0: mediaElement.Play(); break;
                case 1: aWMP.Ctlcontrols.play(); break;
                case 2: aVLC.Play(); break;
                default: break;
            }
        }
        public void Stop()
        {
            switch (playerType) {
                case 0: mediaElement.Stop(); break;
                case 1: aWMP.Ctlcontrols.stop(); break;
                case 2: aVLC.Stop(); break;
                default: break;
            }
        }
        public string debug()
        {
            switch (playerType) {                
                case 0: return "";
                // Returns WMP's status text; the other engines have none to report.
                case 1: return aWMP.status;
                case 2: return "";
                default: return "";
            }
        }
        public void Pause()
        {
            switch (playerType) {
                case 0: mediaElement.Pause(); break;
                case 1: aWMP.Ctlcontrols.pause(); break;
                case 2: aVLC.Pause(); break;
                default: break;
            }
        }

        public bool IsMuted
        {
            get {
                switch (playerType) {
                    case 0:
                        return mediaElement.IsMuted;
                    case 1:
                        return aWMP.settings.mute;
                    case 2:
                        return aVLC.IsMute;
                    default: return false;
                } 
            }
            set {
                switch (playerType)
                {
                    case 0: mediaElement.IsMuted = value;
                        break;
                    case 1: aWMP.settings.mute = value;
                        break;
                    case 2: aVLC.IsMute = value;
                        break;
                    default: break;
                } 
            }
        }
        public int NaturalVideoHeight
        {
            get
            {
                switch (playerType)
                {
                    case 0: return mediaElement.NaturalVideoHeight;
                    case 1:
                        if (aWMP.currentMedia == null) { return 0; }
                        // WMP reports the source image size of the current media, or 0 when
                        // nothing is loaded.
                        return aWMP.currentMedia.imageSourceHeight;
                    case 2: return aVLC.NaturalVideoHeight;
                    default: return 0;
                } 
            }
        }
        public int NaturalVideoWidth
        {
            get
            {
                switch (playerType)
                {
                    case 0: return mediaElement.NaturalVideoWidth;
                    case 1:
                        if (aWMP.currentMedia == null) { return 0; }
                        return aWMP.currentMedia.imageSourceWidth;
                    case 2: return aVLC.NaturalVideoWidth;
                    default: return 0;
                } 
            }
        }

        /// <summary>
        /// Height over width of the video, as the host's height is its width times this.
        /// </summary>
        public double AspectRatio
        {
            // The cast makes this a floating-point division: 1080 over 1920 gives 0.5625. With no
            // video both sizes are 0 and the result is NaN rather than an exception.
            get { return (double)NaturalVideoHeight / NaturalVideoWidth; }
        }

        public double Volume
        {
            get
            {
                switch (playerType)
                {
                    case 0: return mediaElement.Volume;
                    // WMP volume runs from 0 to 100 and is mapped onto the 0 to 1 scale
                    // MediaElement uses: 40 reads as 0.4, and setting 0.4 writes 40.
                    case 1: return (double)(aWMP.settings.volume)/100;
                    case 2: return aVLC.Volume;
                    default: return 0;
                }                         
            }
            set
            {
                nVolume = value;
                switch (playerType)
                {
                    case 0: mediaElement.Volume = nVolume;
                        break;
                    case 1: aWMP.settings.volume = (int)(nVolume * 100);
                        break;
                    // VLC gets the 0 to 1 value unchanged; cAxVLC scales it for its own control.
                    case 2: aVLC.Volume = nVolume;
                        break;
                    default: break;
                }
            }
        }
        public Stretch Stretch
        {
            get {
                switch (playerType)
                {
                    case 0: return mediaElement.Stretch;
                    // The hosted engines always report Fill, matching stretchToFit for WMP, and
                    // ignore assignments; only MediaElement honours the setter.
                    case 1: return Stretch.Fill;
                    case 2: return Stretch.Fill;
                    default: return Stretch.Fill;
                }
            }            
            set {
                if (playerType == 0) { mediaElement.Stretch = value; }
            }
        }
        public double ActualWidth
        { 
            get {
                switch (playerType)
                {
                    case 0: return mediaElement.ActualWidth;
                    // For the hosted engines this is the size of the WindowsFormsHost that
                    // contains the control.
                    case 1: return host.ActualWidth;
                    case 2: return host.ActualWidth;
                    default: return 0;
                }
            }
        }
        public double ActualHeight
        { 
            get {
                switch (playerType)
                {
                    case 0: return mediaElement.ActualHeight;
                    case 1: return host.ActualHeight;
                    case 2: return host.ActualHeight;
                    default: return 0;
                }
            }
        }
        public double Width
        {
            get {
                switch (playerType)
                {
                    case 0: return mediaElement.Width;
                    case 1: return host.Width;
                    case 2: return host.Width;
                    default: return 0;
                } 
            }
            set
            {
                switch (playerType)
                {
                    case 0: mediaElement.Width = value;
                        break;
                    case 1: host.Width = value;
                        break;
                    case 2: host.Width = value;
                        break;
                    default: break;;
                }
            }
        } 
        public double Height
        {
            get
            {
                switch (playerType)
                {
                    case 0: return mediaElement.Height;
                    case 1: return host.Height;
                    case 2: return host.Height;
                    default: return 0;
                } 
            }
            set
            {
                switch (playerType)
                {
                    case 0: mediaElement.Height = value;
                        break;
                    case 1: host.Height = value;
                        break;
                    case 2: host.Height = value;
                        break;
                    default: break;
                } 
            }
        }
        public double SpeedRatio
        {
            get
            {
                switch (playerType)
                {
                    case 0: return mediaElement.SpeedRatio;
                    case 1: return aWMP.settings.rate;
                    case 2: return aVLC.SpeedRatio; 
                    default: return 0;
                } 
            }
            set
            {
                switch (playerType)
                {
                    case 0: mediaElement.SpeedRatio = value;
                        break;
                    case 1:
                        // WMP rate changes are skipped until media is loaded.
                        if (aWMP.currentMedia == null)
                        {
                            break;
                        }
                        aWMP.settings.rate = value;
                        break;
                    case 2: aVLC.SpeedRatio = value;
                        break;
                    default: break;
                }
            }
        }
        public Transform RenderTransform
        {
            get
            {
                switch (playerType)
                {
                    case 0: return mediaElement.RenderTransform;
                    case 1: return host.RenderTransform;
                    case 2: return host.RenderTransform; 
                    default: return null;
                }
            }
            set
            {
                switch (playerType)
                {
                    case 0: mediaElement.RenderTransform = value;
                        break;
                    // An assigned transform reaches only MediaElement; the hosts keep their own,
                    // though the getter still returns it.
                    case 1:
                    case 2:
                    default: break;
                }
            }
        }

        public string Source
        {
            get
            {
                switch (playerType)
                {
                    // With no source, as after Source is set empty, this gives "".
                    case 0: return mediaElement.Source == null ? "" : mediaElement.Source.ToString();
                    // WMP returns its URL and VLC the string last given to its Source, so the text
                    // form differs from MediaElement's URI string.
                    case 1: return aWMP.URL;
                    case 2: return aVLC.Source;
                    default: return "";
                }
            }
            set
            {
                string m_path = value;

                bool m_mute;
                bool m_empty;

                switch (playerType)
                {
                    case 0:
                        // A null or empty path clears the MediaElement source.
                        m_empty = String.IsNullOrEmpty(m_path);

                        if (!m_empty)
                        {
                            {
                                if(m_path.Substring(1, 1) != ":" && 
                                    m_path.Substring(0, 4)!= "http" && 
                                    m_path.Substring(0, 5)!= "file:" && 
                                    m_path.Substring(0, 4)!= "ftp:") {
                                        m_path = "file://" + m_path;
                                } else if (m_path.Substring(1, 1) == ":" && File.Exists(m_path) )
                                {
                                    // Only an existing file on a drive letter is looked up, and it
                                    // is rewritten only when the drive is a ready network drive.
                                    string root = Path.GetPathRoot(m_path);
                                    DriveInfo info = new DriveInfo(root.Substring(0, 1));
                                    if (info.IsReady && info.DriveType == DriveType.Network)
                                    {
                                        int length = 1024;
                                        StringBuilder path = new StringBuilder(length);
                                        // Swaps the drive letter for its remote name:
                                        // Z:\movies\a.mp4 on a drive mapped to \\srv\share becomes
                                        // file:\\srv\share\movies\a.mp4.
                                        WNetGetConnection( info.Name.Substring(0,2), path, ref length);
                                        m_path = "file:" + path.ToString() + m_path.Substring(2);
                                    }
                                }                              
                                // All non-empty paths end here, so whatever form the path took
                                // must parse as an absolute URI.
                                mediaElement.Source = new Uri(m_path, UriKind.Absolute);
                            }
                        }
                        else
                        {
                            mediaElement.Source = null;
                        }
                        break;

                    case 1:
                        // The mute state is read before the media changes and written back
                        // afterwards, so it carries over to the new URL or the closed player.
                        m_mute = this.IsMuted;
                        if (!String.IsNullOrEmpty(m_path))
                        {
                            FirstPlay = true;
                            aWMP.URL = m_path;
                            // autoStart was turned off in the constructor, so playback is started
                            // explicitly.
                            aWMP.Ctlcontrols.play();
                        }
                        else
                        {
                            // An empty path closes the player instead of setting an empty URL.
                            aWMP.close();
                        }
                        this.IsMuted = m_mute;
                        break;
                    case 2:
                        // Set even for an empty path; cAxVLC.Source then only clears its playlist.
                        FirstPlay = true;
                        aVLC.Source = m_path;
                        break;
                    default: break;
                }

            }
        } // Source

        public VerticalAlignment VerticalAlignment
        {
            get
            {
                switch (playerType)
                {
                    case 0: return mediaElement.VerticalAlignment;
                    case 1: return host.VerticalAlignment;
                    case 2: return host.VerticalAlignment;
                    default: return VerticalAlignment.Stretch;                    
                }
            }
            set
            {
                switch (playerType)
                {
                    case 0: mediaElement.VerticalAlignment = value;
                        break;
                    case 1: host.VerticalAlignment = value;
                        break;
                    case 2: host.VerticalAlignment = value;
                        break;
                    default: break;
                } 
            }
        }
        public TimeSpan Position
        {
            get {
                switch (playerType)
                {
                    case 0: return mediaElement.Position;
                    case 1:
                        // WMP positions are seconds as a double, so 12.345 becomes 12345 ms,
                        // truncated to int.
                        double wmpTime = aWMP.Ctlcontrols.currentPosition * 1000;
                        return new TimeSpan(0, 0, 0, 0, (int)wmpTime); 
                    case 2: return aVLC.Position;
                    default: return new TimeSpan(); 
                }  
            }
            set {
                switch (playerType)
                {
                    case 0: mediaElement.Position = value;
                        break;
                    // Written back in seconds, so 1 min 30 s sets 90.
                    case 1: aWMP.Ctlcontrols.currentPosition = value.TotalSeconds;
                        break;
                    case 2: aVLC.Position = value;
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// 再生中メディアの持続時間 (no TimeSpan until the engine knows it)
        /// </summary>
        public Duration NaturalDuration
        {
            get {
                switch (playerType)
                {
                    case 0: return mediaElement.NaturalDuration;
                    // Without media WMP returns Duration.Automatic, as MediaElement reports before
                    // it opens media. Otherwise the seconds are converted, so 95.5 gives 1 min
                    // 35.5 s.
                    case 1:
                        // duration is in seconds.
                        if (aWMP.currentMedia == null) { return Duration.Automatic; }
                        return new Duration(TimeSpan.FromSeconds(aWMP.currentMedia.duration));
                    // VLC builds its Duration from milliseconds, so each engine's unit ends up in
                    // the same Duration type.
                    case 2: return aVLC.NaturalDuration;
                    default: return Duration.Automatic;
                }
            }
        }
    } // class cMoviePlayer
}
