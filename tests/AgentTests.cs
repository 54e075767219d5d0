using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Shell;
using Xunit;

namespace BAMAgent.Tests
{
	public class AgentTests
	{
		/// <summary>
		/// Expected dates are written as day offsets from this day.
		/// </summary>
		static readonly DateTime Today = Phone.Today;

		/// <summary>
		/// The content number picks the main-page list by its BAMListType value: 1 accounts, 2
		/// pending, 3 periodic, 4 upcoming; 9 matches none of them.
		/// </summary>
		static string MainListTile(int content)
		{
			return "/MainPage.xaml?TileType=MainList&TileId=1&ListName=List&TileContent=" + content;
		}

		/// <summary>
		/// Builds an account tile's navigation URI; its content number chooses what the tile shows,
		/// 0 to 3 in the balance test below.
		/// </summary>
		static string AccountTile(Guid account, int content, string name)
		{
			return "/MainPage.xaml?TileType=AccountList&TileId=1&AccountID=" + account + "&TileContent=" + content + "&AccountName=" + name;
		}

		/// <summary>
		/// Returns the operation it is given, so it can wrap Phone.Operation inline; only the
		/// periodicity type changes.
		/// </summary>
		static T Weekly<T>(T operation) where T : PeriodicOperation
		{
			operation.PeriodicityType = (int)OperationPeriodicity.Weekly;
			return operation;
		}

		/// <summary>
		/// Writes each operation as its description followed by its day offset from Today, so
		/// "Gym-7" is Gym dated a week ago; the order is kept, so assertions also check ordering.
		/// </summary>
		static string Dates(IEnumerable<AccountOperation> operations)
		{
			return string.Join(" ", operations.Select(Operation => Operation._Description + (Operation.ProcessingDate - Today).Days));
		}

		[Fact]
		public void RunsTheDailyPassOnceADayAndCompletesEitherWay()
		{
			Phone.Reset();
			Phone.Lay(Phone.Settings(), new AccountOperation[0]);
			// The flag is static and survives between runs, so it is cleared to see whether this
			// run sets it.
			ScheduledAgent.bAllBAMDataLoaded = false;

			// The first run of the day runs the daily pass and records today in the application
			// settings.
			Assert.True(Phone.Invoke().IsCompleted);
			Assert.True(ScheduledAgent.bAllBAMDataLoaded);
			Assert.Equal(Today, IsolatedStorageSettings.ApplicationSettings["LastAgentProcessingDate"]);

			// A second run on the same day finds that date and skips the pass, leaving the flag
			// false, but still calls NotifyComplete.
			ScheduledAgent.bAllBAMDataLoaded = false;
			Assert.True(Phone.Invoke().IsCompleted);
			Assert.False(ScheduledAgent.bAllBAMDataLoaded);
		}

		[Fact]
		public void LoadsTheSavedDataAsTheAgentDoes()
		{
			Phone.Reset();
			BAMSettings Settings = Phone.Settings();
			Settings.UpcomingOperationsMaxDelay = 12;
			Phone.Lay(Settings, new[] { Phone.Operation<AccountOperation>("Rent", 800, Today) }, Phone.Operation<PeriodicOperation>("Phone bill", 30, Today.AddDays(5)));
			// Without its keys file the pending list is rebuilt from the folder's file names; without
			// its folder the periodic list is read from the store root.
			IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication();
			Store.DeleteFile(Path.Combine(ScheduledAgent.FolderTransactionsFile, "Transactions_Keys.BIN"));
			Store.MoveFile(Path.Combine(ScheduledAgent.FolderPeriodicTransactionsFile, "PeriodicTransactions.BIN"), "PeriodicTransactions.BIN");
			Store.DeleteDirectory(ScheduledAgent.FolderPeriodicTransactionsFile);

			// Called directly rather than through Phone.Invoke, so no dispatcher queue runs and
			// only loading and booking are exercised.
			ScheduledAgent.InvokeBAMAgentTask();

			Assert.Equal(12, ScheduledAgent.GlobalSettings.UpcomingOperationsMaxDelay);
			Assert.Equal(new[] { "Checking", "Savings" }, BAMAccount.ListAccounts.Select(Account => Account.Name));
			Assert.Equal("Rent", Assert.Single(ScheduledAgent.ListPendingTransactions)._Description);
			Assert.Equal("Phone bill", Assert.Single(ScheduledAgent.ListPeriodicTransactions)._Description);
			Assert.Equal(new[] { "USD", "EUR" }, Currency.ListCurrencies.Select(Item => Item.Code));
			// The delay loaded from the settings, 12, is passed on to the upcoming-operations
			// report.
			Assert.Equal(12, Report.UpcomingOperations.SearchMaxDelay);
		}

