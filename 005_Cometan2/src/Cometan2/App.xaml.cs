/*
 * Sets up JIT profile optimization in the executable's folder. At startup it exits if any of four
 * interop DLLs is missing there. It then reads the config file and, unless that allows several
 * instances, exits when another instance is already running.
 */
using Cometan2;
using System;
using System.Windows;
using System.IO;

namespace Cometan2 {
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		System.Reflection.Assembly Assembly = System.Reflection.Assembly.GetEntryAssembly();
		private string dirPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\";
		private string iniFilePath = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location) + "1.0.cfg";
		public App()
		{
			System.Runtime.ProfileOptimization.SetProfileRoot(dirPath);
			System.Runtime.ProfileOptimization.StartProfile("JIT.Profile");
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			string[] dllList = { "AxInterop.WMPLib.dll", "Interop.WMPLib.dll","AxInterop.AXVLC.dll", "Interop.AXVLC.dll" };
			foreach(string str in dllList) {
				if (!File.Exists(dirPath + str)) {
					MessageBox.Show(str + "がありません。");
					Environment.Exit(0);
				}
			}
			// iniFilePath only becomes absolute here, so readFile must run after this line.
			iniFilePath = dirPath + iniFilePath;
			readFile();
			if (!saveStatus.IsManyBoot)
			{
				if (!SingleInstanceApp.Helper.IsFirstInstance())
				{
					Environment.Exit(0);
				}
			}
		}
		private void Application_Exit(object sender, ExitEventArgs e)
		{

		}

		private void readFile()
		{
			if (File.Exists(iniFilePath))
			{
				// Only the IsManyBoot setting is taken from the file; without the file the default
				// SaveStatus value decides.
				saveStatus.CopyIsManyBoot(FileEdit.ReadStatus(iniFilePath));
			}
		}

		#region save
		SaveStatus saveStatus = new SaveStatus();

		#endregion save
	}
}
