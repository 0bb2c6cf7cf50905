/*
 * Finds plugins by loading each .dll in a folder and recording every public, non-abstract class
 * that implements CommentIPlugin. Each match is stored as a PluginInfo holding the file path and
 * the type name. CreateInstance later loads the assembly again and constructs that type. A missing
 * folder gives an empty array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CommentPlugin;

namespace Cometan2
{
	public class PluginHost
	{
		public static PluginInfo[] FindPlugin(string folder)
		{
			var list = new List<PluginInfo>();
			var baseClassName = typeof(CommentIPlugin).FullName;
			if (Directory.Exists(folder))
			{
				var files = Directory.GetFiles(folder, "*.dll");
				foreach (var file in files)
				{
					// A file that fails to load, or whose types cannot be listed, is skipped
					// silently.
					try
					{
						var assembly = System.Reflection.Assembly.LoadFrom(file);
						foreach (var type in assembly.GetTypes())
						{
							if (type.IsClass && type.IsPublic && !type.IsAbstract)
							{
								if (type.GetInterface(baseClassName) != null)
								{
									list.Add(new PluginInfo(file, type.FullName));
								}
							}
						}
					}
					catch { }
				}
			}
			return list.ToArray();
		}
	}

	public class PluginInfo
	{
		private string filePath_;
		private string className_;

		public PluginInfo(string path, string name)
		{
			filePath = path;
			className = name;
		}

		public string filePath
		{
			get { return filePath_; }
			set { filePath_ = value; }
		}

		public string className
		{
			get { return className_; }
			set { className_ = value; }
		}

		public CommentIPlugin CreateInstance()
		{
			try
			{
				var assembly = System.Reflection.Assembly.LoadFrom(filePath);
				var type = assembly.GetType(className);
				// Uses the parameterless constructor. Any failure returns null, including a type
				// name that is not found in the assembly.
				return (CommentIPlugin)System.Activator.CreateInstance(type);

			}
			catch { }
			return null;
		}
	}
}
