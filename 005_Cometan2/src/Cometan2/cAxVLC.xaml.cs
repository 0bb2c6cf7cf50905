/*
 * Wraps the VLC ActiveX control in a Windows Forms user control and exposes playback, track, size,
 * volume and position members over its playlist, input, audio and video objects. Reaching the end
 * takes two steps. EndReached records the state and pauses. A later Stop or Position assignment
 * stores a target and restarts the playlist. The MediaPlayerPlaying handler wired in the
 * constructor then clears the flag, may pause again, and seeks to the stored target.
 */
using System;

using AXVLC;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace Cometan2
{
    public partial class cAxVLC : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Set only by EndReached and cleared by the playing handler or a new Source; while true,
        /// Stop and Position defer their seek to that handler.
        /// </summary>
        private bool _endReached = false;
        /// <summary>
        /// Pending seek target as a fraction of the media length, from 0 to 1, applied once
        /// playback restarts after the end.
        /// </summary>
        private double _newPos = 0;

        /// <summary>
        /// If true when playback restarts after the end, the handler pauses once and resets it, so
        /// the file comes back paused; Source also resets it.
        /// </summary>
        public bool tempPauseState = false; //再生前後のポーズ状態不整合対策

        public cAxVLC()
        {
            InitializeComponent();
            // 再生開始時、コントロールの一時停止状態を解除し、ポジションをリセットする
            axVLC2.MediaPlayerPlaying += (s, e) =>
            {
                // Only a restart after EndReached is acted on; other play events pass through
                // untouched.
                if (_endReached)
                {
                    _endReached = false;
                    if (tempPauseState)
                    {
                        tempPauseState = false;
                        Pause();
                    }
                    axVLC2.input.Position = _newPos;
                }
            };
        }

        /// <summary>
        /// Marks the end state before pausing so the next Stop or Position call restarts playback
        /// instead of seeking directly.
        /// </summary>
        public void EndReached() {
            _endReached = true;
            Pause();
        }

        public void Play() 
        {
            axVLC2.playlist.play();
        }

        public void Stop() 
        {
            // At the end, target 0 is stored and the playlist restarted; the playing handler then
            // seeks to the start.
            if (_endReached)
            {
                _newPos = 0;
                axVLC2.playlist.play();
                return;
            } else
            Pause();
            axVLC2.input.Position = 0;
        }

        public void Pause()
        {
            axVLC2.playlist.pause();
        }
        #region プロパティ

        /// <summary>
        /// 音声トラック数
        /// </summary>
        public int AudioCount
        {
            get
            {
                // The raw count is reduced by one, so 3 reads as 2 and 1 as 0; a count of 0 stays
                // 0.
                int cnt = axVLC2.audio.count;
                // 音声が1トラックの場合0を返す
                return ((cnt > 0) ? (cnt - 1) : cnt);
            }
        }

        /// <summary>
        /// 音声トラック番号
        /// </summary>
        public int AudioTrack
        {
            get
            {
                return axVLC2.audio.track;
            }
            set
            {
                axVLC2.audio.track = value;
            }
        }
        public string TrackName(int num)
        {
            return axVLC2.audio.description(num);
        }

        private bool _mute = false;

        /// <summary>
        /// ミュート状態
        /// </summary>
        public bool IsMute {
            get {
                return _mute;
            }
            set {
                // The value is always stored and returned by the getter, but reaches the control
                // only while the input has a video output.
                _mute = value;
                if (axVLC2.input.hasVout)
                 axVLC2.audio.mute = _mute;
            }
        }

        /// <summary>
        /// 再生中メディアのサイズ(ビデオの縦サイズを返す)
        /// </summary>
        public int NaturalVideoHeight
        {
            get { return axVLC2.video.height; }
        }

        /// <summary>
        /// 再生中メディアのサイズ(ビデオの横サイズを返す)
        /// </summary>
        public int NaturalVideoWidth 
        {
            get { return axVLC2.video.width; }
        }

        private double _volume = 0;

        /// <summary>
        /// 再生中の音量
        /// </summary>
        public double Volume {
            get {
                return _volume; 
            }
            set {
                // Held on a 0 to 1 scale and multiplied by 200 for the control, so 0.5 becomes
                // 100; applied only with video output and a raw track count of at least two.
                _volume = value;
                if (axVLC2.input.hasVout && AudioCount > 0) // AudioCountでは1を超えていればbasspass,surround009の様な利用不能トラックが含まれる
                    axVLC2.audio.Volume = (int)(_volume * 200);
            }
        }
        public double SpeedRatio {
            get {
                return axVLC2.input.rate; }
            set {
                axVLC2.input.rate = value;}
        }

        string _source;
        public string Source
        {
            get {
                return _source;
            }
            set {
                _source = value;
                // playlistクリア
                axVLC2.playlist.items.clear();
                // nullはplaylist にvoutの登録だけを行うので除外する
                if (!String.IsNullOrWhiteSpace(_source)) {
                    // 指定されたファイルへのパスとファイル名が正しいか
                    // 正しくない場合、例外。未チェック
                    _endReached = false;
                    tempPauseState = false;
                    // UriKind.Absolute makes a relative path throw UriFormatException here, after
                    // the playlist has already been cleared.
                    Uri uri = new Uri(_source, UriKind.Absolute);
                    string[] op = new string[] { ":waveout-audio-channels=2" };
                    // playlistへ追加(戻り値:０から始まる番号)
                    int itemID = axVLC2.playlist.add(uri.ToString(), null, op);
                    // 自動再生開始(連続再生のときに必要)
                    axVLC2.playlist.playItem(itemID);
                }
            }
        } // Source

        /// <summary>
        /// 再生中の画面(のうち維持されてる何か?)を仮想ファイルに保存する？
        /// </summary>
        public void SnapShot() 
        {
            axVLC2.video.takeSnapshot();
        }

        /// <summary>
        /// 再生位置
        /// </summary>
        public TimeSpan Position {
            get {
                // input.Time is in milliseconds and truncated to int, so 83250.7 gives 1 min 23.25
                // s.
                return new TimeSpan(0, 0, 0, 0, (int)axVLC2.input.Time); 
            }
            set
            {
                if (_endReached)
                {
                    // Converted to a fraction of the length: 30000 ms into a 120000 ms file gives
                    // 0.25.
                    _newPos = (double)(value.TotalMilliseconds / axVLC2.input.Length);
                    axVLC2.playlist.play();
                } else
                axVLC2.input.Position = (double)(value.TotalMilliseconds / axVLC2.input.Length);
            }
        }

        /// <summary>
        /// 再生中メディアの持続時間
        /// </summary>
        public Duration NaturalDuration {
            get {
                return new Duration(new TimeSpan(0,0,0,0,(int)axVLC2.input.Length)); }
        }

        /// <summary>
        /// メディアがあるか無いか
        /// </summary>
        public bool hasMedia
        {
            get
            {
                return axVLC2.input.hasVout;
            }
        }
        #endregion プロパティ
        public void DelInterlaced(string method)
        {
            // A null or blank name turns deinterlacing off; any other string is enabled as the
            // method.
            if (string.IsNullOrWhiteSpace(method))
            {
                axVLC2.video.deinterlace.disable();
            } else
            {
                axVLC2.video.deinterlace.enable(method);
            }

        }
    }
}
