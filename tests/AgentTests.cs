using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Xunit;

namespace BAMAgent.Tests
{
	public class AgentTests
	{
		[Fact]
		public void RunsTheDailyPassOnceADayAndCompletesEitherWay()
		{
			Phone.Reset();
			Phone.Lay(Phone.Settings(), new AccountOperation[0]);
			ScheduledAgent.bAllBAMDataLoaded = false;

			Assert.True(Phone.Invoke().IsCompleted);
			Assert.True(ScheduledAgent.bAllBAMDataLoaded);
			Assert.Equal(Phone.Today, IsolatedStorageSettings.ApplicationSettings["LastAgentProcessingDate"]);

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
			Phone.Lay(Settings, new[] { Phone.Operation<AccountOperation>("Rent", 800, Phone.Today) }, Phone.Operation<PeriodicOperation>("Phone bill", 30, Phone.Today.AddDays(5)));
			// Without its keys file the pending list is rebuilt from the folder's file names; without
			// its folder the periodic list is read from the store root.
			IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication();
			Store.DeleteFile(Path.Combine(ScheduledAgent.FolderTransactionsFile, "Transactions_Keys.BIN"));
			Store.MoveFile(Path.Combine(ScheduledAgent.FolderPeriodicTransactionsFile, "PeriodicTransactions.BIN"), "PeriodicTransactions.BIN");
			Store.DeleteDirectory(ScheduledAgent.FolderPeriodicTransactionsFile);

			ScheduledAgent.InvokeBAMAgentTask();

			Assert.Equal(12, ScheduledAgent.GlobalSettings.UpcomingOperationsMaxDelay);
			Assert.Equal(new[] { "Checking", "Savings" }, BAMAccount.ListAccounts.Select(Account => Account.Name));
			Assert.Equal("Rent", Assert.Single(ScheduledAgent.ListPendingTransactions)._Description);
			Assert.Equal("Phone bill", Assert.Single(ScheduledAgent.ListPeriodicTransactions)._Description);
			Assert.Equal(new[] { "USD", "EUR" }, Currency.ListCurrencies.Select(Item => Item.Code));
			Assert.Equal(12, Report.UpcomingOperations.SearchMaxDelay);
		}
	}
}