		[Fact]
		public void SettingsComeFromTheirFolderOrTheStoreRoot()
		{
			Phone.Reset();
			BAMSettings Saved = Phone.Settings();
			Saved.DaysBeforeToRemind = 5;
			Phone.Write("", "BAMSettings.BIN", Saved);
			Saved.DaysBeforeToRemind = 6;
			Phone.Write("", "BAMSettings.BAK", Saved);
			// Deserialize(true) reads the .BAK copy, which holds 6; false reads the .BIN file,
			// which holds 5.
			Assert.Equal(6, ((BAMSettings)BAMSettings.Deserialize(true)).DaysBeforeToRemind);
			Assert.Equal(5, ((BAMSettings)BAMSettings.Deserialize(false)).DaysBeforeToRemind);
			// FolderSettingsFile is static, so the finally block restores the empty folder name
			// whatever fails here.
			try
			{
				// Without the settings folder, the binary file at the store root, even for the copy.
				ScheduledAgent.FolderSettingsFile = "Settings";
				// The Settings folder doesn't exist yet, so even a request for the copy reads the
				// root .BIN file and gets 5, not 6.
				Assert.Equal(5, ((BAMSettings)BAMSettings.Deserialize(true)).DaysBeforeToRemind);
				Saved.DaysBeforeToRemind = 7;
				// Once a .BAK copy is in the folder, it is read, and the object it returns also
				// becomes ScheduledAgent.GlobalSettings.
				Phone.Write("Settings", "BAMSettings.BAK", Saved);
				object Loaded = BAMSettings.Deserialize(true);
				Assert.Equal(7, ((BAMSettings)Loaded).DaysBeforeToRemind);
				Assert.Same(ScheduledAgent.GlobalSettings, Loaded);
			}
			finally
			{
				ScheduledAgent.FolderSettingsFile = "";
			}
		}

		[Fact]
		public void BooksTheDuePeriodicOperationsIntoThePendingList()
		{
			Phone.Reset();
			// Traced: the weekly Gym from -7 is booked at -7 and 0 and its stored date moves to 7.
			// Plan, a forecast, is neither booked nor moved. The daily Parking from -3, ending at
			// -2, is booked at -3 and -2 and its stored date moves to -1.
			PeriodicOperation Gym = Weekly(Phone.Operation<PeriodicOperation>("Gym", 20, Today.AddDays(-7)));
			PeriodicOperation Plan = Weekly(Phone.Operation<PeriodicOperation>("Plan", 50, Today.AddDays(-7)));
			Plan.bForecastOperation = true;
			PeriodicOperation Parking = Phone.Operation<PeriodicOperation>("Parking", 5, Today.AddDays(-3));
			Parking.PeriodicityType = (int)OperationPeriodicity.Daily;
			Parking.bPeriodicyEndDate = true;
			Parking.PeriodicyEndDate = Today.AddDays(-2);
			Phone.Lay(Phone.Settings(), new AccountOperation[0], Gym, Plan, Parking);

			ScheduledAgent.InvokeBAMAgentTask();

			Assert.Equal("Gym-7 Gym0 Parking-3 Parking-2", Dates(ScheduledAgent.ListPendingTransactions));
			// Each booked entry is a plain AccountOperation marked as coming from a periodic one.
			Assert.All(ScheduledAgent.ListPendingTransactions, Operation => Assert.True(Operation.WasPeriodic && Operation.GetType() == typeof(AccountOperation)));
			Assert.Equal("Gym7 Plan-7 Parking-1", Dates(ScheduledAgent.ListPeriodicTransactions));
		}

