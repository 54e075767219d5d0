using System;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Xml.Serialization;
#if SILVERLIGHT
using BAMAgent;
#endif

namespace BAMAgent
{
	public class ListItemClass : INotifyPropertyChanged
	{
		public string ID { get; set; }
		public Guid idkey = Guid.NewGuid();
		/// <summary>
		/// those boolean are defined here in order to increase speed while filtering the collections
		/// </summary>
		[DoNotSerialize]
		[XmlIgnore]
		public bool bNeedToSave;
		public bool bDeletable = true;
		public bool bUpdatable = true;
		[XmlIgnore]
		[DoNotSerialize]
		public bool CanDelete = true;
		[XmlIgnore]
		[DoNotSerialize]
		public bool CanUpdate;
		public DateTime CreationItemDate;
		public bool InsertInDashBoard = false;
		public string Category;
		
		public ListItemClass() { }
		public ListItemClass(string DisplayName)
		{
			SelectableName = DisplayName;
			this.ID = idkey.ToString();
		}
		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
		public void NotifyNewOperationHandler(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != null && PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(e.PropertyName));
			}
		}
		[DoNotSerialize]
		[XmlIgnore]
		public virtual string SelectableName { get; set; }
		[System.ComponentModel.DefaultValue(Visibility.Visible)]
		public override string ToString()
		{
			return SelectableName;
		}

		public static T Deserialize<T>(string folder, string fullfilename)
		{
			T Element = default(T);
			IsolatedStorageFileStream istrm = null;
			string sFileName = Path.Combine(folder, fullfilename);
			try
			{
				// open the stream for reading
				istrm = new IsolatedStorageFileStream(sFileName, FileMode.Open, FileAccess.Read, IsolatedStorageFile.GetUserStoreForApplication());
				Element = (T)SilverlightSerializer.Deserialize(istrm, null);
			}
			catch { }
			finally
			{
				if (istrm != null)
					istrm.Close();
			}
			return Element;
		}
	}
}
