// Stub: a plain stand-in for AxInterop.WMPLib.dll, the WinForms host of the Windows Media Player
// ActiveX control, which is generated on Windows and cannot be had here. It holds only the members
// Cometan2 calls and hands them to the WMPLib stand-in; the control itself draws a black area.
using System.Drawing;
using System.Windows.Forms;
using WMPLib;

namespace AxWMPLib
{
    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;
        public _WMPOCXEvents_PlayStateChangeEvent(int newState)
        {
            this.newState = newState;
        }
    }
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);

    public class _WMPOCXEvents_MediaErrorEvent
    {
    }
    public delegate void _WMPOCXEvents_MediaErrorEventHandler(object sender, _WMPOCXEvents_MediaErrorEvent e);

    public class AxWindowsMediaPlayer : Control
    {
        WindowsMediaPlayer ocx = new WindowsMediaPlayer();

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
        public event _WMPOCXEvents_MediaErrorEventHandler MediaError;

        public AxWindowsMediaPlayer()
        {
            BackColor = Color.Black;
            ocx.PlayStateChange += state => PlayStateChange?.Invoke(this, new _WMPOCXEvents_PlayStateChangeEvent(state));
        }

        public string uiMode { get; set; } = "full";
        public bool enableContextMenu { get; set; } = true;
        public bool stretchToFit { get; set; }
        public string URL { get { return ocx.URL; } set { ocx.URL = value; } }
        public string status { get { return ocx.status; } }
        public WMPSettings settings { get { return ocx.settings; } }
        public IWMPControls Ctlcontrols { get { return ocx; } }
        public WMPMedia currentMedia { get { return ocx.currentMedia; } }

        public void close()
        {
            ocx.close();
        }
    }
}
