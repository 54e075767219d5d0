/*
 * Exercises the model classes the agent shares with the phone app, without running the agent. It
 * covers report filtering and statistics, building and copying operations, lookups and copies of
 * currencies, parties, budgets, posts and payment types, and the XML round trip of currency rates.
 * Setup fills the static lists and settings the model reads, so each test that needs them calls
 * Setup first. Found is the common path for reports: it chooses a source, processes the report,
 * and returns the descriptions found, in order.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace BAMAgent.Tests
{
	public class ModelTests
	{
		static readonly DateTime Today = Phone.Today;

		/// <summary>
		/// What the phone app has loaded before it calls the model: settings, the phone's currency,
		/// budgets (the first one standing for "not defined"), two accounts and empty lists.
		/// </summary>
		static void Setup()
		{
			// Amounts are compared as en-US text such as $12.50, and another test leaves the
			// culture French, so it is set here.
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			ScheduledAgent.GlobalSettings = Phone.Settings();
			ScheduledAgent.PhoneCurrentCurrency = Phone.Usd();
			Budget.ListBudgets = new ListBAMObjects<Budget> { new Budget(ScheduledAgent.NOTDEFINED, true, 0, 1), new Budget("Home", true, 500, 1) };
			BAMAccount.ListAccounts = new ListBAMObjects<BAMAccount> { Phone.Account(Phone.CheckingId, "Checking", Phone.Usd(), 1000), Phone.Account(Phone.SavingsId, "Savings", Phone.Eur(), 500) };
			ScheduledAgent.ListPendingTransactions = new ListBAMObjects<AccountOperation>();
			ScheduledAgent.ListPeriodicTransactions = new ListBAMObjects<PeriodicOperation>();
		}

		/// <summary>
		/// Builds an operation dated the given number of days from Today.
		/// </summary>
		static AccountOperation Operation(string description, double amount, int days)
		{
			return Phone.Operation<AccountOperation>(description, amount, Today.AddDays(days));
		}

		/// <summary>
		/// Processes the report, over the pending operations when it names no other source.
		/// </summary>
		static string Found(Report report)
		{
			// Adds pending operations as the source only when none of the four other sources is
			// chosen, so a report that names a source keeps its choice.
			report.FilterOnPendingOperations |= !(report.FilterOnForthcomingOperations || report.FilterOnEstimatedOperations || report.FilterOnPeriodicImputed || report.FilterOnPeriodicEstimated);
			report.Process();
			return string.Join(" ", report.QueryResult.Select(Operation => Operation._Description));
		}

		[Fact]
		public void ProcessesACustomReportWithItsStatistics()
		{
			Setup();
			// Traced in USD: Salary adds 2000 and Rent takes off 800. Hotel, 100 EUR at 1.5, takes
			// off 150. Taxi, 10 GBP with no rate, takes off 10 at rate 1. The total is 1040, and
			// the average over four is 260. Old, forty days back, and the forecast Guess are not
			// found.
			AccountOperation Salary = Operation("Salary", 2000, -1);
			Salary.IsPayment = false;
			AccountOperation Hotel = Operation("Hotel", 100, -1);
			Hotel.Currency = Phone.Eur();
			Hotel.Currency.SetRate(Phone.Usd(), 1.5);
			AccountOperation Taxi = Operation("Taxi", 10, -1);
			Taxi.Currency = new Currency("GBP", "Pound", "£");
			AccountOperation Guess = Operation("Guess", 5, -1);
			Guess.bForecastOperation = true;
			ScheduledAgent.ListPendingTransactions = new ListBAMObjects<AccountOperation> { Operation("Rent", 800, -2), Salary, Hotel, Taxi, Operation("Old", 50, -40), Guess };
			Report Custom = new Report { FilterOnMinDateNone = false, TotalCurrency = Phone.Usd() };
			Report.CustomFilters = new ListBAMObjects<Report> { Custom };

			Assert.Equal("Rent Salary Hotel Taxi", Found(Custom));
			// The smallest expense is the one nearest zero, -10, and the largest is -800. The
			// single income is both the minimum and the maximum.
			Assert.Equal(new[] { 1040.0, 260, -10, -800, 2000, 2000 }, new[] { Custom._TotalAmount, Custom.Average, Custom.MinExpense, Custom.MaxExpense, Custom.MinIncome, Custom.MaxIncome });
			Assert.Equal(1, Taxi.Currency.Rates["USD"]);
			// Processing a report that finds operations marks it as needing saving; ReportFilters
			// shows one that finds nothing left unmarked.
			Assert.True(Custom.bNeedToSave);
			// Lookupid finds the report in Report.CustomFilters by idkey and gives null for an
			// unknown key.
			Assert.Same(Custom, Report.Lookupid(Custom.idkey));
			Assert.Null(Report.Lookupid(Guid.NewGuid()));
		}

		[Fact]
		public void ReportSources()
		{
			Setup();
			ScheduledAgent.GlobalSettings.DefferedAsUpcoming = true;
			PeriodicOperation Plan = Phone.Operation<PeriodicOperation>("Plan", 50, Today);
			Plan.PeriodicityType = (int)OperationPeriodicity.Weekly;
			Plan.bForecastOperation = true;
			ScheduledAgent.ListPeriodicTransactions = new ListBAMObjects<PeriodicOperation> { Phone.Operation<PeriodicOperation>("Rent", 800, Today.AddDays(3)), Plan };
			AccountOperation Guess = Operation("Guess", 5, 1);
			Guess.bForecastOperation = true;
			ScheduledAgent.ListPendingTransactions = new ListBAMObjects<AccountOperation> { Operation("Paid", 9, -1), Operation("Hotel", 100, 5), Guess };

			// Forthcoming finds the future operations, the periodic Rent, then Hotel and the
			// forecast Guess; Paid, dated yesterday, is not found.
			Assert.Equal("Rent Hotel Guess", Found(new Report { FilterOnForthcomingOperations = true }));
			// Estimated finds only forecast operations: Guess, and the weekly Plan projected five
			// times within the report's default delay.
			Assert.Equal("Guess Plan Plan Plan Plan Plan", Found(new Report { FilterOnEstimatedOperations = true }));
			// Imputed periodic finds only Rent, which is not a forecast.
			Assert.Equal("Rent", Found(new Report { FilterOnPeriodicImputed = true }));
			// With SearchMaxDelay 0, Plan appears only once beside Rent.
			Assert.Equal("Rent Plan", Found(new Report { FilterOnPeriodicImputed = true, FilterOnPeriodicEstimated = true, SearchMaxDelay = 0 }));
			// The frequency filter keeps only Plan, the weekly one; Rent keeps the default monthly
			// periodicity.
			Assert.Equal("Plan", Found(new Report { FilterOnPeriodicImputed = true, FilterOnPeriodicEstimated = true, FilterOnFreqType = true, FilterPeriodicityType = (int)OperationPeriodicity.Weekly }));
		}

		[Fact]
		public void ReportFilters()
		{
			Setup();
			AccountOperation Rent = Operation("Rent", 800, -1);
			Rent._Post = new Post { ID = "HOUSING", Name = "Housing" };
			Rent.BudgetID = "HOME";
			// Renaming Rent's party leaves Salary as the only operation whose party is named
			// Payee.
			Rent._Party.Name = "Landlord";
			Rent.Comment = "monthly";
			Rent._CreationDate = Today.AddDays(-10);
			AccountOperation Salary = Operation("Salary", 2000, -1);
			Salary.IsPayment = false;
			Salary._Post = new Post { ID = "INCOME", Name = "Income" };
			Salary._CreationDate = Today.AddDays(-1);
			Salary.Paymenttype = new PaymentType("Card", false, true, Phone.SavingsId, "Savings");
			ScheduledAgent.ListPendingTransactions = new ListBAMObjects<AccountOperation> { Rent, Salary };

			Assert.Equal("Rent", Found(new Report { FilterOnPost = true, FilterPost = Rent._Post }));
			// The budget filter takes a name, and "Home" matches Rent's BudgetID HOME.
			Assert.Equal("Rent", Found(new Report { FilterOnBudget = true, FilterBudgetName = "Home" }));
			Assert.Equal("Salary", Found(new Report { FilterOnParty = true, FilterPartyName = "Payee" }));
			// The description and comment filters ignore case.
			Assert.Equal("Rent", Found(new Report { FilterOnDescription = true, FilterDescription = "rent" }));
			Assert.Equal("Rent", Found(new Report { FilterOnComment = true, FilterComment = "MONTHLY" }));
			Assert.Equal("Salary", Found(new Report { FilterOnPaymentType = true, FilterPaymentType = Salary.Paymenttype }));
			// The account filter matches through the payment type's account, which is Savings for
			// Salary.
			Assert.Equal("Salary", Found(new Report { FilterOnAccount = true, FilterAccountid = Phone.SavingsId }));
			Assert.Equal("Salary", Found(new Report { FilterOnPayments = false }));
			Assert.Equal("Rent", Found(new Report { FilterOnDeposits = false }));
			// With Rent at 800 and Salary at 2000, a minimum of 1000 keeps Salary, a maximum of
			// 1500 keeps Rent, and both together keep nothing.
			Assert.Equal("Salary", Found(new Report { FilterOnMinAmount = true, FilterMinAmount = 1000 }));
			Assert.Equal("", Found(new Report { FilterOnMinAmount = true, FilterMinAmount = 1000, FilterOnMaxAmount = true, FilterMaxAmount = 1500 }));
			Assert.Equal("Rent", Found(new Report { FilterOnMaxAmount = true, FilterMaxAmount = 1500 }));
			// bUseCreationDateToFilter does not change the amount filters. It switches the date
			// filters from the processing date, -1 for both operations, to the creation date, -10
			// for Rent and -1 for Salary.
			Assert.Equal("Rent", Found(new Report { FilterOnMaxAmount = true, FilterMaxAmount = 1500, bUseCreationDateToFilter = true }));
			Assert.Equal("Rent Salary", Found(new Report { FilterOnMinDateNone = false, FilterOnMinDateDate = true, SearchMinDate = Today.AddDays(-5) }));
			Assert.Equal("Salary", Found(new Report { FilterOnMinDateNone = false, FilterOnMinDateDate = true, SearchMinDate = Today.AddDays(-5), bUseCreationDateToFilter = true }));
			// A maximum date of -2 keeps nothing by processing date, but keeps Rent by creation
			// date.
			Assert.Equal("", Found(new Report { FilterMaxDateDate = true, SearchMaxDate = Today.AddDays(-2) }));
			Assert.Equal("Rent", Found(new Report { FilterMaxDateDate = true, SearchMaxDate = Today.AddDays(-2), bUseCreationDateToFilter = true }));

			// Leaving out both payments and deposits finds nothing. The statistics stay 0 and the
			// report is not marked for saving.
			Report None = new Report { FilterOnPayments = false, FilterOnDeposits = false };
			Assert.Equal("", Found(None));
			Assert.Equal(new[] { 0.0, 0, 0, 0 }, new[] { None._TotalAmount, None.Average, None.MinExpense, None.MinIncome });
			Assert.False(None.bNeedToSave);
		}

		[Fact]
		public void BuildsAndCopiesOperations()
		{
			Setup();
			// Delayed sets 3 days after creation and no day in the next month, which gives
			// Today+3. NextMonth uses day 31 of the next month, clamped to that month's last day.
			PaymentType Delayed = new PaymentType("Card", false, true, false, 3, 15, Phone.CheckingId, "Checking");
			PaymentType NextMonth = new PaymentType("Deferred", false, true, true, 0, 31, Phone.CheckingId, "Checking");
			// With no description, the caption is the post's name, and "Unknown" when there is no
			// post.
			AccountOperation Rent = new AccountOperation(true, "", "note", 12.5, Phone.Usd(), new Post { ID = "HOUSING", Name = "Housing", TargetBudgetID = "HOME" }, Delayed, false) { Reminder = true };
			Assert.Equal(Today.AddDays(3), Rent.ProcessingDate);
			Assert.Equal("Housing", Rent.ListItemCaption);
			Assert.Equal("Unknown", new AccountOperation(true, "", null, 5, Phone.Usd(), null, Delayed, false).ListItemCaption);
			Assert.Equal("$12.50", Rent.FormatedAmount);
			Assert.Equal("Home", Rent.TargetBudget.Name);
			// With payee titles on, the caption is the party's name, which is "Unknown" here
			// because no payee was given.
			ScheduledAgent.GlobalSettings.UsePayeeAsOperationTitle = true;
			Assert.Equal("Unknown", Rent.ListItemCaption);

			// A budget id with no matching budget resolves to the first, not-defined budget. A
			// null comment becomes empty.
			AccountOperation Hotel = new AccountOperation(true, "Hotel", null, 100, Phone.Eur(), null, NextMonth, false) { BudgetID = "GONE" };
			DateTime Month = Today.AddMonths(1);
			Assert.Equal(new DateTime(Month.Year, Month.Month, DateTime.DaysInMonth(Month.Year, Month.Month)), Hotel.ProcessingDate);
			Assert.Equal("Hotel", Hotel.ListItemCaption);
			Assert.Equal("", Hotel.Comment);
			Assert.Equal("100.00€", Hotel.FormatedAmount);
			Assert.Same(Budget.ListBudgets[0], Hotel.TargetBudget);

			// The copy gets a new id but keeps the date and the reminder; the party object is
			// shared with the original.
			AccountOperation RentCopy = Rent.Copy();
			Assert.NotEqual(Rent.id, RentCopy.id);
			Assert.Equal(Rent.ProcessingDate, RentCopy.ProcessingDate);
			Assert.True(RentCopy.Reminder);
			Assert.Same(Rent._Party, RentCopy._Party);

			// The expected first date is Today+3 moved on by one month.
			PeriodicOperation Bill = new PeriodicOperation(true, "Bill", "", 30, Phone.Usd(), null, Delayed, false, (int)OperationPeriodicity.Weekly, 2) { bTransfertToPendingList = false, bPeriodicyEndDate = true, PeriodicyEndDate = Today, Reminder = true, LocationLatitude = 1, LocationLongitude = 2 };
			Assert.Equal(Today.AddDays(3).AddMonths(1), Bill.ProcessingDate);
			PeriodicOperation BillCopy = Bill.Copy();
			Assert.Equal(Bill.ProcessingDate, BillCopy.ProcessingDate);
			Assert.Equal(new[] { (int)OperationPeriodicity.Weekly, 2 }, new[] { BillCopy.PeriodicityType, BillCopy.PeriodicityFrequence });
			Assert.Equal(new object[] { false, true, Today, true, 1.0, 2.0 }, new object[] { BillCopy.bTransfertToPendingList, BillCopy.bPeriodicyEndDate, BillCopy.PeriodicyEndDate, BillCopy.Reminder, BillCopy.LocationLatitude, BillCopy.LocationLongitude });
			// Unlike the AccountOperation copy, the periodic copy gets its own party object.
			Assert.NotSame(Bill._Party, BillCopy._Party);

			// AddInPendingList appends this very instance to
			// ScheduledAgent.ListPendingTransactions.
			Rent.AddInPendingList();
			Assert.Same(Rent, Assert.Single(ScheduledAgent.ListPendingTransactions));
		}

		[Fact]
		public void LooksUpAndCopiesCurrenciesAndPayees()
		{
			Setup();
			Currency Eur = Phone.Eur();
			Currency.ListCurrencies = new ListBAMObjects<Currency> { Phone.Usd(), Eur };
			// Lookup matches by code and returns the listed instance. A currency that isn't listed
			// gets itself back.
			Assert.Same(Eur, Currency.Lookup(new Currency("EUR", "", "")));
			// Codes are trimmed and upper-cased.
			Currency Pound = new Currency("gbp ", "Pound", "£");
			Assert.Equal("GBP", Pound.ID);
			Assert.Same(Pound, Currency.Lookup(Pound));
			// GetRate gives 0 when no rate is set, and a copy keeps the rates that are set.
			Assert.Equal(0, Eur.GetRate(Phone.Usd(), false));
			Eur.SetRate(Phone.Usd(), 1.1);
			Assert.Equal(1.1, Eur.GetRate(Phone.Usd(), false));
			Currency EurCopy = Eur.Copy();
			Assert.Equal("EUR", EurCopy.ID);
			Assert.Equal(1.1, EurCopy.GetRate(Phone.Usd(), false));
			// AllCurrencies is a two-column table, with the code in column 0 and the name in
			// column 1.
			Assert.Equal("NGN", Currency.AllCurrencies[Enumerable.Range(0, Currency.AllCurrencies.GetLength(0)).Single(Row => Currency.AllCurrencies[Row, 1] == "Nigerian Naira"), 0]);

			Party.ListParties = new ListBAMObjects<Party>();
			// Lookup with true creates and lists a missing party. Lookups ignore case and spaces,
			// and with false a missing name gives null.
			Party Bob = Party.Lookup("Bob Smith", true);
			Assert.Same(Bob, Party.Lookup("bobsmith", false));
			Assert.Null(Party.Lookup("Alice", false));
			Assert.Same(Bob, Assert.Single(Party.ListParties));
			Assert.Same(Bob, Party.LookupByidkey(Bob.idkey));
			Assert.Null(Party.LookupByidkey(Guid.NewGuid()));
			Bob.Category = "Family";
			Bob.bDeletable = false;
			// A copy keeps the ID, category and flags, takes the phone's currency, and gets a new
			// idkey.
			Party BobCopy = Bob.Copy();
			Assert.Equal(new object[] { "BOB SMITH", "Family", false, "USD" }, new object[] { BobCopy.ID, BobCopy.Category, BobCopy.bDeletable, BobCopy.CurrencyRef.Code });
			Assert.NotEqual(Bob.idkey, BobCopy.idkey);
		}

		[Fact]
		public void LooksUpAndCopiesBudgetsAndPosts()
		{
			Setup();
			Budget Home = Budget.ListBudgets[1];
			// Create returns the existing budget with the same name, regardless of case and
			// surrounding spaces, without changing it, so its amount stays 500. A new name is
			// appended to the list.
			Assert.Same(Home, Budget.Create("HOME ", false, 9, 2));
			Assert.Equal(500, Home.AllocatedAmount);
			Budget Car = Budget.Create("Car", true, 90, 1);
			Assert.Same(Car, Budget.ListBudgets[2]);
			Assert.Same(Home, Budget.Lookup(" home", false));
			// With true, Lookup and LookupID fall back to the first, not-defined budget; with
			// false they return null.
			Assert.Same(Budget.ListBudgets[0], Budget.Lookup("Boat", true));
			Assert.Null(Budget.Lookup("Boat", false));
			Assert.Same(Car, Budget.LookupID("CAR", false));
			Assert.Same(Budget.ListBudgets[0], Budget.LookupID("BOAT", true));
			Assert.Null(Budget.LookupID("BOAT", false));
			Assert.Same(Car, Budget.LookupByidkey(Car.idkey));
			Assert.Null(Budget.LookupByidkey(Guid.NewGuid()));
			// A copy shares the currency object and gets a new idkey.
			Budget CarCopy = Car.Copy();
			Assert.Equal("CAR", CarCopy.ID);
			Assert.Same(Car.Currency, CarCopy.Currency);
			Assert.NotEqual(Car.idkey, CarCopy.idkey);

			// Post ids and budget ids are upper-cased and the currency is the phone's. An empty
			// budget id becomes NOTDEFINED.
			Post Housing = new Post("Housing", "rent", true, "home", "");
			Assert.Equal(new[] { "HOUSING", "HOME", "USD" }, new[] { Housing.ID, Housing.TargetBudgetID, Housing.CurrencyRef.Code });
			Post HousingCopy = Housing.Copy();
			Assert.Equal(new[] { "HOUSING", "HOME", "rent" }, new[] { HousingCopy.ID, HousingCopy.TargetBudgetID, HousingCopy.Comment });
			Assert.Equal(ScheduledAgent.NOTDEFINED, new Post("Misc", "", true, "", "").TargetBudgetID);
		}

		[Fact]
		public void PaymentTypesAccountsAndTheAgentsHelpers()
		{
			Setup();
			PaymentType Card = new PaymentType("Card ", false, false, true, 2, 5, Phone.SavingsId, "Savings");
			// A payment type's ID is its account id followed by its trimmed name, all upper-cased.
			// Its copy keeps the delay settings and the updatable flag.
			Assert.Equal((Phone.SavingsId + "CARD").ToUpper(), Card.ID);
			Assert.False(Card.bUpdatable);
			PaymentType CardCopy = Card.Copy();
			Assert.Equal(new object[] { Card.ID, 2.0, true, 5.0, false }, new object[] { CardCopy.ID, CardCopy.DaysAfterCreation, CardCopy.UseDayInNextMonth, CardCopy.DayInNextMonth, CardCopy.bUpdatable });
			// Account resolves AccountID against BAMAccount.ListAccounts, and LookUpAccount
			// returns null for an unknown id.
			Assert.Same(BAMAccount.ListAccounts[1], Card.Account);
			Assert.Null(BAMAccount.LookUpAccount(Guid.NewGuid(), true));

			// The default payment type carries the Savings account's id but is a separate instance
			// from the one in that account's list.
			PaymentType Default = ScheduledAgent.GetDefaultPaymentType();
			Assert.Equal(Phone.SavingsId, Default.AccountID);
			Assert.NotSame(BAMAccount.ListAccounts[1].ListPaymentTypes[0], Default);

			// Calling twice checks that existing folders are accepted; the path mixes both
			// separators, as the agent's folder names do.
			ScheduledAgent.CreateFoldersIfNeeded("BAMDATA\\Reports/2026");
			ScheduledAgent.CreateFoldersIfNeeded("BAMDATA\\Reports/2026");
			Assert.True(IsolatedStorageFile.GetUserStoreForApplication().DirectoryExists("BAMDATA\\Reports/2026"));
		}

		[Fact]
		public void CurrencyRatesAreWrittenAndReadBackAsXml()
		{
			Currency Eur = Phone.Eur();
			// Two rates give the dictionary more than one entry to write; Checking's USD has none.
			Eur.SetRate(Phone.Usd(), 1.1);
			Eur.SetRate(new Currency("GBP", "Pound", "£"), 0.85);
			ListBAMObjects<BAMAccount> Accounts = new ListBAMObjects<BAMAccount> { Phone.Account(Phone.SavingsId, "Savings", Eur, 500), Phone.Account(Phone.CheckingId, "Checking", Phone.Usd(), 1000) };
			XmlSerializer Serializer = new XmlSerializer(typeof(ListBAMObjects<BAMAccount>));
			StringWriter Writer = new StringWriter();
			Serializer.Serialize(Writer, Accounts);

			ListBAMObjects<BAMAccount> Read = (ListBAMObjects<BAMAccount>)Serializer.Deserialize(new StringReader(Writer.ToString()));

			// The rates come back equal after writing and reading the XML.
			Assert.Equal(Eur.Rates, Read[0].Currency.Rates);
			Assert.Empty(Read[1].Currency.Rates);
			// What follows an empty dictionary is still read.
			Assert.Equal(Phone.CheckingId, Read[1].id);
		}
	}
}