		[Fact]
		public void PeriodicStepsAndProjections()
		{
			// A new PeriodicOperation steps monthly. From 31 January the next date is 28 February,
			// and from there 28 March, so the day lost to the shorter month is not restored.
			PeriodicOperation Monthly = new PeriodicOperation();
			Assert.Equal(new DateTime(2027, 2, 28), Monthly.GetNextProcessingDate(new DateTime(2027, 1, 31)));
			Assert.Equal(new DateTime(2027, 3, 28), Monthly.GetNextProcessingDate(new DateTime(2027, 2, 28)));
			// Weekly with frequency 2 steps 14 days; daily with frequency 3 steps 3 days.
			Assert.Equal(new DateTime(2027, 1, 15), new PeriodicOperation { PeriodicityType = (int)OperationPeriodicity.Weekly, PeriodicityFrequence = 2 }.GetNextProcessingDate(new DateTime(2027, 1, 1)));
			Assert.Equal(new DateTime(2027, 1, 4), new PeriodicOperation { PeriodicityType = (int)OperationPeriodicity.Daily, PeriodicityFrequence = 3 }.GetNextProcessingDate(new DateTime(2027, 1, 1)));

			// There is no Phone.Reset here, because the projection reads only these static
			// settings, this currency and this periodic list.
			ScheduledAgent.GlobalSettings = Phone.Settings();
			ScheduledAgent.PhoneCurrentCurrency = Phone.Usd();
			PeriodicOperation Rent = Weekly(Phone.Operation<PeriodicOperation>("Rent", 800, Today.AddDays(-1)));
			PeriodicOperation Plan = Weekly(Phone.Operation<PeriodicOperation>("Plan", 50, Today.AddDays(-28)));
			Plan.bForecastOperation = true;
			ScheduledAgent.ListPeriodicTransactions = new ListBAMObjects<PeriodicOperation> { Rent, Plan };
			ObservableCollection<AccountOperation> Projected = new ObservableCollection<AccountOperation>();

			// An end date of yesterday projects nothing and the call returns false, even though
			// Rent is dated yesterday.
			Assert.False(PeriodicOperation.ProcessUpcomingPeriodicOperations(Projected, Today.AddDays(-1), true, false));
			Assert.Empty(Projected);
			// Without updating, the stored date stays and the projections are locked; a forecast
			// operation is projected from its first date on or after today, on its own weekday.
			Assert.True(PeriodicOperation.ProcessUpcomingPeriodicOperations(Projected, Today.AddDays(7), false, false));
			// Rent, weekly from -1, gives -1 and 6. Plan, weekly from -28, starts at 0, its first
			// weekly date from today, then 7.
			Assert.Equal("Rent-1 Rent6 Plan0 Plan7", Dates(Projected));
			Assert.All(Projected, Operation => Assert.False(Operation.bDeletable || Operation.bUpdatable));
			Assert.Equal(Today.AddDays(-1), Rent.ProcessingDate);
		}

		[Fact]
		public void RemindsOfTheFlaggedOperationsOnTheApplicationTile()
		{
			Phone.Reset();
			// Dentist, Later and Bill are flagged for reminding and Bus is not. The count of 2
			// leaves out Later, five days away. The pending list gains Bill at +2 but not Bus.
			AccountOperation Dentist = Phone.Operation<AccountOperation>("Dentist", 120, Today.AddDays(1));
			Dentist.Reminder = true;
			AccountOperation Later = Phone.Operation<AccountOperation>("Later", 10, Today.AddDays(5));
			Later.Reminder = true;
			PeriodicOperation Bill = Phone.Operation<PeriodicOperation>("Bill", 30, Today.AddDays(2));
			Bill.Reminder = true;
			PeriodicOperation Bus = Phone.Operation<PeriodicOperation>("Bus", 2, Today.AddDays(1));
			Phone.Lay(Phone.Settings(), new[] { Dentist, Later, Phone.Operation<AccountOperation>("Plain", 10, Today) }, Bill, Bus);

			Phone.Invoke();

			Assert.Equal("Dentist1 Later5 Plain0 Bill2", Dates(ScheduledAgent.ListPendingTransactions));
			ShellTile AppTile = ShellTile.ActiveTiles.First();
			Assert.Equal(2, AppTile.Data.Count);
			Assert.Equal("isostore:/Shared/ShellContent/ReminderOperations.png", AppTile.Data.BackBackgroundImage.OriginalString);
			// The picture shows the first reminded operation, Dentist, as date, description, party
			// and amount on a blue background.
			Assert.Equal("background #FF0000FF\n0 Reminder\n37 \n" + Today.AddDays(1).ToShortDateString() + "\nDentist\nPayee\n$120.00\n", Phone.Picture("ReminderOperations.png"));
		}

