/*
 * Defines a saved report: filter settings over account operations, plus the totals computed from
 * the operations that match. Process builds a candidate list from periodic templates, pending
 * operations and generated upcoming operations, then filters it by a date window, amounts and
 * field matches. It stores the matches in QueryResult and calls UpdateStastitics to recompute the
 * total, average and extremes in TotalCurrency. Static members hold the custom filter list, a
 * built-in upcoming-operations filter built from global settings, and a lookup by idkey. The
 * statistics and the Calculated dates only have meaning after Process has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;

namespace BAMAgent
{
    public class Report : ListItemClass
    {
        /// <summary>
        /// Stamped from ScheduledAgent.Version when the instance is created, and serialized with
        /// the other public fields.
        /// </summary>
        public string Version = ScheduledAgent.Version;
        public bool CustomFilter = true;
        public string Type;
        public string NameValue = "";
        /// <summary>
        /// NameValue is the serialized backing field; this property is excluded from XML and raises
        /// a change notification only when the value actually differs.
        /// </summary>
        [XmlIgnore]
        [DoNotSerialize]
        public string Name { get { return NameValue; } set { if (value != NameValue) { NameValue = value; NotifyPropertyChanged("Name"); } } }
        public string Comment = "";
        public Currency TotalCurrency;
        /// <summary>
        /// Signed total: deposits add and payments subtract, after conversion to TotalCurrency.
        /// </summary>
        public double _TotalAmount;
        public double Average;
        public double MinExpense;
        public double MaxExpense;
        public double MinIncome;
        public double MaxIncome;
        public bool bCreatePivotItem;
        //
        // filter params
        //
        public bool WasProceeded;
        // NEW : more filter combinations
        public bool bUseCreationDateToFilter;
        /// <summary>
        /// Lower date bound: FilterOnMinDateNone disables it, FilterOnMinDateDate uses
        /// SearchMinDate, and otherwise Process uses today minus SearchMinDelay days.
        /// </summary>
        public bool FilterOnMinDateDate;
        public bool FilterOnMinDateNone = true;
        public bool FilterOnMinDateDelay;
        public DateTime SearchMinDate = DateTime.Now.Subtract(TimeSpan.FromDays(30));
        public double SearchMinDelay = 30;
        /// <summary>
        /// Upper date bound: FilterMaxDateDate uses SearchMaxDate; otherwise Process uses today
        /// plus SearchMaxDelay days, so the default of 30 gives an end date 30 days ahead.
        /// </summary>
        public bool FilterMaxDateDate;
        public bool FilterMaxDateDelay = true;
        public DateTime SearchMaxDate = DateTime.Now;
        public double SearchMaxDelay = 30;
        /// <summary>
        /// These flags choose which sources Process adds to the candidate list; several can be
        /// combined.
        /// </summary>
        public bool FilterOnPendingOperations;      // second step
        public bool FilterOnForthcomingOperations;
        public bool FilterOnEstimatedOperations;
        public bool FilterOnAccountOperations;
        public bool FilterOnArchives;
        public bool FilterOnAccount;
        public Guid FilterAccountid;                // guid
        public bool FilterOnPeriodicImputed;        // depending of pending
        public bool FilterOnPeriodicEstimated;
        /// <summary>
        /// Periodicity type and frequency are compared against each periodic operation only when
        /// FilterOnFreqType is set.
        /// </summary>
        public int FilterPeriodicityType = (int)OperationPeriodicity.Monthly;
        public int FilterPeriodicityFreq = 1;
        public bool FilterOnFreqType;
        public bool FilterOnPost;
        public Post FilterPost;
        public bool FilterOnBudget;
        public string FilterBudgetName;
        public bool FilterOnParty;
        public Party FilterParty;
        public string FilterPartyName;
        public bool FilterOnDescription;
        public string FilterDescription = "";
        public bool FilterOnComment;
        public string FilterComment = "";
        /// <summary>
        /// Both default to true, so payments and deposits pass unless one side is switched off.
        /// </summary>
        public bool FilterOnPayments = true;    // local second step
        public bool FilterOnDeposits = true;
        public bool FilterOnPaymentType;
        public PaymentType FilterPaymentType;
        public bool FilterOnMinAmount;
        public double FilterMinAmount;
        public bool FilterOnMaxAmount;
        /// <summary>
        /// Applied only when FilterOnMaxAmount is set.
        /// </summary>
        public double FilterMaxAmount = 99999999;
        /// <summary>
        /// When this is non-null, Process does not set bNeedToSave after the total changes.
        /// </summary>
        [XmlIgnore]
        [DoNotSerialize]
        public ListItemClass Source;
        /// <summary>
        /// Holds the matches from the last Process run; it is not serialized, and Process renames
        /// its file base from the report name.
        /// </summary>
        [XmlIgnore]
        [DoNotSerialize]
        public ListBAMObjects<AccountOperation> QueryResult = new ListBAMObjects<AccountOperation>(ScheduledAgent.FolderReportsFile, "", true);
        
        public Report()
        {
            // Created here so that UpdateStastitics can read TotalCurrency.Code without a null
            // check.
            TotalCurrency = new Currency("", "", "");
        }
 
        /// <summary>
        /// Both dates are recomputed at the start of each Process call and are not serialized.
        /// </summary>
        [XmlIgnore]
        [DoNotSerialize]
        public DateTime CalculatedMinDate;
        [DoNotSerialize]
        [XmlIgnore]
        public DateTime CalculatedEndDate;

        /// <summary>
        /// Recomputes every statistic from QueryResult alone, so it reflects whatever Process last
        /// stored there.
        /// </summary>
        public void UpdateStastitics()
        {
            _TotalAmount = 0;
            // Minimums start at double.MaxValue so the first amount of each kind replaces them; if
            // no operation of that kind exists they are reset to 0 at the end.
            MinExpense = double.MaxValue;
            MaxExpense = 0;
            MinIncome = double.MaxValue;
            MaxIncome = 0;
            double amount;
            double crossrate;
            foreach (AccountOperation ao in QueryResult)
            {
                amount = ao._Amount;
                if (ao.Currency.Code != TotalCurrency.Code)
                {
                    // A rate of 0 means no known rate; 1 is stored on the currency so the amount
                    // stays unconverted and later calls find a rate. For example, 100 at a rate of
                    // 0.9 adds 90.
                    crossrate = ao.Currency.GetRate(TotalCurrency, false);
                    if (crossrate == 0)
                    {
                        ao.Currency.SetRate(TotalCurrency,  crossrate  = 1.0F);
                    }
                    amount *= crossrate;
                }

                _TotalAmount += (ao.IsPayment ? -amount : amount);
                if (ao.IsPayment)
                {
                    // Expense extremes are kept as negative values, and Math.Abs recovers the
                    // magnitude. Payments of 50 then 20 leave MinExpense at -20 and MaxExpense at
                    // -50.
                    MinExpense = -Math.Min(Math.Abs(MinExpense), amount);
                    MaxExpense = -Math.Max(Math.Abs(MaxExpense), amount);
                }
                else
                {
                    MinIncome = Math.Min(MinIncome, amount);
                    MaxIncome = Math.Max(MaxIncome, amount);
                }
            }
            // The signed total is divided by the count of all operations: a deposit of 100 and a
            // payment of 40 give a total of 60 and an average of 30.
            Average = QueryResult.Count > 0 ? _TotalAmount / QueryResult.Count : 0;
            if (MinIncome == double.MaxValue)
                MinIncome = 0;
            if (MinExpense == double.MaxValue)
                MinExpense = 0;
        }


        public virtual void Process()
        {
            // With the delay mode and SearchMinDelay of 30, the bound is midnight 30 days ago;
            // .Date drops the time on both bounds.
            CalculatedMinDate = (FilterOnMinDateDate ? SearchMinDate.Date : DateTime.Now.Subtract(TimeSpan.FromDays(SearchMinDelay)).Date);
            CalculatedEndDate = (FilterMaxDateDate ? SearchMaxDate.Date : DateTime.Now.AddDays(SearchMaxDelay).Date);
            ObservableCollection<AccountOperation> UpcomingOperations = new ObservableCollection<AccountOperation>();
            // Generates upcoming occurrences of periodic operations up to the end date; the
            // forthcoming and estimated filters read them.
            PeriodicOperation.ProcessUpcomingPeriodicOperations(UpcomingOperations, CalculatedEndDate, false, false);
            List<AccountOperation> FullList = new List<AccountOperation>();

            if (FilterOnPeriodicImputed || FilterOnPeriodicEstimated)
            {
                // The periodic templates themselves are added as candidates, split by their
                // forecast flag.
                foreach (PeriodicOperation periodic in ScheduledAgent.ListPeriodicTransactions)
                {
                    if (!FilterOnFreqType || (periodic.PeriodicityFrequence == FilterPeriodicityFreq && periodic.PeriodicityType == FilterPeriodicityType))
                    {
                        if (FilterOnPeriodicImputed && !periodic.bForecastOperation)
                            FullList.Add(periodic);
                        if (FilterOnPeriodicEstimated && periodic.bForecastOperation )
                            FullList.Add(periodic);
                    }
                }
            }
            if (FilterOnPendingOperations)
            {
                foreach (AccountOperation ao in ScheduledAgent.ListPendingTransactions)
                {
                    if (!ao.bForecastOperation)
                        FullList.Add(ao);
                }
            }
            if (FilterOnForthcomingOperations)
            {
                foreach (AccountOperation ao in UpcomingOperations)
                {
                    if (!ao.bForecastOperation)
                        FullList.Add(ao);
                }
                // With this global setting, pending operations dated after today and up to the end
                // date are also treated as forthcoming, whatever their forecast flag.
                if (ScheduledAgent.GlobalSettings.DefferedAsUpcoming)
                {
                    foreach (AccountOperation ao in ScheduledAgent.ListPendingTransactions)
                    {
                        if (DateTime.Now.Date < ao.ProcessingDate && ao.ProcessingDate <= CalculatedEndDate)
                        {
                            FullList.Add(ao);
                        }
                    }
                }

            }
            // Estimated means forecast operations, taken from both the pending list and the
            // generated upcoming list.
            if (FilterOnEstimatedOperations)
            {
                foreach (AccountOperation ao in ScheduledAgent.ListPendingTransactions)
                {
                    if (ao.bForecastOperation)
                        FullList.Add(ao);
                }
                foreach (AccountOperation ao in UpcomingOperations)
                {
                    if (ao.bForecastOperation)
                        FullList.Add(ao);
                }
            }
            
                IEnumerable<AccountOperation> filteredOperation;
                // Chooses whether the date window is tested against the creation date or the
                // processing date; the other clauses are identical in both branches.
                if (bUseCreationDateToFilter)
                {
                    filteredOperation = from operation in FullList
                                        where
                                        (FilterOnMinDateNone || operation._CreationDate >= CalculatedMinDate)
                                        &&
                                        (FilterOnPeriodicImputed || FilterOnPeriodicEstimated || operation._CreationDate <= CalculatedEndDate)
                                        &&
                                        (!FilterOnMinAmount || operation._Amount >= FilterMinAmount) && (!FilterOnMaxAmount || operation._Amount <= FilterMaxAmount)
                                        &&
                                        (!FilterOnPost || operation._Post.ID == FilterPost.ID)
                                        &&
                                        (!FilterOnBudget || operation.TargetBudget.Name == FilterBudgetName)
                                        &&
                                        (!FilterOnParty || operation._Party.Name == FilterPartyName)
                                        &&
                                        (!FilterOnDescription || operation._Description.ToUpper() == FilterDescription.ToUpper())
                                        &&
                                        (!FilterOnComment || operation.Comment.ToUpper() == FilterComment.ToUpper())
                                        &&
                                        (!FilterOnPaymentType || operation.Paymenttype.ID == FilterPaymentType.ID)
                                        &&
                                        (!FilterOnAccount || operation.Paymenttype.Account.id == FilterAccountid)
                                        &&
                                        ((operation.IsPayment && FilterOnPayments) || (!operation.IsPayment && FilterOnDeposits))
                                        select operation;
                }
                else
                {
                    filteredOperation = from operation in FullList
                                        where
                                        (FilterOnMinDateNone || operation.ProcessingDate >= CalculatedMinDate)
                                        &&
                                        (FilterOnPeriodicImputed || FilterOnPeriodicEstimated || operation.ProcessingDate <= CalculatedEndDate)
                                        &&
                                        (!FilterOnMinAmount || operation._Amount >= FilterMinAmount) && (!FilterOnMaxAmount || operation._Amount <= FilterMaxAmount)
                                        &&
                                        (!FilterOnPost || operation._Post.ID == FilterPost.ID)
                                        &&
                                        (!FilterOnBudget || operation.TargetBudget.Name == FilterBudgetName)
                                        &&
                                        (!FilterOnParty || operation._Party.Name == FilterPartyName)
                                        &&
                                        (!FilterOnDescription || operation._Description.ToUpper() == FilterDescription.ToUpper())
                                        &&
                                        (!FilterOnComment || operation.Comment.ToUpper() == FilterComment.ToUpper())
                                        &&
                                        (!FilterOnPaymentType || operation.Paymenttype.ID == FilterPaymentType.ID)
                                        &&
                                        (!FilterOnAccount || operation.Paymenttype.Account.id == FilterAccountid)
                                        &&
                                        ((operation.IsPayment && FilterOnPayments) || (!operation.IsPayment && FilterOnDeposits))
                                        select operation;

                }

                // The query is deferred, so the filter is evaluated only in the loop below that
                // refills QueryResult.
                QueryResult.filenameWOExt =  "Filter - " + Name;
                QueryResult.Clear();
                foreach(AccountOperation ao in filteredOperation)
                    QueryResult.Add(ao);

                // The previous total is kept so a change can be detected; only a standalone
                // report, with Source null, is then marked as needing a save.
                double oldTotal = _TotalAmount;
                UpdateStastitics();
                if ((Source == null) && (oldTotal != _TotalAmount))
                {
                    bNeedToSave = true;
                }
        }

        /// <summary>
        /// Not serialized; it must be assigned before Lookupid is called.
        /// </summary>
        [XmlIgnore]
        [DoNotSerialize]
        public static ListBAMObjects<Report> CustomFilters;
        [XmlIgnore]
        [DoNotSerialize]
        public static Report UpcomingOperations;
        /// <summary>
        /// Builds the built-in filter with only the forthcoming source; FilterOnMinDateNone
        /// defaults to true, so it has no lower date bound, and its upper bound follows the global
        /// settings.
        /// </summary>
        public static void CreateUpcomingFilter()
        {
            UpcomingOperations = new Report();
            UpcomingOperations.Type = "UpcomingFilter";
            UpcomingOperations.FilterOnForthcomingOperations = true;
            UpcomingOperations.FilterMaxDateDate = ScheduledAgent.GlobalSettings.UpcomingOperationsUseDate;
            UpcomingOperations.SearchMaxDate = ScheduledAgent.GlobalSettings.UpcomingOperationsMaxDate;
            UpcomingOperations.SearchMaxDelay = ScheduledAgent.GlobalSettings.UpcomingOperationsMaxDelay;
        }
        /// <summary>
        /// Linear scan returning the first report whose idkey matches, or null if none does.
        /// </summary>
        public static Report Lookupid(Guid id)
        {
            foreach (Report aReport in CustomFilters)
            {
                if (aReport.idkey == id)
                {
                    return aReport;
                }
            }
            return null;
        }
    }
}
