/*
 * Defines the stored data model for bank accounts, their operations, periodic operation templates,
 * budgets, parties, archives and app settings, plus an observable list type that loads them from
 * isolated storage. Settings and lists are read back with SilverlightSerializer. A list comes
 * either from one file holding the whole collection or from a keys file that names one file per
 * item, and reads fall back to the store root when the settings folder is missing. Static lists
 * (ListBudgets, ListParties, ListAccounts) and ScheduledAgent's global settings and transaction
 * lists are shared state read by lookups, constructors and balance calculation, so they must be
 * loaded before those methods run. Balance updating groups pending operations by their payment
 * type's account, projects periodic templates up to an estimated date, and sums everything per
 * account with currency conversion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Linq;

namespace BAMAgent
{
    /// <summary>
    /// One entry of FilesToExport or FilesToBackup: a file name and whether it is included.
    /// Selected starts true, so a newly listed file is included until it is cleared.
    /// </summary>
    public class FileToTransfer
    {
        public string Name = "";
        public bool Selected = true;
    }

    /// <summary>
    /// Field initializers act as the defaults for settings that were never saved. Fields marked
    /// XmlIgnore and DoNotSerialize are not persisted and come back at their initial values after
    /// every load.
    /// </summary>
    public class BAMSettings : ListItemClass
    {
        public string Version="";
        public string filename = "";

        public bool bAddBalanceAmountInTiles = true;
        public bool bBackupWarningEnable = true;
        public bool bUseAppPwd = false;
        public string AppPwd = "";
        public int BackupWarningDaysInterval = 15;
        public bool bUseWallPaper = true;
        public bool bUseAdvancedItemTemplate = true;
        public bool ListTipWasDisplayed = false;
        public Guid DefaultVisibleAccount = Guid.Empty;
        public string DefaultAppThemeName;
        public bool bCreateNewOperationTile =false;
        public string DefaultBudgetID = "";
        public string DefaultComment = "";
        public Currency DefaultCurrency; // applies to new account creation
        public Post DefaultPost; // applies to new operation creation
        public Party DefaultParty; // applies to new party creation
        public bool UsePayeeAsOperationTitle = false;
        public PaymentType DefaultPaymentType;
        public bool DefaultAttachPhoto = false;
        public bool DefaultLocateOperations = true;
        public bool NextBalanceDateUseDayInNextMonth = false;
        public bool DefferedAsUpcoming = false;
        public string DefaultBackupComputerName = "";
        public string DefaultBackupComputerPort = "";
        public bool NextBalanceDateUseDaysInterval = true;
        public bool NextBalanceDateUseDate = true;
        public double NextBalanceDaysInterval=15;
        public double NextBalanceDayInNextMonth = 15;
        public DateTime NextBalanceDate = DateTime.Now;
        /// <summary>
        /// Starts 15 days after today's date, which matches the default BackupWarningDaysInterval
        /// of 15, but the two fields are set independently.
        /// </summary>
        public DateTime NextBackupWarningDate = DateTime.Now.Date.AddDays(15);
        /// <summary>
        /// Arrays sized by BAMListType.Max hold one slot per list type, indexed by casting the list
        /// type to int, and start as all false or all zero.
        /// </summary>
        public bool[] ItemViewDetailedMode = new bool[(int)BAMListType.Max];
        /// <summary>
        /// Not persisted, so the selected filter of every list goes back to index 0 after settings
        /// are reloaded.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public int[] SelectedFilterIndex = new int[(int)BAMListType.Max];
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public int[] SelectedFilterIndex2 = new int[(int)BAMListType.Max]; // is used to keep both filter values (y and periodic ones) to avoid lost
        public bool UseCreationDateForBudgetsCalculation = true; // Use OperationCreation date to evaluate the period, otherwise use the processing date which is OperationCreation Date, delayed by the payment type duration, and periodiccity

        public string OFXFile;
        public bool OFXBalanceImported = false;

        public bool UpcomingOperationsUseDate = false;
        public DateTime UpcomingOperationsMaxDate = DateTime.Now;
        public double UpcomingOperationsMaxDelay = 7;

        public bool bAddInDashBoardUpcomingOperations = false;
        public bool bSaveByDefNewPartyInList = true;
        public int StartupListIdx = 1;
        public DateTime PeriodicOperationsProcessingDate = DateTime.Now;
        public bool bBalanceInTileBackMsgAlreadyDisplayed = false;
        public DateTime NextRateSuggestion = DateTime.Now.AddDays(15);
        public int DaysBeforeToRemind = 2;
        public int[] GroupByIndex = new int[(int)BAMListType.Max];
        public int[] OperationTypeIndex = new int[(int)BAMListType.Max]; // is used to keep both filter values (y and periodic ones) to avoid lost
        public bool[] bExpandAllAtStartup = new bool[(int)BAMListType.Max];
        public bool[] bDateAscendingOrder = new bool[(int)BAMListType.Max];
        public List<FileToTransfer> FilesToExport = new List<FileToTransfer>();
        public List<FileToTransfer> FilesToBackup = new List<FileToTransfer>();

        public byte UpcomingTransactionTileMode = 0;
        public byte AccountUpcomingTransactionTileMode = 0;
        public byte RemindedTransactionTileMode = 0;
        /// <summary>
        /// Reads the settings file as SilverlightSerializer data, stores the result in
        /// ScheduledAgent.GlobalSettings and returns it. The file is
        /// FolderSettingsFile/SettingsFile plus ".BAK" when BAKfile is true, or plus BinExt
        /// otherwise. Any exception is swallowed and null is returned. In that case GlobalSettings
        /// is left as it was, because the assignment is the last step to run.
        /// </summary>
        public static object Deserialize(bool BAKfile)
        {
            object obj = null;
            Stream stream = null;
            string Name = System.IO.Path.Combine(ScheduledAgent.FolderSettingsFile,ScheduledAgent.SettingsFile + (BAKfile ? ".BAK" : ScheduledAgent.BinExt));
            try
            {
                // When the settings folder does not exist, the file is looked for at the store
                // root under SettingsFile plus BinExt, even if BAKfile asked for the .BAK copy.
                if (!IsolatedStorageFile.GetUserStoreForApplication().DirectoryExists(ScheduledAgent.FolderSettingsFile))
                    Name = ScheduledAgent.SettingsFile + ScheduledAgent.BinExt;

                stream = new IsolatedStorageFileStream(Name, FileMode.Open, FileAccess.Read, IsolatedStorageFile.GetUserStoreForApplication());
                // Assigning the shared GlobalSettings here is a side effect callers rely on. The
                // return value is only the same object typed as object.
                ScheduledAgent.GlobalSettings=(BAMSettings)SilverlightSerializer.Deserialize(stream, null);
                obj = ScheduledAgent.GlobalSettings;
            }
            catch
            {
            }
            finally
            {
                // Closing in finally releases the isolated storage handle even when opening
                // succeeded but deserialization threw.
                if (stream != null) stream.Close();
            }
            return obj;

        }
    }

    /// <summary>
    /// A single account transaction. The stored amount is summed with a sign chosen by IsPayment:
    /// CalcTotalAmountOfList subtracts payments and adds the rest. ProcessingDate, not the creation
    /// date, decides when the operation counts as immediate, deferred or due by the estimated
    /// balance date.
    /// </summary>
    public class AccountOperation : ListItemClass , System.ComponentModel.INotifyPropertyChanged
    {
        public string Version = ScheduledAgent.Version;
        public Guid id = Guid.Empty;
        public string OFXID = "";
        /// <summary>
        /// Stays NOTDEFINED unless the constructor finds a post. TargetBudget resolves it through
        /// Budget.LookupID, which falls back to the first budget.
        /// </summary>
        public string BudgetID = ScheduledAgent.NOTDEFINED;
        public string BudgetName ="";
        public double _Amount;
        public Post _Post; // target account category or load the account category (ID = AccountId)
        public Party _Party; // target account category or load the account category (ID = AccountId)
        public string _Description = "";
        public string Comment = "";
        public string PictureToken = "";
        public string AttachedPhoto;
        public DateTime _CreationDate;
        public DateTime ProcessingDate;
		public Currency Currency;
        public bool IsPayment = true;
        public bool bForecastOperation;
        public bool WasChecked=false;
        public bool bCheckedToReconcile = false;
        public PaymentType Paymenttype;
        public bool WasPeriodic;
        public bool Reminder=false;
        public double LocationLongitude=0;
        public double LocationLatitude=0;
        /// <summary>
        /// Leaves every field at its initializer: id stays Guid.Empty and the dates keep their
        /// default values until they are assigned.
        /// </summary>
        public AccountOperation()
        {
        }
        /// <summary>
        /// Copies currency, post and payment type, and always takes the party from a copy of
        /// GlobalSettings.DefaultParty. ProcessingDate is then derived from the payment type. With
        /// UseDayInNextMonth and DayInNextMonth 31, an operation created on 10 Jan gets
        /// AddMonths(1) = 10 Feb, then the day is clamped to min(31, 28) = 28, giving 28 Feb in a
        /// non-leap year. Otherwise DaysAfterCreation 3 on 30 Jan gives 2 Feb.
        /// </summary>
        public AccountOperation(bool ispayment, string description, string comment, double amount, Currency currency, Post post,PaymentType paymenttype,bool bForeCast)
        {
            CreationItemDate = DateTime.Now.Date;
            id = Guid.NewGuid();

            _CreationDate = DateTime.Now;

            ProcessingDate = _CreationDate.Date;

            IsPayment = ispayment;
             _Description= description;
            if (_Description==null)
                _Description="";
            Comment = comment;
            if (Comment == null)
                Comment = "";
            _Amount = amount;

			// Currency, payment type and GlobalSettings.DefaultParty are copied unconditionally,
			// so all three must be non-null. Post is the only argument checked for null.
			Currency = currency.Copy();
            _Party = ScheduledAgent.GlobalSettings.DefaultParty.Copy();

            if (post != null)
            {
                _Post = post.Copy();
                // The budget follows the post's TargetBudgetID. Without a post, BudgetID keeps its
                // NOTDEFINED initializer.
                BudgetID = _Post.TargetBudgetID;
            }

            Paymenttype = paymenttype.Copy();
            if (Paymenttype.UseDayInNextMonth)
            {
                ProcessingDate = ProcessingDate.AddMonths(1);
                // Clamping to DaysInMonth keeps the DateTime constructor valid when the configured
                // day does not exist in the next month, such as day 30 in February.
                ProcessingDate = new DateTime(ProcessingDate.Year, ProcessingDate.Month, Math.Min((int)Paymenttype.DayInNextMonth, DateTime.DaysInMonth(ProcessingDate.Year, ProcessingDate.Month)));
            }
            else
            {
                ProcessingDate = ProcessingDate.AddDays(Paymenttype.DaysAfterCreation);
            }

            bForecastOperation = bForeCast;
        }

        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public string ListItemCaption
        {
            get
            {
                // An empty description falls back to the post name or the payee name, depending on
                // the setting; without a post, the payee name is used, so _Party must be non-null.
                if (_Description == "")
                {
                    if (!ScheduledAgent.GlobalSettings.UsePayeeAsOperationTitle && _Post != null)
                        return _Post.Name;
                    else
                        return _Party.Name;
                }
                else
                    return _Description;
            }

        }
        /// <summary>
        /// Looked up on every read with the fallback flag set, so an unknown BudgetID yields
        /// ListBudgets[0]. ListBudgets must be loaded and non-empty.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public Budget TargetBudget
        {
            get
            {
                return Budget.LookupID(BudgetID,true);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public string FormatedAmount
        {
            get
            {
                // Uses the operation's own currency symbol rather than the account's, so Currency
                // must be set.
                return ScheduledAgent.GetFormatedAmount(_Amount, Currency.Symbol);
            }
        }
        /// <summary>
        /// Appends to the shared ScheduledAgent.ListPendingTransactions, which
        /// UpdateBalancesOfAllAccounts later groups by payment type account. Nothing checks whether
        /// the operation is already there.
        /// </summary>
        public virtual void AddInPendingList()
        {
            ScheduledAgent.ListPendingTransactions.AddItem(this);

         }

        /// <summary>
        /// Each call adds one more subscription of NotifyNewOperationHandler to this instance's
        /// PropertyChanged, so two calls make the handler run twice per change.
        /// </summary>
        public void NotifyNewOperation()
        {
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(NotifyNewOperationHandler);

        }

        /// <summary>
        /// Built through the constructor, so the copy gets a new id and copies of currency, post
        /// and payment type, with ProcessingDate and BudgetID first recomputed and then overwritten
        /// by the original's values. _CreationDate becomes now. The _Party reference is shared with
        /// the original rather than copied. Fields not named here, such as OFXID, PictureToken,
        /// AttachedPhoto, WasChecked and bCheckedToReconcile, keep their initializer values.
        /// </summary>
        public virtual AccountOperation Copy()
        {
            return new AccountOperation(this.IsPayment, this._Description, this.Comment, this._Amount, this.Currency, this._Post, this.Paymenttype,bForecastOperation) { CreationItemDate = this.CreationItemDate, _CreationDate = DateTime.Now, ProcessingDate = this.ProcessingDate, Reminder=Reminder, WasPeriodic=WasPeriodic,BudgetID = BudgetID,BudgetName = BudgetName,_Party=_Party,LocationLatitude=LocationLatitude,LocationLongitude=LocationLongitude };
        }

    }

    /// <summary>
    /// A spending or income budget identified by ID, the upper-cased name, and separately by the
    /// idkey Guid. The static ListBudgets is shared by all lookups, and its first element serves as
    /// the fallback when a lookup is asked to return a default.
    /// </summary>
    public class Budget : ListItemClass
    {
        public string Version = ScheduledAgent.Version;
        public string Name = "";
        public string Comment = "";
        public bool bExpensesBudget = true;
        public double AllocatedAmount = 0;
        public int PeriodicityType = 1; // 1 month, 2 trim
        public bool bNeverCalculated = true;
        public DateTime StartDate = DateTime.Now;
        public DateTime EndDate = DateTime.Now.AddMonths(1);
        
        public double CurrentAmount =0 ;
        public double CurrentPercentage;
        public Currency Currency;
        public DateTime CurrentAmountDate;

        public Budget()
        {
        }
        /// <summary>
        /// Setting ID to the upper-cased name is what lets LookupID match regardless of the case
        /// the name was typed in. Currency starts as a copy of the phone's current currency.
        /// </summary>
        public Budget(string Name, bool bexpensesbudget,double allocatedamount,int periodicity)
        {
            this.idkey = Guid.NewGuid();
            this.Name = Name;
            this.ID = Name.ToUpper();
            this.Currency = ScheduledAgent.PhoneCurrentCurrency.Copy();
            bExpensesBudget = bexpensesbudget;
            AllocatedAmount = allocatedamount;
            PeriodicityType = periodicity;
        }
        /// <summary>
        /// ID is carried over but idkey is a fresh Guid from the constructor, so the copy matches
        /// LookupID and not LookupByidkey. Currency is the same instance as the original's.
        /// Comment, the dates and bNeverCalculated take their initializer values.
        /// </summary>
        public Budget Copy()
        {
            return new Budget(this.Name, this.bExpensesBudget,AllocatedAmount,PeriodicityType) { Currency=this.Currency,ID=ID,CurrentAmount=CurrentAmount,CurrentPercentage=CurrentPercentage };
        }

        public static ListBAMObjects<Budget> ListBudgets;
        /// <summary>
        /// Get-or-create by name. When a budget with that name already exists, it is returned
        /// unchanged and the expense flag, amount and periodicity passed in are ignored. A new
        /// budget is appended to ListBudgets.
        /// </summary>
        public static Budget Create(string name, bool bexpensesbudget, double amount, int periodicity)
        {
            Budget budget = Lookup(name, false);

            if (budget == null)
            {
                budget = new Budget(name, bexpensesbudget,amount,periodicity);
                ListBudgets.Add(budget);
            }

            return budget;
        }

        /// <summary>
        /// Linear, case-sensitive match on ID. The fallback reads ListBudgets[0], so with an empty
        /// list it throws ArgumentOutOfRangeException instead of returning a default.
        /// </summary>
        public static Budget LookupID(string id, bool bReturnNotDefinedfNotExist)
        {
            foreach (Budget item in ListBudgets)
                if (item.ID == id)
                    return item;

            if (bReturnNotDefinedfNotExist)
                return ListBudgets[0];
            else
                return null;
        }

        /// <summary>
        /// Linear match on the idkey Guid, returning null when nothing matches.
        /// </summary>
        public static Budget LookupByidkey(Guid id)
        {
            foreach (Budget item in ListBudgets)
                if (item.idkey == id)
                    return item;

            return null;
        }

        /// <summary>
        /// The argument is trimmed and upper-cased while each stored name is only upper-cased, so "
        /// food " matches a budget named "Food". The fallback rule is the same as LookupID's.
        /// </summary>
        public static Budget Lookup(string Name, bool bReturnNotDefinedfNotExist)
        {
            foreach (Budget item in ListBudgets)
                if (item.Name.ToUpper() == Name.Trim().ToUpper())
                    return item;

            if (bReturnNotDefinedfNotExist)
                return ListBudgets[0];
            else
                return null;
        }
    }

    /// <summary>
    /// Supports two storage layouts. In one, a single file folder/filenameWOExt plus BinExt holds
    /// the whole collection. In the other, a keys file folder/filenameWOExt_Keys plus BinExt lists
    /// item keys, and each item is stored in its own file itemsfilePrefix plus key plus BinExt in
    /// the same folder. Location and layout fields are not serialized and must be set before any
    /// load.
    /// </summary>
    public class ListBAMObjects<T> : ObservableCollection<T>
    { /// <summary>
        /// We use a ObservableCollection<T> to avoid a Count property here
        /// SO we can't use a List<ListElementClass> , cause the listbox is not receiving proper notifications
        /// </summary>
        

        public string Version = ScheduledAgent.Version;
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public bool bBuildKeyList = true;
        [DoNotSerialize]
        [System.Xml.Serialization.XmlIgnore]
        public List<string> itemkeyList;
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public string folder = "";
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public string filenameWOExt = "";
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public string itemsfilePrefix="";
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public bool bUseSingleFile=true;
        [DoNotSerialize]
        [System.Xml.Serialization.XmlIgnore]
        public bool bSerializationError = false;

        public ListBAMObjects()
        {
        }

        /// <summary>
        /// Any extension on filename is dropped because the load methods append BinExt or _Keys
        /// themselves. For example, "Items.dat" is stored as "Items".
        /// </summary>
        public ListBAMObjects(string folder, string filename, bool bUseSingleFile)
        {
            this.folder = folder;
            this.filenameWOExt = System.IO.Path.GetFileNameWithoutExtension(filename);
            this.bUseSingleFile = bUseSingleFile;
        }
        /// <summary>
        /// Goes through Add, so bound views receive a change notification. Duplicates are not
        /// checked.
        /// </summary>
        public void AddItem(T item)
        {
            Add(item);
        }

        /// <summary>
        /// Chooses between the single-file layout and the one-file-per-item layout.
        /// </summary>
        public bool Deserialize(bool bUseSingleFile)
        {
            if (bUseSingleFile)
                return Deserialize(folder, filenameWOExt+ScheduledAgent.BinExt);
            else
                return DeserializeItems();
        }



        /// <summary>
        /// Reads a whole collection from the caller's stream, which is left open. On any exception
        /// the collection is left untouched and false is returned. On success the current contents
        /// are replaced.
        /// </summary>
        public bool Deserialize(Stream stream, bool IsXML)
        {
            ListBAMObjects<T> l = null;
            try
            {
                l = (ListBAMObjects<T>)SilverlightSerializer.Deserialize(stream, null);
            }
            catch
            {
            }

            if (l != null)
            {
                // Clearing and re-adding, instead of replacing the instance, keeps existing
                // bindings on this collection and raises reset and add notifications for them.
                this.Clear();
                foreach (T listitem in l)
                    Add(listitem);
            }

            return (l != null);
        }

        /// <summary>
        /// Returns true only when a whole collection was read, in which case the current items are
        /// replaced. Any failure leaves the existing items as they were and returns false.
        /// </summary>
        public bool Deserialize(string folder,string filenameWithExt)
        {
            ListBAMObjects<T> l = null;
            Stream stream=null;

            string filepath = System.IO.Path.Combine(folder, filenameWithExt);
            try
            {
                int i = 0;
                // Up to two open attempts. If folder/file cannot be opened and the folder does not
                // exist, the loop retries with the bare file name at the store root. If the folder
                // exists, it stops after the first failure without a stream.
                for (i = 0; i < 2; i++)
                {
                    try
                    {
                        stream = new IsolatedStorageFileStream(filepath, FileMode.Open, FileAccess.Read, IsolatedStorageFile.GetUserStoreForApplication());
                        break;
                    }
                    catch
                    {
                        if (!IsolatedStorageFile.GetUserStoreForApplication().DirectoryExists(folder))
                            filepath = filenameWithExt;
                        else
                            break;
                    }
                }

                l = (ListBAMObjects<T>)SilverlightSerializer.Deserialize(stream, null);

            }
            catch
            {
                // A missing file returns false at once. The finally block still runs first,
                // closing any stream and leaving the items unchanged because l is null.
                if (!IsolatedStorageFile.GetUserStoreForApplication().FileExists(filepath))
                    return false;
            }
            finally
            {
                if (stream != null) stream.Close();

                // Replacing the items in finally happens after the stream is closed, and only when
                // deserialization produced a list.
                if (l != null)
                {
                    this.Clear();
                    foreach (T listitem in l)
                        Add(listitem);
                }
            }
            return (l != null);
        }

        /// <summary>
        /// Reads the key list from folder/filenameWOExt_Keys plus BinExt; for filenameWOExt "Items"
        /// that is "Items_Keys" plus BinExt. Any failure to open or read falls back to rebuilding
        /// the keys from the folder's file names. The result is stored in itemkeyList and also
        /// returned.
        /// </summary>
        public List<string> DeserializeKeys()
        {
            Stream stream = null;

            string filepath = System.IO.Path.Combine(folder, System.IO.Path.GetFileNameWithoutExtension(filenameWOExt) + "_Keys"+ScheduledAgent.BinExt);

            try
            {
                stream = new IsolatedStorageFileStream(filepath, FileMode.Open, FileAccess.Read, IsolatedStorageFile.GetUserStoreForApplication());
                itemkeyList = (List<string>)SilverlightSerializer.Deserialize(stream, null);
            }
            catch
            {
                RebuildItemKeysList();
            }
            finally
            {
                if (stream != null) stream.Close();
            }
            return itemkeyList;
        }

        //Call this in case the object file is damaged
        private List<string> RebuildItemKeysList()
        {
            // Uses an isolated storage search pattern over the folder's ".BIN" files. Each key is
            // a file name without its extension, so a file "A1.BIN" yields the key "A1".
            string[] filenames = IsolatedStorageFile.GetUserStoreForApplication().GetFileNames(System.IO.Path.Combine(folder, "*.BIN"));
            
            itemkeyList = new List<string>();
            foreach (string file in filenames)
            {
                itemkeyList.Add(System.IO.Path.GetFileNameWithoutExtension(file));
            }
             return itemkeyList;
        }
        /// <summary>
        /// The collection is cleared before any item file is read, so a failed load leaves it empty
        /// rather than restoring the old items. Each item that ListItemClass.Deserialize cannot
        /// read comes back null and is skipped. With 3 keys and one unreadable file the list ends
        /// with 2 items and returns true. An empty key list leaves the collection empty and returns
        /// false.
        /// </summary>
        public bool DeserializeItems()
        {
            List<string> list = DeserializeKeys();

            if (list != null)
            {
                this.Clear();
                foreach (string itemkey in list)
                {
                    var listitem = ListItemClass.Deserialize<T>(folder, itemsfilePrefix + itemkey + ScheduledAgent.BinExt);

                    if (listitem != null)
                        Add(listitem);
                }
            }
            return ((base.Count > 0) && (list != null));
        }
    }

    /// <summary>
    /// Describes one archived date range of an account's operations, with its file name and owning
    /// account id. ListOperations is not persisted with the entry.
    /// </summary>
    public class OperationsArchive :ListItemClass
    {
        public DateTime StartDate = DateTime.Now;
        public DateTime EndDate = DateTime.Now;
        public string filename = "";
        [DoNotSerialize]
        [System.Xml.Serialization.XmlIgnore]
        public ListBAMObjects<AccountOperation> ListOperations;
        public Guid Accountid = Guid.Empty;

    }

    /// <summary>
    /// Named period choices kept in the static ListPeriodTypes. ID doubles as the display name, and
    /// entries built with a name are marked non-deletable.
    /// </summary>
    public class PeriodType : ListItemClass
    {
        public static ObservableCollection<PeriodType> ListPeriodTypes = new ObservableCollection<PeriodType>();

        [DoNotSerialize]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public override string SelectableName
        {
            get
            {
                return ID;
            }
        }


        public PeriodType()
        {

        }
        public PeriodType(string name)
        {
            ID = name;
            this.CanDelete = false; // default items can't be deleted
        }
        
    }

    /// <summary>
    /// A template whose ProcessingDate is its next due date. ProcessUpcomingPeriodicOperations
    /// emits plain AccountOperation copies of it for each occurrence, and may advance that date.
    /// </summary>
    public class PeriodicOperation : AccountOperation
    {

        public int PeriodicityType = (int)OperationPeriodicity.Monthly;
        public int PeriodicityFrequence = 1;
        public bool bTransfertToPendingList = true;
        public bool bPeriodicyEndDate = false;
        /// <summary>
        /// Defaults to five years ahead, but only takes effect when bPeriodicyEndDate is true.
        /// </summary>
        public DateTime PeriodicyEndDate = DateTime.Now.AddYears(5);

        public PeriodicOperation()
        {
        }

        /// <summary>
        /// The base constructor computes the payment-type date, and then one month is added
        /// regardless of PeriodicityType. Created on 10 Mar with a 2-day payment type, the template
        /// first falls due on 12 Apr.
        /// </summary>
        public PeriodicOperation(bool ispayment, string description, string comment, double amount, Currency currency, Post post, PaymentType paymenttype, bool bForeCast, int periodtype, int periodfreq)
            : base(ispayment, description, comment, amount, currency, post, paymenttype, bForeCast)
        {
            ProcessingDate = ProcessingDate.AddMonths(1);
            PeriodicityType = periodtype;
            PeriodicityFrequence = periodfreq;

        }

        /// <summary>
        /// This method hides AccountOperation.Copy rather than overriding it. Through an
        /// AccountOperation reference, as in ProcessUpcomingPeriodicOperations, the base Copy runs
        /// and yields a plain AccountOperation. Unlike the base copy, this one copies the party and
        /// carries the periodicity and end-date fields.
        /// </summary>
        public PeriodicOperation Copy()
        {
            return new PeriodicOperation(this.IsPayment, this._Description, this.Comment, this._Amount, this.Currency, this._Post, this.Paymenttype, this.bForecastOperation, this.PeriodicityType, this.PeriodicityFrequence) { CreationItemDate=this.CreationItemDate, _CreationDate = DateTime.Now, ProcessingDate = this.ProcessingDate,WasPeriodic=WasPeriodic, BudgetID = BudgetID, BudgetName = BudgetName,_Party=_Party.Copy(), bTransfertToPendingList = bTransfertToPendingList, bPeriodicyEndDate = bPeriodicyEndDate, PeriodicyEndDate = PeriodicyEndDate, Reminder = Reminder, LocationLatitude = LocationLatitude, LocationLongitude = LocationLongitude };
        }

        /// <summary>
        /// Returns false at once when ProjectionDate is before today. Otherwise each template, or
        /// only the reminders when bCheckOnlyOperationsToRemind is set, emits one copy per
        /// occurrence up to ProjectionDate inclusive. Non-forecast templates start from their
        /// stored date even if it is past, so missed occurrences are all emitted. Example: a
        /// monthly template due 5 Jan, projected to 20 Mar, emits 5 Jan, 5 Feb and 5 Mar; with
        /// bNeedToUpdatePeriodicOperation its date becomes 5 Apr. ListIncomingOperations may be
        /// null, in which case only templates advance. Returns true if any occurrence was produced.
        /// </summary>
        public static bool ProcessUpcomingPeriodicOperations(ObservableCollection<AccountOperation> ListIncomingOperations, DateTime ProjectionDate, bool bNeedToUpdatePeriodicOperation,bool bCheckOnlyOperationsToRemind)
        {          
            bool bUpdatedList = false;
            if (ProjectionDate.Date < DateTime.Now.Date)
                return bUpdatedList;

            // check of periodic event has to be added
            foreach (PeriodicOperation itempotentialoperation in ScheduledAgent.ListPeriodicTransactions)
            {
                //only process operations that are required (or not), depending what is asked
                if (bCheckOnlyOperationsToRemind && !itempotentialoperation.Reminder)
                    continue;


                DateTime inscriptiondate;
                
                // Forecast operations, whose stored ProcessingDate is never moved on, are projected
                // from their first date on or after today, stepped from that stored date.
                if (itempotentialoperation.bForecastOperation) // for forecast operation, get next processing date from today on
                    for (inscriptiondate = itempotentialoperation.ProcessingDate; inscriptiondate < DateTime.Now.Date; inscriptiondate = itempotentialoperation.GetNextProcessingDate(inscriptiondate)) { }
                else
                    inscriptiondate = itempotentialoperation.ProcessingDate;

                while (inscriptiondate <= ProjectionDate.Date)
                {
                    // The end date is compared with its time of day, so an occurrence on the end
                    // date itself counts only if it is not later than that stored time.
                    if (itempotentialoperation.bPeriodicyEndDate && inscriptiondate > itempotentialoperation.PeriodicyEndDate)
                        break;

                    AccountOperation newitem = ((AccountOperation)itempotentialoperation).Copy();



                    // Each occurrence is dated to its own due date, overriding the creation time
                    // and payment-type date that Copy produced.
                    newitem._CreationDate = newitem.ProcessingDate=inscriptiondate;
                    newitem.WasPeriodic = true;


                    if (ListIncomingOperations != null)
                        ListIncomingOperations.Add(newitem);


                    inscriptiondate = itempotentialoperation.GetNextProcessingDate(inscriptiondate);

                    // Advancing the template consumes the occurrence, so a later run will not emit
                    // it again. Forecast templates are never advanced, which is why their start
                    // date is recomputed from today each time.
                    if (bNeedToUpdatePeriodicOperation && (!itempotentialoperation.bForecastOperation))
                        itempotentialoperation.ProcessingDate = inscriptiondate;
                    else
                    {
                        // Occurrences that are only projections, not consumed, are locked against
                        // deletion and editing.
                        newitem.bDeletable = false;
                        newitem.bUpdatable = false;
                    }

                    bUpdatedList = true;
                }

            }

            return bUpdatedList;
        }

        /// <summary>
        /// Adds PeriodicityFrequence days, weeks or months. AddMonths clamps to the month's end,
        /// and later steps continue from the clamped day: 31 Jan plus 1 month gives 28 Feb
        /// (non-leap), and the next step gives 28 Mar. Any other PeriodicityType value returns the
        /// input date unchanged.
        /// </summary>
        public DateTime GetNextProcessingDate(DateTime PrevProcessingDate)
        {
            DateTime NextProcessingDate = PrevProcessingDate;

            switch (PeriodicityType)
            {
                case (int)OperationPeriodicity.Daily:
                    NextProcessingDate = NextProcessingDate.AddDays(PeriodicityFrequence);
                    break;
                case (int)OperationPeriodicity.Weekly:
                    NextProcessingDate = NextProcessingDate.AddDays(PeriodicityFrequence * 7);
                    break;
                case (int)OperationPeriodicity.Monthly:
                    NextProcessingDate = NextProcessingDate.AddMonths(PeriodicityFrequence);
                    break;
            }
            return NextProcessingDate;
        }
    }

    /// <summary>
    /// BalanceValue is the stored starting balance. ImmediateBalance, DeferredBalance,
    /// BalanceAtSpecificDate and the pending and upcoming lists are all recomputed by
    /// UpdateBalancesOfAllAccounts and are not persisted.
    /// </summary>
    public class BAMAccount : ListItemClass
    {
        
        
        public double BalanceValue;
        public double ImmediateBalance;
        public double DeferredBalance;
        public double BalanceAtSpecificDate;
        public DateTime EstimatedBalanceDate; // each account has its estimated balance date
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public ListBAMObjects<AccountOperation> ListOperations; //each account has its own list of operations
        public Currency Currency;
        public Guid id;
        public string Version = ScheduledAgent.Version;
        public string BankNameValue = "";
        public string NameValue = "(Not Defined)";
        public string OFXBANKID = "";
        public string OFXBRANCHID = "";
        public string OFXACCOUNTID = "";
        public string DescriptionValue = "";
        public bool CashAccount = false;
        public string Number = "";
        public bool Current = false;

        public string BankSiteUrl = "http://";
        public ObservableCollection<PaymentType> ListPaymentTypes = new ObservableCollection<PaymentType>();
        public ObservableCollection<OperationsArchive> ListArchives = new ObservableCollection<OperationsArchive>();

        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public List<AccountOperation> ListImmediatePendingOperations;
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public List<AccountOperation> ListDeferredPendingOperations;
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public List<AccountOperation> ListDeferredOperationsPriorToBalanceDate;
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public List<AccountOperation> ListUpcomingPeriodicOperations;
        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public List<AccountOperation> ListPendingOperationsAtSpecificDate;

        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public int nImputedOperations;
        public DateTime LastReconcilation;

        [System.Xml.Serialization.XmlIgnore]
        [DoNotSerialize]
        public static ListBAMObjects<BAMAccount> ListAccounts;

        /// <summary>
        /// These wrappers are not serialized; the NameValue, BankNameValue and DescriptionValue
        /// backing fields are what gets stored.
        /// </summary>
        [DoNotSerialize]
        [System.Xml.Serialization.XmlIgnore]
        public string BankName
        {
            get
            {
                return BankNameValue;
            }
            set
            {
                if (value != BankNameValue)
                {
                    BankNameValue = value;
                }
            }
        }

        [DoNotSerialize]
        [System.Xml.Serialization.XmlIgnore]
        public string Name
        {
            get
            {
                return NameValue;
            }
            set
            {
                if (value != NameValue)
                {
                    NameValue = value;
                }
            }
        }

        [DoNotSerialize]
        [System.Xml.Serialization.XmlIgnore]
        public string Description
        {
            get
            {
                return DescriptionValue;
            }
            set
            {
                if (value != DescriptionValue)
                {
                    DescriptionValue = value;
                }
            }
        }

        /// <summary>
        /// Shows "Bank - Account" when a bank name is set, for example "Acme - Checking", and only
        /// the account name otherwise.
        /// </summary>
        [DoNotSerialize]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public override string SelectableName
        {
            get
            {
                if (BankName == "")
                    return Name;
                else
                    return BankName + " - " + NameValue;
            }
        }


        public BAMAccount()
        {
        }

        /// <summary>
        /// Converts each amount into this account's currency with the operation currency's rate,
        /// then subtracts payments and adds other operations. Example: account in EUR, a 10 USD
        /// payment at rate 0.9 contributes -9. A rate of 0 is replaced by 1 and stored back on the
        /// operation's Currency object, so the amount is summed unconverted.
        /// </summary>
        double CalcTotalAmountOfList(List<AccountOperation> ListOfOperations)
        {
            double TotalAmount = 0;
            foreach (AccountOperation opera in ListOfOperations)
            {
                double amount = opera._Amount;
                if (opera.Currency.Code != Currency.Code)
                {
                    double rate = opera.Currency.GetRate(Currency, false);
                    if (rate == 0)
                        opera.Currency.SetRate(Currency, rate = 1);
                    amount *= rate;

                }

                
                TotalAmount += (opera.IsPayment) ? -amount : amount;
            }

            return TotalAmount;

        }

        /// <summary>
        /// First fixes one estimated balance date shared by all accounts. The three settings are
        /// applied in order and the later one wins: fixed date, then today plus the day interval,
        /// then a clamped day next month. Today 10 May with interval 15 gives 25 May; a next-month
        /// day of 31 in June gives 30 Jun. If none is enabled, the date stays DateTime.Now with its
        /// time of day.
        /// </summary>
        public static void UpdateBalancesOfAllAccounts()
        {
            DateTime estimateddate = DateTime.Now;
            if (ScheduledAgent.GlobalSettings.NextBalanceDateUseDate)
                estimateddate = ScheduledAgent.GlobalSettings.NextBalanceDate.Date;

            if (ScheduledAgent.GlobalSettings.NextBalanceDateUseDaysInterval)
                estimateddate = DateTime.Now.AddDays(ScheduledAgent.GlobalSettings.NextBalanceDaysInterval).Date;

            if (ScheduledAgent.GlobalSettings.NextBalanceDateUseDayInNextMonth)
            {
                estimateddate = DateTime.Now.AddMonths(1);
                estimateddate = new DateTime(estimateddate.Year, estimateddate.Month, Math.Min((int)ScheduledAgent.GlobalSettings.NextBalanceDayInNextMonth, DateTime.DaysInMonth(estimateddate.Year, estimateddate.Month)));
            }

            // Per-account lists are recreated on every call so repeated updates never double
            // count.
            foreach (BAMAccount account in ListAccounts)
            {
                account.EstimatedBalanceDate = estimateddate;
                account.ListImmediatePendingOperations = new List<AccountOperation>();
                account.ListDeferredPendingOperations = new List<AccountOperation>();
                account.ListUpcomingPeriodicOperations = new List<AccountOperation>();
                account.ListPendingOperationsAtSpecificDate = new List<AccountOperation>();
            }

            //Pending operations have a processingdate which is different from the creation date
            //the processing date is generaly delayed (upon paymentType duration), this allow to define operations with processing date passed
            foreach (AccountOperation item in ScheduledAgent.ListPendingTransactions)
            {
                //immediate : all pending operations with processingdate passed or equal to today
                //deferred : all pending operations with processingdate after today

                BAMAccount account = item.Paymenttype.Account;

                // Immediate and deferred use complementary tests, so each pending operation lands
                // in exactly one of them. It can also enter the at-date list.
                if (DateTime.Now.Date >= item.ProcessingDate)
                    account.ListImmediatePendingOperations.Add(item);

                if (DateTime.Now.Date < item.ProcessingDate)
                    account.ListDeferredPendingOperations.Add(item);

                if (estimateddate >= item.ProcessingDate)
                    account.ListPendingOperationsAtSpecificDate.Add(item);
            }

            //Upcoming operations are projections of the Periodic operations
            //Upcoming operations have no processing date, but the creation date is set to the processing date
            ObservableCollection<AccountOperation> ListIncomingOperations;
            {
                ListIncomingOperations = new ObservableCollection<AccountOperation>();
                // Projection to the estimated date covers every template, and with no template
                // updates the emitted occurrences are locked copies that leave the templates' due
                // dates unchanged.
                PeriodicOperation.ProcessUpcomingPeriodicOperations(ListIncomingOperations, estimateddate, false, false);

                foreach (AccountOperation item in ListIncomingOperations)
                    item.Paymenttype.Account.ListUpcomingPeriodicOperations.Add(item);
            }

            //Now calculate new balance,
            //take into account for each of them the periodic,pending
            foreach (BAMAccount account in ListAccounts)
            {
                //calculate balance
                account.ImmediateBalance = account.BalanceValue + account.CalcTotalAmountOfList(account.ListImmediatePendingOperations);
                // Deferred balance therefore equals the stored balance plus all pending
                // operations, whatever their date.
                account.DeferredBalance = account.ImmediateBalance +  account.CalcTotalAmountOfList(account.ListDeferredPendingOperations);
                // Example: BalanceValue 1000, an immediate 100 payment, a deferred 50 payment due
                // before the estimate and a projected periodic income of 200 give Immediate 900,
                // Deferred 850 and AtSpecificDate 1050.
                account.BalanceAtSpecificDate = account.BalanceValue + account.CalcTotalAmountOfList(account.ListPendingOperationsAtSpecificDate) + account.CalcTotalAmountOfList(account.ListUpcomingPeriodicOperations);

                // The deferred operations are appended after the balances are computed. They
                // change only what reads ListUpcomingPeriodicOperations, not
                // BalanceAtSpecificDate, which already counted them as pending.
                if (ScheduledAgent.GlobalSettings.DefferedAsUpcoming) // ok upcoming now means "upcoming+deffered transactions
                {
                    foreach (AccountOperation item in account.ListDeferredPendingOperations)
                    {
                        if (estimateddate >= item.ProcessingDate)
                            account.ListUpcomingPeriodicOperations.Add(item);
                    }
                }
            }
        }
        /// <summary>
        /// Linear match on id, returning null when no account matches.
        /// </summary>
        public static BAMAccount LookUpAccount(Guid id, bool bReturnNotDefinedfNotExist)
        {

            foreach (BAMAccount item in ListAccounts)
                if (item.id == id)
                    return item;

            return null;
        }
    }

    /// <summary>
    /// A payee or counterparty. Its ID is the upper-cased name, and the static ListParties is
    /// shared by the lookups.
    /// </summary>
    public class Party : ListItemClass
    {
        [System.ComponentModel.DefaultValue("")]
        public string Name { get; set; }
        public string Version = ScheduledAgent.Version;
        public string Comment = "";
        public string Ref = "";
        public string Addr = "";
        public string Tel = "";
        public string Email = "";
        public string RelationShip = "";
        /// <summary>
        /// The parameterless constructor keeps this default Currency, while the named constructor
        /// replaces it with a copy of the phone's current currency.
        /// </summary>
        public Currency CurrencyRef = new Currency();
        public double LocationLongitude = 0;
        public double LocationLatitude = 0;
        public double OperationsAmount = 0;
        public DateTime OperationsAmountDate;
        public string TargetPostID = "";

        public Party()
        {
            Name = "";
        }

        public Party(string Name, string Comment)
        {
            this.Name = Name;
            this.ID = Name.ToUpper();
            this.Comment = Comment;
            this.CurrencyRef = ScheduledAgent.PhoneCurrentCurrency.Copy();
        }
        /// <summary>
        /// Keeps ID, Category and the delete and update flags. Contact fields, location,
        /// OperationsAmount and TargetPostID revert to their initializers, and CurrencyRef becomes
        /// the phone's current currency rather than the original's.
        /// </summary>
        public Party Copy()
        {
            return new Party(this.Name, this.Comment) { ID = this.ID, Category = Category, bDeletable=bDeletable,bUpdatable=bUpdatable };
        }
        public static ListBAMObjects<Party> ListParties;

        /// <summary>
        /// Matching ignores case and space characters, so "Corner Shop" finds "cornershop". When
        /// nothing matches and bAddsInList is true, a new party keeps the name exactly as given and
        /// is appended to ListParties. Otherwise null is returned.
        /// </summary>
        public static Party Lookup(string Name,bool bAddsInList)
        {
            string nameupper = Name.ToUpper().Replace(" ", "");

            foreach (Party item in ListParties)
                if (item.Name.ToUpper().Replace(" ", "") == nameupper)
                    return item;

            Party p = null;

            if (bAddsInList)
            {
                p = new Party(Name, "");
                ListParties.AddItem(p);
            }

            return p;
        }
        /// <summary>
        /// Linear match on the idkey Guid, returning null when nothing matches.
        /// </summary>
        public static Party LookupByidkey(Guid id)
        {
            foreach (Party item in ListParties)
                if (item.idkey == id)
                    return item;

            return null;
        }
    }
    /// <summary>
    /// Declares a pair of conversions between a target object and an array of objects, one for each
    /// direction.
    /// </summary>
    public interface ISerializeObject
    {
        object[] Serialize(object target);
        object Deserialize(object[] data);
    }
}
