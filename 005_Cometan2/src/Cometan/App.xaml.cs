/*
 * On startup, builds a config path from the entry assembly's folder and file name with a .cfg
 * extension, loads saved status from it when it exists, and exits if another instance is already
 * running and int9 is zero.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Reflection;

namespace Cometan
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        static Assembly ThisAssembly = Assembly.GetEntryAssembly();
        String AppDir = Path.GetDirectoryName(ThisAssembly.Location);
        string CfgFile = Path.GetFileNameWithoutExtension(ThisAssembly.Location) + ".cfg";
        // アプリケーション
        Status OurStatus = new Status();

        private void AppStartup(object sender, StartupEventArgs e)
        {
            // A drive root such as "C:\" is only 3 characters and already ends with a separator,
            // so it gets no extra backslash.
            if (AppDir.Length >= 4)
            {
                AppDir = AppDir + "\\";
            }
            // This must run before loadStatus, which reads CfgFile.
            CfgFile = AppDir + CfgFile;
            loadStatus();

            if (OurStatus.int9 == 0)
            {
                if (!SingleInstanceApp.Helper.IsFirstInstance())
                    Environment.Exit(0);
            }
        }

        private void AppExit(object sender, ExitEventArgs e)
        {
        }

        void loadStatus()
        {
            FileEdit fileEdit = new FileEdit();
            // If the file is missing, OurStatus keeps its defaults, so int9 stays at its initial
            // value.
            if (File.Exists(CfgFile))
                OurStatus.Copy(fileEdit.ReadStatus(CfgFile));
        }
    }
}
