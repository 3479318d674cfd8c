/*
 * Keeps one settings object per type in an XML file named after the type inside a data folder. The
 * file is loaded once at construction, and the whole file is rewritten on each push.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Sigma.Model.Settings
{
	public static class SettingsFolder
	{
		public static string Path
		{
			get
			{
				// Uses the SIGMA_DATA environment variable, or else a relative folder, and creates
				// the folder on every read if it is missing.
				var p = Environment.GetEnvironmentVariable("SIGMA_DATA") ?? "sigma-data";
				Directory.CreateDirectory(p);
				return p;
			}
		}
	}

	public class SettingsStore<T> where T : class, new()
	{
		private readonly string mFile;
		private T mData;

		public SettingsStore(string folder)
		{
			mFile = System.IO.Path.Combine(folder, typeof(T).Name + ".xml");
			mData = new T();
			// When no file exists yet, the store starts from a default-constructed T.
			if (File.Exists(mFile))
			{
				using (var s = File.OpenRead(mFile))
				{
					mData = (T)new XmlSerializer(typeof(T)).Deserialize(s);
				}
			}
		}

		public T FetchData()
		{
			return mData;
		}

		public void PushDataToMemoryAndFile(T d)
		{
			mData = d;
			using (var s = File.Create(mFile))
			{
				new XmlSerializer(typeof(T)).Serialize(s, d);
			}
		}
	}
}
