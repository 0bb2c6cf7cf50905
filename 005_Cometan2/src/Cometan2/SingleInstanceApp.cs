using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;

namespace SingleInstanceApp {
	/// <summary>
	/// The first start of the program holds a mutex and listens on an IPC channel; a later start
	/// hands its command-line arguments to the first one and ends.
	/// </summary>
	public static class Helper {
		private static Mutex mutex;

		private static string Name {
			get { return Assembly.GetEntryAssembly().GetName().Name + "." + Environment.UserName; }
		}

		public static bool IsFirstInstance() {
			bool created;
			mutex = new Mutex(true, Name, out created);
			if (created) {
				ChannelServices.RegisterChannel(new IpcServerChannel(Name), false);
				RemotingServices.Marshal(new RemoteObject(), "RemoteObject");
				return true;
			}
			ChannelServices.RegisterChannel(new IpcClientChannel(), false);
			var first = (RemoteObject)Activator.GetObject(typeof(RemoteObject), "ipc://" + Name + "/RemoteObject");
			first.Send(Environment.GetCommandLineArgs().Skip(1).ToArray());
			return false;
		}

		public static void WindowActivate(Window window) {
			if (window.WindowState == WindowState.Minimized) {
				window.WindowState = WindowState.Normal;
			}
			window.Activate();
		}
	}

	/// <summary>Lives in the first instance; Send is called from a later start.</summary>
	public class RemoteObject : MarshalByRefObject {
		public static event EventHandler<global::RemoteObject.RemoteEventArgs> Received;

		public void Send(string[] args) {
			Received?.Invoke(this, new global::RemoteObject.RemoteEventArgs { CommandArgs = args });
		}

		public override object InitializeLifetimeService() {
			return null;
		}
	}
}

namespace RemoteObject {
	public class RemoteEventArgs : EventArgs {
		public string[] CommandArgs { get; set; }
	}
}
