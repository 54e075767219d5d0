// The phone stand-in: it plays the phone's part for the agent. With --data FOLDER it lays a fresh isolated
// store from that folder, each subfolder under the name that the agent uses (BAMDATA/Accounts becomes
// BAMDATA\Accounts, since the agent joins folder names with a backslash); without it the store stays as
// the last run left it. It pins the application tile and one tile for each navigation URI given, runs
// ScheduledAgent.OnInvoke and then the dispatcher's queue, and prints the tiles, the text of each picture
// that the agent wrote and whether the agent called NotifyComplete.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BAMAgent;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
	static class Program
	{
		const string ShellContent = "Shared/ShellContent";

		static void Main(string[] args)
		{
			DateTimeOffset Started = DateTimeOffset.Now;
			IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication();
			int FirstUri = 0;
			if (args.Length > 1 && args[0] == "--data")
			{
				Store.Remove();
				Store = IsolatedStorageFile.GetUserStoreForApplication();
				string DataFolder = Path.GetFullPath(args[1]);
				foreach (string DataFile in Directory.GetFiles(DataFolder, "*", SearchOption.AllDirectories))
				{
					string Folder = Path.GetRelativePath(DataFolder, Path.GetDirectoryName(DataFile)).Replace('/', '\\');
					string Target = Path.GetFileName(DataFile);
					if (Folder != ".")
					{
						Store.CreateDirectory(Folder);
						Target = Folder + "/" + Target;
					}
					using (Stream Source = File.OpenRead(DataFile))
					using (Stream Copy = Store.CreateFile(Target))
						Source.CopyTo(Copy);
				}
				FirstUri = 2;
			}
			Store.CreateDirectory(ShellContent);
			new Application().Resources["PhoneAccentColor"] = new Color { A = 255, R = 0x1B, G = 0xA1, B = 0xE2 };
			ShellTile.Pinned.Add(new ShellTile(new Uri("/", UriKind.Relative)));
			foreach (string NavigationUri in args.Skip(FirstUri))
				ShellTile.Pinned.Add(new ShellTile(new Uri(NavigationUri, UriKind.Relative)));

			ScheduledAgent Agent = new ScheduledAgent();
			Agent.OnInvoke(new ScheduledTask());
			Deployment.Current.Dispatcher.Run();

			Console.WriteLine("Daily pass: " + (ScheduledAgent.bAllBAMDataLoaded ? "ran" : "left out, it already ran today"));
			foreach (ShellTile Tile in ShellTile.ActiveTiles)
			{
				Console.WriteLine();
				Console.WriteLine("Tile " + Tile.NavigationUri);
				Console.WriteLine("  count: " + Tile.Data.Count);
				Console.WriteLine("  back content: " + Tile.Data.BackContent?.Replace("\r\n", " / "));
				Console.WriteLine("  back picture: " + Tile.Data.BackBackgroundImage);
			}
			foreach (string Picture in Store.GetFileNames(ShellContent + "/*").Where(Name => Store.GetLastWriteTime(ShellContent + "/" + Name) >= Started))
			{
				Console.WriteLine();
				Console.WriteLine("Picture " + Picture + ":");
				using (StreamReader Reader = new StreamReader(Store.OpenFile(ShellContent + "/" + Picture, FileMode.Open)))
					Console.WriteLine(Reader.ReadToEnd().Replace("\r\n", "\n").TrimEnd());
			}
			Console.WriteLine();
			Console.WriteLine("NotifyComplete called: " + (Agent.IsCompleted ? "yes" : "no"));
		}
	}
}
