// Stub: a small wrapper over the native MediaInfo library (MediaInfo.dll beside Cometan2.exe on
// Windows; on Linux Debian's libmediainfo, mapped in MediaInfoWrapper.dll.config), holding only
// the calls Cometan2 makes to read a movie's chapters.
using System;
using System.Runtime.InteropServices;

public enum StreamKind
{
    Menu = 6,
}

public enum InfoKind
{
    Name = 0,
    Text = 1,
}

public class MediaInfo
{
    // The library's MediaInfo_ functions take UTF-16 text on Windows but 4-byte wchar_t text on
    // Linux, so elsewhere the MediaInfoA_ functions, which take UTF-8 text, are used.
    static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

    [DllImport("MediaInfo.dll")]
    static extern IntPtr MediaInfo_New();
    [DllImport("MediaInfo.dll")]
    static extern void MediaInfo_Delete(IntPtr handle);
    [DllImport("MediaInfo.dll", CharSet = CharSet.Unicode)]
    static extern UIntPtr MediaInfo_Open(IntPtr handle, string fileName);
    [DllImport("MediaInfo.dll", CharSet = CharSet.Ansi)]
    static extern UIntPtr MediaInfoA_Open(IntPtr handle, string fileName);
    [DllImport("MediaInfo.dll")]
    static extern void MediaInfo_Close(IntPtr handle);
    [DllImport("MediaInfo.dll")]
    static extern UIntPtr MediaInfo_Count_Get(IntPtr handle, int streamKind, IntPtr streamNumber);
    [DllImport("MediaInfo.dll")]
    static extern IntPtr MediaInfo_GetI(IntPtr handle, int streamKind, UIntPtr streamNumber, UIntPtr parameter, int infoKind);
    [DllImport("MediaInfo.dll")]
    static extern IntPtr MediaInfoA_GetI(IntPtr handle, int streamKind, UIntPtr streamNumber, UIntPtr parameter, int infoKind);
    [DllImport("MediaInfo.dll", CharSet = CharSet.Unicode)]
    static extern IntPtr MediaInfo_Get(IntPtr handle, int streamKind, UIntPtr streamNumber, string parameter, int infoKind, int searchKind);
    [DllImport("MediaInfo.dll", CharSet = CharSet.Ansi)]
    static extern IntPtr MediaInfoA_Get(IntPtr handle, int streamKind, UIntPtr streamNumber, string parameter, int infoKind, int searchKind);

    IntPtr handle;

    public MediaInfo()
    {
        handle = MediaInfo_New();
    }

    ~MediaInfo()
    {
        MediaInfo_Delete(handle);
    }

    /// <summary>Returns 1 when the file was opened, 0 when not.</summary>
    public int Open(string fileName)
    {
        return (int)(IsWindows ? MediaInfo_Open(handle, fileName) : MediaInfoA_Open(handle, fileName));
    }

    public void Close()
    {
        MediaInfo_Close(handle);
    }

    /// <summary>The number of streams of that kind.</summary>
    public int Count_Get(StreamKind streamKind)
    {
        return (int)MediaInfo_Count_Get(handle, (int)streamKind, (IntPtr)(-1));
    }

    /// <summary>The field at position parameter of the stream, as kind tells; "" past the last.</summary>
    public string Get(StreamKind streamKind, int streamNumber, int parameter, InfoKind kind)
    {
        return IsWindows
            ? Marshal.PtrToStringUni(MediaInfo_GetI(handle, (int)streamKind, (UIntPtr)streamNumber, (UIntPtr)parameter, (int)kind))
            : Marshal.PtrToStringAnsi(MediaInfoA_GetI(handle, (int)streamKind, (UIntPtr)streamNumber, (UIntPtr)parameter, (int)kind));
    }

    /// <summary>The value of the field named parameter in the stream.</summary>
    public string Get(StreamKind streamKind, int streamNumber, string parameter)
    {
        return IsWindows
            ? Marshal.PtrToStringUni(MediaInfo_Get(handle, (int)streamKind, (UIntPtr)streamNumber, parameter, (int)InfoKind.Text, (int)InfoKind.Name))
            : Marshal.PtrToStringAnsi(MediaInfoA_Get(handle, (int)streamKind, (UIntPtr)streamNumber, parameter, (int)InfoKind.Text, (int)InfoKind.Name));
    }
}
