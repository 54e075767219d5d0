using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Xunit;

// The agent's lists, the tiles and the isolated store are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BAMAgent.Tests
{
	/// <summary>
	/// Plays the phone's part around the agent, as stubs/PhoneHost does, and lays the phone app's
	/// saved data into the isolated store in the serializer stand-in's format.
	/// </summary>
	static class Phone
	{
		public static readonly Guid CheckingId = new Guid("11111111-1111-1111-1111-111111111111");
		public static readonly Guid SavingsId = new Guid("22222222-2222-2222-2222-222222222222");
		public static readonly Color Accent = new Color { A = 255, B = 255 };
		public static DateTime Today { get { return DateTime.Now.Date; } }

		public static void Reset()
		{
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			IsolatedStorageFile.GetUserStoreForApplication().Remove();
			ScheduledAgent.CreateFoldersIfNeeded("Shared/ShellContent");
			new Application().Resources["PhoneAccentColor"] = Accent;
			ShellTile.Pinned.Clear();
			Pin("/");
			IsolatedStorageSettings.ApplicationSettings["LastAgentProcessingDate"] = DateTime.MinValue;
		}

		public static void Write(string folder, string file, object item)
		{
			if (folder != "")
				ScheduledAgent.CreateFoldersIfNeeded(folder);
			using (StreamWriter Writer = new StreamWriter(IsolatedStorageFile.GetUserStoreForApplication().CreateFile(Path.Combine(folder, file))))
			{
				Writer.WriteLine(item.GetType().AssemblyQualifiedName);
				new XmlSerializer(item.GetType()).Serialize(Writer, item);
			}
		}

		/// <summary>
		/// One file per item, named by its ID, and the keys file that lists them.
		/// </summary>
		public static void WriteItems(string folder, string listName, IEnumerable<ListItemClass> items)
		{
			List<string> Keys = new List<string>();
			foreach (ListItemClass Item in items)
			{
				Keys.Add(Item.ID);
				Write(folder, Item.ID + ScheduledAgent.BinExt, Item);
			}
			Write(folder, listName + "_Keys" + ScheduledAgent.BinExt, Keys);
		}

		/// <summary>
		/// Settings, the Checking (USD) and Savings (EUR) accounts, the pending and periodic
		/// operations and the currencies, each where the phone app saves them.
		/// </summary>
		public static void Lay(BAMSettings settings, AccountOperation[] pending, params PeriodicOperation[] periodic)
		{
			Write("", ScheduledAgent.SettingsFile + ScheduledAgent.BinExt, settings);
			WriteItems(ScheduledAgent.FolderAccountFiles, ScheduledAgent.ListAccountsFile, new[] { Account(CheckingId, "Checking", Usd(), 1000), Account(SavingsId, "Savings", Eur(), 500) });
			WriteItems(ScheduledAgent.FolderTransactionsFile, ScheduledAgent.TransactionsFile, pending);
			ListBAMObjects<PeriodicOperation> Periodic = new ListBAMObjects<PeriodicOperation>();
			foreach (PeriodicOperation Operation in periodic)
				Periodic.Add(Operation);
			Write(ScheduledAgent.FolderPeriodicTransactionsFile, ScheduledAgent.PeriodicTransactionsFile + ScheduledAgent.BinExt, Periodic);
			Write(ScheduledAgent.FolderDevisesFile, ScheduledAgent.DevisesFile + ScheduledAgent.BinExt, new ListBAMObjects<Currency> { Usd(), Eur() });
		}

		public static BAMSettings Settings()
		{
			return new BAMSettings { DefaultParty = new Party { Name = "Unknown" }, NextBalanceDateUseDate = false, NextBalanceDaysInterval = 30 };
		}

		public static Currency Usd()
		{
			return new Currency("USD", "US Dollar", "$");
		}

		public static Currency Eur()
		{
			return new Currency("EUR", "Euro", "€");
		}

		public static BAMAccount Account(Guid id, string name, Currency currency, double balance)
		{
			BAMAccount Account = new BAMAccount { id = id, ID = name, Name = name, Currency = currency, BalanceValue = balance };
			Account.ListPaymentTypes.Add(new PaymentType("Card", false, true, id, name));
			return Account;
		}

		/// <summary>
		/// A payment on the Checking account in dollars, unless changed afterwards.
		/// </summary>
		public static T Operation<T>(string description, double amount, DateTime date) where T : AccountOperation, new()
		{
			return new T { ID = description, _Description = description, _Amount = amount, Currency = Usd(), ProcessingDate = date, _Party = new Party { Name = "Payee" }, Paymenttype = new PaymentType("Card", false, true, CheckingId, "Checking") };
		}

		public static ShellTile Pin(string uri)
		{
			ShellTile Tile = new ShellTile(new Uri(uri, UriKind.Relative));
			ShellTile.Pinned.Add(Tile);
			return Tile;
		}

		public static ScheduledAgent Invoke()
		{
			ScheduledAgent Agent = new ScheduledAgent();
			Agent.OnInvoke(new ScheduledTask());
			Deployment.Current.Dispatcher.Run();
			return Agent;
		}

		/// <summary>
		/// Makes the call on the dispatcher, where the agent renders its tile pictures.
		/// </summary>
		public static T OnDispatcher<T>(Func<T> call)
		{
			T Result = default(T);
			Deployment.Current.Dispatcher.BeginInvoke(() => Result = call());
			Deployment.Current.Dispatcher.Run();
			return Result;
		}

		/// <summary>
		/// The text that the WriteableBitmap stand-in wrote for a tile picture, with one kind of line end.
		/// </summary>
		public static string Picture(string file)
		{
			using (StreamReader Reader = new StreamReader(IsolatedStorageFile.GetUserStoreForApplication().OpenFile("Shared/ShellContent/" + file, FileMode.Open)))
				return Reader.ReadToEnd().Replace("\r\n", "\n");
		}
	}
}
