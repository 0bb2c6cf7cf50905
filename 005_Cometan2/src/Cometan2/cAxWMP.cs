/*
 * Subclasses the Windows Media Player ActiveX host without adding members.
 */
using AxWMPLib;
using System.Windows;
using WMPLib;

namespace Cometan2
{
    public class cAxWMP : AxWindowsMediaPlayer
    {
        public cAxWMP()
            : base()
        {
        }
    }
}