		[Fact]
		public void ReminderPictureModes()
		{
			Phone.Reset();
			ScheduledAgent.GlobalSettings = Phone.Settings();
			// Mode 1 lists operations by date (A at -1 before B), two with their amounts, then an
			// ellipsis for the rest. With A dated yesterday, the background is red and the title
			// gains an exclamation mark.
			ScheduledAgent.GlobalSettings.RemindedTransactionTileMode = 1;
			ScheduledAgent.ListOperationsToRemind = new ListBAMObjects<AccountOperation> { Phone.Operation<AccountOperation>("B", 2, Today), Phone.Operation<AccountOperation>("A", 1, Today.AddDays(-1)), Phone.Operation<AccountOperation>("C", 3, Today.AddDays(1)) };

			Phone.OnDispatcher(ScheduledAgent.CreateRemindedOperationsTileBack);
			Assert.Equal("background #FFFF0000\n0 Reminder !\n59 - A\n  $1.00\n\n\n103 - B\n  $2.00\n\n\n150   ...\n", Phone.Picture("ReminderOperations.png"));

			// Mode 2 lists descriptions only, one per line. With A removed, B and C are dated
			// today and tomorrow and the background is blue.
			ScheduledAgent.GlobalSettings.RemindedTransactionTileMode = 2;
			ScheduledAgent.ListOperationsToRemind.RemoveAt(1);
			Phone.OnDispatcher(ScheduledAgent.CreateRemindedOperationsTileBack);
			Assert.Equal("background #FF0000FF\n0 Reminder\n37 - B\n59 - C\n", Phone.Picture("ReminderOperations.png"));
		}

		[Fact]
		public void ShowsTheUpcomingOperationsOnTheMainListTile()
		{
			Phone.Reset();
			BAMSettings Settings = Phone.Settings();
			// With DefferedAsUpcoming on, the pending Hotel at +5 counts as upcoming alongside
			// Rent at +3, giving 2. Taxi, dated today, and the forecast Plan are not counted.
			Settings.DefferedAsUpcoming = true;
			PeriodicOperation Plan = Weekly(Phone.Operation<PeriodicOperation>("Plan", 50, Today));
			Plan.bForecastOperation = true;
			Phone.Lay(Settings, new[] { Phone.Operation<AccountOperation>("Hotel", 100, Today.AddDays(5)), Phone.Operation<AccountOperation>("Taxi", 9, Today) }, Phone.Operation<PeriodicOperation>("Rent", 800, Today.AddDays(3)), Plan);
			// Content 4 is BAMListType.Upcoming.
			ShellTile Upcoming = Phone.Pin(MainListTile(4));

			Phone.Invoke();

			Assert.Equal(2, Upcoming.Data.Count);
			Assert.Equal("isostore:/Shared/ShellContent/TileImgUpcomingOperations.png", Upcoming.Data.BackBackgroundImage.OriginalString);
			// The picture shows the earliest upcoming operation, Rent.
			Assert.Equal("background #FF0000FF\n0 Upcoming\n37 \n" + Today.AddDays(3).ToShortDateString() + "\nRent\nPayee\n$800.00\n", Phone.Picture("TileImgUpcomingOperations.png"));
		}

