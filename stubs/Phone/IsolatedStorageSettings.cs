// Stand-in for the phone's IsolatedStorageSettings: the application's settings, kept in a file of the
// isolated store so that they last between runs. A missing key throws, as on the phone.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace System.IO.IsolatedStorage
{
	public sealed class IsolatedStorageSettings
	{
		const string SettingsFile = "ApplicationSettings.xml";
		static IsolatedStorageSettings applicationSettings;
		readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
		readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		IsolatedStorageSettings()
		{
			IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication();
			if (Store.FileExists(SettingsFile))
				using (Stream Stream = Store.OpenFile(SettingsFile, FileMode.Open))
					Values = (Dictionary<string, object>)Serializer.ReadObject(Stream);
		}

		public static IsolatedStorageSettings ApplicationSettings
		{
			get { return applicationSettings ?? (applicationSettings = new IsolatedStorageSettings()); }
		}

		public object this[string key]
		{
			get { return Values[key]; }
			set { Values[key] = value; }
		}

		public void Save()
		{
			using (Stream Stream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(SettingsFile, FileMode.Create))
				Serializer.WriteObject(Stream, Values);
		}
	}
}