		[Fact]
		public void UpcomingPictureModes()
		{
			Phone.Reset();
			// Six operations, A to F, all dated today, with amounts 1 to 6.
			AccountOperation[] Operations = "ABCDEF".Select(Letter => Phone.Operation<AccountOperation>(Letter.ToString(), Letter - 'A' + 1, Today)).ToArray();

			// The returned value is the picture's file name, the given name plus .png. Mode 1
			// shows two operations with amounts, then the ellipsis.
			Assert.Equal("Up.png", Phone.OnDispatcher(() => ScheduledAgent.CreateUpcomingOperationsTileBack(1, "Up", Operations.Take(3))));
			Assert.Equal("background #FF0000FF\n0 Upcoming\n59 - A\n  $1.00\n\n\n103 - B\n  $2.00\n\n\n150   ...\n", Phone.Picture("Up.png"));
			// Mode 2 shows five descriptions 22 apart, from 37 to 125, then the ellipsis at 150.
			Assert.Equal("Up.png", Phone.OnDispatcher(() => ScheduledAgent.CreateUpcomingOperationsTileBack(2, "Up", Operations)));
			Assert.Equal("background #FF0000FF\n0 Upcoming\n37 - A\n59 - B\n81 - C\n103 - D\n125 - E\n150   ...\n", Phone.Picture("Up.png"));

			// Under French culture the picture's title is in French.
			CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
			Phone.OnDispatcher(() => ScheduledAgent.CreateUpcomingOperationsTileBack(2, "Up", Operations.Take(1)));
			Assert.Equal("background #FF0000FF\n0 A venir\n37 - A\n", Phone.Picture("Up.png"));

			// Mode 0 with no operations writes no file and returns an empty name.
			Assert.Equal("", Phone.OnDispatcher(() => ScheduledAgent.CreateUpcomingOperationsTileBack(0, "Empty", new AccountOperation[0])));
			Assert.False(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Shared/ShellContent/Empty.png"));
		}

		[Fact]
		public void ShowsTheAccountBalancesOnTheAccountTiles()
		{
			Phone.Reset();
			BAMSettings Settings = Phone.Settings();
			Settings.AccountUpcomingTransactionTileMode = 3;
			AccountOperation Hotel = Phone.Operation<AccountOperation>("Hotel", 100, Today.AddDays(3));
			Hotel.Currency = Phone.Eur();
			Hotel.Currency.SetRate(Phone.Usd(), 1.5);
			Phone.Lay(Settings, new[] { Phone.Operation<AccountOperation>("Groceries", 40, Today.AddDays(-1)), Hotel }, Phone.Operation<PeriodicOperation>("Rent", 300, Today.AddDays(10)));
			// Contents 0 to 3 give successive balances. 1000 is the starting balance; 960 takes
			// off the groceries' 40; 810 takes off the hotel's 100 EUR at rate 1.5, which is 150;
			// 510 takes off the periodic rent of 300.
			ShellTile[] Tiles = Enumerable.Range(0, 4).Select(Content => Phone.Pin(AccountTile(Phone.CheckingId, Content, "Checking"))).ToArray();
			ShellTile Savings = Phone.Pin(AccountTile(Phone.SavingsId, 0, "Savings"));

			Phone.Invoke();

			Assert.Equal(new[] { "$1,000.00", "$960.00", "$810.00", "$510.00" }, Tiles.Select(Tile => Tile.Data.BackContent.Replace("Checking\r\n\r\n", "")));
			Assert.All(Tiles, Tile => Assert.Equal("/TileBkgEmpty.png", Tile.Data.BackBackgroundImage.OriginalString));
			// The Savings tile shows its balance in its own currency's format, with the symbol
			// after the amount.
			Assert.Equal("Savings\r\n\r\n500.00€", Savings.Data.BackContent);
		}

		[Fact]
		public void AccountTilePictures()
		{
			Phone.Reset();
			ScheduledAgent.GlobalSettings = Phone.Settings();
			// Mode 1, with a negative balance at the date and no upcoming operations, gives the
			// tile the warning background. A tile for an unknown account id is left untouched.
			ScheduledAgent.GlobalSettings.AccountUpcomingTransactionTileMode = 1;
			BAMAccount Checking = Phone.Account(Phone.CheckingId, "Checking", Phone.Usd(), 0);
			Checking.BankName = "Bank";
			Checking.BalanceAtSpecificDate = -5;
			Checking.ListUpcomingPeriodicOperations = new List<AccountOperation>();
			BAMAccount.ListAccounts = new ListBAMObjects<BAMAccount> { Checking };
			ShellTile Nothing = Phone.Pin(AccountTile(Phone.CheckingId, 3, "Checking"));
			ShellTile Unknown = Phone.Pin(AccountTile(Guid.NewGuid(), 0, "Unknown"));
			ScheduledAgent.UpdateAccounListTile(Nothing);
			ScheduledAgent.UpdateAccounListTile(Unknown);
			// Pictures are made on the dispatcher queue, so the queue is run before the tiles are
			// checked.
			Deployment.Current.Dispatcher.Run();
			// With the balance left out of tiles, the balance tile's back content is empty. The
			// negative balance still gives that tile the warning background.
			ScheduledAgent.GlobalSettings.bAddBalanceAmountInTiles = false;
			Checking.ListUpcomingPeriodicOperations.Add(Phone.Operation<AccountOperation>("Rent", 800, Today));
			ShellTile Upcoming = Phone.Pin(AccountTile(Phone.CheckingId, 3, "Checking"));
			ShellTile Balance = Phone.Pin(AccountTile(Phone.CheckingId, 0, "Checking"));
			ScheduledAgent.UpdateAccounListTile(Upcoming);
			ScheduledAgent.UpdateAccounListTile(Balance);
			Deployment.Current.Dispatcher.Run();

			Assert.Equal("/TileBkgWarning.png", Nothing.Data.BackBackgroundImage.OriginalString);
			Assert.Null(Unknown.Data.BackBackgroundImage);
			// The upcoming picture is named after the bank and then the account.
			Assert.Equal("isostore:/Shared/ShellContent/Bank - Checking_Upcoming.png", Upcoming.Data.BackBackgroundImage.OriginalString);
			Assert.Contains("\n59 - Rent\n", Phone.Picture("Bank - Checking_Upcoming.png"));
			Assert.Equal("", Balance.Data.BackContent);
			Assert.Equal("/TileBkgWarning.png", Balance.Data.BackBackgroundImage.OriginalString);
		}

		[Fact]
		public void TheBalanceDateComesFromTheLastDateSettingThatIsSet()
		{
			// Only the fixed date is in use at first, and its time of day is dropped from the
			// result.
			BAMSettings Settings = ScheduledAgent.GlobalSettings = new BAMSettings { NextBalanceDateUseDaysInterval = false, NextBalanceDate = new DateTime(2030, 5, 6, 7, 8, 9) };
			BAMAccount Checking = Phone.Account(Phone.CheckingId, "Checking", Phone.Usd(), 0);
			BAMAccount.ListAccounts = new ListBAMObjects<BAMAccount> { Checking };
			ScheduledAgent.ListPendingTransactions = new ListBAMObjects<AccountOperation>();
			ScheduledAgent.ListPeriodicTransactions = new ListBAMObjects<PeriodicOperation>();

			BAMAccount.UpdateBalancesOfAllAccounts();
			Assert.Equal(new DateTime(2030, 5, 6), Checking.EstimatedBalanceDate);
			// Setting a days interval overrides the date: today plus 10.
			Settings.NextBalanceDateUseDaysInterval = true;
			Settings.NextBalanceDaysInterval = 10;
			BAMAccount.UpdateBalancesOfAllAccounts();
			Assert.Equal(Today.AddDays(10), Checking.EstimatedBalanceDate);
			// The day-in-next-month setting overrides both. Day 31 is clamped to the last day of
			// next month.
			Settings.NextBalanceDateUseDayInNextMonth = true;
			Settings.NextBalanceDayInNextMonth = 31;
			BAMAccount.UpdateBalancesOfAllAccounts();
			DateTime NextMonth = Today.AddMonths(1);
			Assert.Equal(new DateTime(NextMonth.Year, NextMonth.Month, DateTime.DaysInMonth(NextMonth.Year, NextMonth.Month)), Checking.EstimatedBalanceDate);
			// With none of them set, the balance date is the current time.
			Settings.NextBalanceDateUseDate = Settings.NextBalanceDateUseDaysInterval = Settings.NextBalanceDateUseDayInNextMonth = false;
			DateTime Before = DateTime.Now;
			BAMAccount.UpdateBalancesOfAllAccounts();
			Assert.InRange(Checking.EstimatedBalanceDate, Before, DateTime.Now);
		}

		[Fact]
		public void BalancesTakeAMissingRateAsOneAndMayShowDeferredOperationsAsUpcoming()
		{
			ScheduledAgent.GlobalSettings = Phone.Settings();
			ScheduledAgent.GlobalSettings.DefferedAsUpcoming = true;
			ScheduledAgent.PhoneCurrentCurrency = Phone.Usd();
			BAMAccount Checking = Phone.Account(Phone.CheckingId, "Checking", Phone.Usd(), 1000);
			BAMAccount.ListAccounts = new ListBAMObjects<BAMAccount> { Checking };
			AccountOperation Taxi = Phone.Operation<AccountOperation>("Taxi", 20, Today);
			// A GBP operation with no rate to USD is counted at rate 1, and that rate is stored on
			// its currency.
			Taxi.Currency = new Currency("GBP", "Pound", "£");
			ScheduledAgent.ListPendingTransactions = new ListBAMObjects<AccountOperation> { Taxi, Phone.Operation<AccountOperation>("Hotel", 100, Today.AddDays(3)), Phone.Operation<AccountOperation>("Far", 50, Today.AddDays(60)) };
			ScheduledAgent.ListPeriodicTransactions = new ListBAMObjects<PeriodicOperation> { Phone.Operation<PeriodicOperation>("Rent", 300, Today.AddDays(10)) };

			BAMAccount.UpdateBalancesOfAllAccounts();

			Assert.Equal(1, Taxi.Currency.Rates["USD"]);
			// Traced: immediate is 1000 - 20 = 980. Deferred is 980 - 100 - 50 = 830. At the
			// balance date it is 980 - 100 - 300 = 580, with Far, at +60, not counted.
			Assert.Equal(new[] { 980.0, 830, 580 }, new[] { Checking.ImmediateBalance, Checking.DeferredBalance, Checking.BalanceAtSpecificDate });
			// The account's upcoming list holds the periodic Rent, then the deferred Hotel, which
			// appears because DefferedAsUpcoming is on.
			Assert.Equal("Rent10 Hotel3", Dates(Checking.ListUpcomingPeriodicOperations));
			// Projecting operations for the balances leaves the periodic operation's stored date
			// where it was.
			Assert.Equal(Today.AddDays(10), ScheduledAgent.ListPeriodicTransactions[0].ProcessingDate);
		}

		[Fact]
		public void UpdatesTheOtherTilesAndRemovesUnusedTilePictures()
		{
			Phone.Reset();
			Phone.Lay(Phone.Settings(), new[] { Phone.Operation<AccountOperation>("Groceries", 40, Today), Phone.Operation<AccountOperation>("Hotel", 100, Today.AddDays(3)) }, Phone.Operation<PeriodicOperation>("Rent", 300, Today.AddDays(10)));
			IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication();
			Store.CreateFile("Shared/ShellContent/TileImgOld.png").Dispose();
			Store.CreateFile("Shared/ShellContent/TileImgFilter.png").Dispose();
			// The new-transaction page tile gets the pending count, 2.
			ShellTile NewTransaction = Phone.Pin("/NewTransactionPage.xaml?TileType=Page&TargetPage=NewTransactionPage");
			// Contents 1, 2 and 3 count the accounts, pending operations and periodic operations,
			// giving 2, 2 and 1. Content 9 names no list and gets no count.
			ShellTile[] Lists = new[] { 1, 2, 3, 9 }.Select(Content => Phone.Pin(MainListTile(Content))).ToArray();
			ShellTile Filter = Phone.Pin("/MainPage.xaml?TileType=Filter&TileId=1&Image=TileImgFilter.png");

			Phone.Invoke();

			Assert.Equal(2, NewTransaction.Data.Count);
			Assert.Equal(new int?[] { 2, 2, 1, null }, Lists.Select(Tile => Tile.Data.Count));
			// The filter tile is left untouched.
			Assert.Null(Filter.Data.Count ?? (object)Filter.Data.BackBackgroundImage);
			// Pictures under ShellContent that no pinned tile names are deleted. TileImgFilter.png
			// is kept because the filter tile's URI names it.
			Assert.False(Store.FileExists("Shared/ShellContent/TileImgOld.png"));
			Assert.True(Store.FileExists("Shared/ShellContent/TileImgFilter.png"));
		}
	}
}
