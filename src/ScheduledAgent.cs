/*
 * Runs the app's daily background work as a Windows Phone scheduled agent, then refreshes the
 * app's live tiles from the result. OnInvoke compares today with a date kept in application
 * settings and runs InvokeBAMAgentTask once per calendar day, unless that date could not be saved.
 * That task binds the static lists to their storage files, loads them, turns due periodic
 * operations into pending ones, rebuilds the reminder list, refreshes reports and balances, and
 * then updates every tile. Tile pictures are drawn into WriteableBitmaps on the dispatcher and
 * saved under /Shared/ShellContent. The tile updates are posted after that drawing, so they pick
 * up the picture paths. The static fields hold the loaded data that all of these steps share.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Threading;
using System.Linq;
using System.Globalization;

namespace BAMAgent
{
    /// <summary>
    /// Nearly all state is static, so every agent instance and every helper method works on the
    /// same loaded lists and settings.
    /// </summary>
    public class ScheduledAgent : Microsoft.Phone.Scheduler.ScheduledTaskAgent
    {
        // Set some static variables
        static volatile bool _classInitialized;
        public static string Version = "5.00";
        /// <summary>
        /// Set to true in LoadAllBAMData's finally block, so it means that loading was attempted,
        /// not that it succeeded.
        /// </summary>
        public static bool bAllBAMDataLoaded = false;

        // Directory and file names
        public static string FolderSettingsFile = "";
        /// <summary>
        /// Each folder constant below is paired with the file name constant of the same kind when
        /// InitListsIfNeeded builds the matching ListBAMObjects list.
        /// </summary>
        public static string FolderAccountFiles = "BAMDATA\\Accounts" ;
        public static string FolderTransactionsFile = "BAMDATA\\Transactions";
        public static string FolderPeriodicTransactionsFile = "BAMDATA\\PeriodicTransactions";
        public static string FolderBudgetsFile = "BAMDATA\\Budgets";
        public static string FolderDevisesFile = "BAMDATA\\Currencies";
        public static string FolderPostsFile = "BAMDATA\\Posts";
        public static string FolderPartiesFile = "BAMDATA\\Parties";
        public static string FolderReportsFile = "BAMDATA\\Reports";

        public static string SettingsFile = "BAMSettings";
        public static string ListAccountsFile = "AccountsList";
        public static string TransactionsFile = "Transactions";
        public static string PeriodicTransactionsFile = "PeriodicTransactions";
        public static string BudgetsFile = "Budgets";
        public static string DevisesFile = "Currencies";
        public static string PostsFile = "Posts";
        public static string PartiesFile = "Parties";
        public static string ReportsFile = "Reports";

        public static string BinExt = ".BIN";
        public static string NOTDEFINED = "(NOTDEFINED)";

        //Settings
        public static BAMSettings GlobalSettings = null;

        // Pending transactions and Periodic transactions
        public static ListBAMObjects<AccountOperation> ListPendingTransactions = null;
        public static ListBAMObjects<PeriodicOperation> ListPeriodicTransactions = null;
        /// <summary>
        /// Rebuilt on each run by CheckForOperationsToRemind. The app tile's count and its reminder
        /// picture are read from it.
        /// </summary>
        public static ListBAMObjects<AccountOperation> ListOperationsToRemind = null;
        /// <summary>
        /// Built from the phone's current culture by InitializeCurrentPhoneCurrency at the start of
        /// each agent run.
        /// </summary>
        public static Currency PhoneCurrentCurrency;
        
        public static bool bAddNewListItem = false;
        /// <summary>
        /// Holds "LastAgentProcessingDate", which InvokeBAMAgentTask writes and OnInvoke reads to
        /// limit processing to once per day.
        /// </summary>
        public static IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings ;

        #region Tile Management
        public static void UpdateAllTiles()
        {
            // update app's tiles:
            //  MainPage tile
            //  New Transaction tiles
            //  List by account or by type tiles
            UpdateAppTile();
            // Tiles are told apart by substrings of their navigation URI, and the first match
            // wins. Filter tiles and tiles with no URI are left unchanged.
            foreach (ShellTile tile in ShellTile.ActiveTiles)
            {
                // Each tile has its own try block, so a tile whose URI cannot be parsed does not
                // stop the remaining tiles from updating.
                try
                {
                    if (tile.NavigationUri != null && tile.NavigationUri.ToString().Contains("TileType=Page&TargetPage=NewTransactionPage"))
                    {
                        UpdateNewTransactionTile(tile);
                        continue;
                    }
                    if (tile.NavigationUri != null && tile.NavigationUri.ToString().Contains("TileType=MainList"))
                    {
                        UpdateMainPageListTile(tile);
                        continue;
                    }
                    if (tile.NavigationUri != null && tile.NavigationUri.ToString().Contains("TileType=AccountList"))
                    {
                        UpdateAccounListTile(tile);
                        continue;
                    }
                    if (tile.NavigationUri != null && tile.NavigationUri.ToString().Contains("TileType=Filter"))
                    {
                        continue;
                    }
                }
                catch { }
            }
            // clean background images from isolated storage that are no longer used
            try
            {
                // GetFileNames returns bare names, so the folder prefix is added back before
                // deleting. Only names starting with TileImg are swept, so the account and
                // reminder pictures written by this class are never removed here.
                string[] BackImageFileNames = IsolatedStorageFile.GetUserStoreForApplication().GetFileNames("Shared/ShellContent/TileImg*");
                foreach (string fileName in BackImageFileNames)
                {
                    bool bFound = false;
                    foreach (ShellTile tile in ShellTile.ActiveTiles)
                    {
                        // A picture is kept while any active tile's navigation URI contains its
                        // file name.
                        if (tile.NavigationUri.ToString().Contains(fileName))
                        {
                            bFound = true;
                        }
                    }
                    if (!bFound)
                    {
                        IsolatedStorageFile.GetUserStoreForApplication().DeleteFile("/Shared/ShellContent/" + fileName);
                    }
                }
            }
            catch { }
        }

        private static void UpdateAppTile()
        {
            try
            {
                Uri BackImageFileUri = new Uri("", UriKind.Relative);
                // Rendered on the dispatcher, as WriteableBitmap and TextBlock need the UI thread;
                // the update posted below sees the URI.
                if (ListOperationsToRemind.Count > 0)
                    Deployment.Current.Dispatcher.BeginInvoke(() => { BackImageFileUri = CreateRemindedOperationsTileBack(); });

                // The first entry of ShellTile.ActiveTiles is the application's primary tile.
                ShellTile AppTile = ShellTile.ActiveTiles.First();
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Count shows the number of reminded operations, and the picture URI is
                    // whatever the earlier posted render left.
                    AppTile.Update(new StandardTileData
                    {
                        Count = ListOperationsToRemind.Count,
                        BackBackgroundImage = BackImageFileUri,
                    });
                });
            }
            catch { }
        }

        public static void UpdateNewTransactionTile(ShellTile tile)
        {
            try
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // The badge on a new-transaction tile shows how many pending transactions
                    // exist.
                    tile.Update(new StandardTileData
                    {
                        Count = ListPendingTransactions.Count,
                    });
                });
            }
            catch { }
        }

        public static void UpdateMainPageListTile(ShellTile tile)
        {
            try
            {
                int ItemsCount = -1;
                string TileBackImageFile = "";

                // The fourth '&'-separated part of the URI holds the content selector after its
                // '='. A missing part or a non-numeric value throws, and the catch below leaves
                // the tile unchanged.
                string[] TileParams = tile.NavigationUri.ToString().Split(new char[] { '&' });
                int TileContent = int.Parse(TileParams[3].Split(new char[] { '=' })[1]);

                // 1 gives the number of accounts, 2 the number of pending transactions, 3 the
                // number of periodic transactions and 4 the number of upcoming operations. For 4 a
                // picture is also drawn.
                switch (TileContent)
                {
                    case 1:
                        ItemsCount = BAMAccount.ListAccounts.Count;
                        break;
                    case 2:
                        ItemsCount = ListPendingTransactions.Count;
                        break;
                    case 3:
                        ItemsCount = ListPeriodicTransactions.Count;
                        break;
                    case 4:
                        ItemsCount = Report.UpcomingOperations.QueryResult.Count;
                        // Runs on the dispatcher and assigns the captured TileBackImageFile. The
                        // update posted later reads that same variable, so it sees the file name,
                        // or "" when nothing was drawn.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            TileBackImageFile = CreateUpcomingOperationsTileBack(GlobalSettings.UpcomingTransactionTileMode, "TileImgUpcomingOperations",
                                                                                  Report.UpcomingOperations.QueryResult.OrderBy(UpcomingOperation =>UpcomingOperation.ProcessingDate));
                        });
                        break;
                }
                // A selector outside 1 to 4 leaves ItemsCount at -1, so the tile is not touched.
                if (ItemsCount == -1) return;

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    tile.Update(new StandardTileData
                    {
                        Count = ItemsCount,
                        BackBackgroundImage = (TileBackImageFile == "") ? new Uri("", UriKind.Relative) : new Uri("isostore:/Shared/ShellContent/" + TileBackImageFile, UriKind.Absolute),
                    });
                });
            }
            catch { }
        }

        public static void UpdateAccounListTile(ShellTile tile)
        {
            Uri BackImageFileUri = null;
            try
            {
                string backcontent = "";
                double TileAmount = 0;
                // The URI parts are read by position: the third holds the account Guid, the fourth
                // the content selector, and the fifth the name shown on the back. A malformed Guid
                // throws and ends in the catch below.
                string[] TileParams = tile.NavigationUri.ToString().Split(new char[] { '&' });
                string AccountID = TileParams[2].Split(new char[] { '=' })[1];
                int TileContent = int.Parse(TileParams[3].Split(new char[] { '=' })[1]);
                string TileAccountName = TileParams[4].Split(new char[] { '=' })[1];
                BAMAccount BankAccount = BAMAccount.LookUpAccount(new Guid(AccountID), false);
                // When the account is not found, the tile keeps its previous content.
                if (BankAccount == null) return;

                // 0, 1 and 2 show the account's balance, immediate balance and deferred balance as
                // text. 3 shows the balance at a specific date, either as text (tile mode 3) or as
                // a picture of upcoming operations (other modes). Any other selector leaves the
                // text empty and TileAmount at 0.
                switch (TileContent)
                {
                    case 0:
                        TileAmount = BankAccount.BalanceValue;
                        backcontent = TileAccountName + "\r\n\r\n" + GetFormatedAmount(TileAmount, BankAccount.Currency.Symbol);
                        break;
                    case 1:
                        TileAmount = BankAccount.ImmediateBalance;
                        backcontent =  TileAccountName + "\r\n\r\n" + GetFormatedAmount(TileAmount, BankAccount.Currency.Symbol);
                        break;
                    case 2:
                        TileAmount = BankAccount.DeferredBalance;
                        backcontent = TileAccountName + "\r\n\r\n" + GetFormatedAmount(TileAmount, BankAccount.Currency.Symbol);
                        break;
                    case 3:
                        TileAmount = BankAccount.BalanceAtSpecificDate;
                        if (GlobalSettings.AccountUpcomingTransactionTileMode == 3)
                        {
                            backcontent = TileAccountName + "\r\n\r\n" + GetFormatedAmount(TileAmount, BankAccount.Currency.Symbol);
                        }
                        else
                        {
                            // Rendered on the dispatcher, as WriteableBitmap and TextBlock need the
                            // UI thread. When the helper returns "" for an empty list, the URI equals
                            // the bare folder path; the check in the update posted below catches this.
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                BackImageFileUri = new Uri("isostore:/Shared/ShellContent/" + CreateUpcomingOperationsTileBack(GlobalSettings.AccountUpcomingTransactionTileMode, BankAccount.SelectableName + "_Upcoming",
                                                            BankAccount.ListUpcomingPeriodicOperations.OrderBy(UpcomingOperation => UpcomingOperation.ProcessingDate)), UriKind.Absolute);
                            });
                        }
                        break;
                }

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // With no picture, the fallback depends on the amount. For example, 12.5 gives
                    // /TileBkgEmpty.png, while 0 or -3 gives /TileBkgWarning.png.
                    if (BackImageFileUri == null || BackImageFileUri.OriginalString == "isostore:/Shared/ShellContent/")
                    {
                        BackImageFileUri = new Uri( (TileAmount > 0) ? "/TileBkgEmpty.png" : "/TileBkgWarning.png", UriKind.Relative);
                    }
                    // The back text is shown only when the settings ask for balance amounts on
                    // tiles; otherwise it is cleared.
                    tile.Update(new StandardTileData
                    {
                        BackContent = GlobalSettings.bAddBalanceAmountInTiles ? backcontent : "",
                        BackBackgroundImage = BackImageFileUri
                   });
                });
            }
            catch { }
        }

        /// <summary>
        ///   Create a Backtile of Bam Operations
        /// </summary>
        /// <param name="ContentMode"> 0: only the next transaction in detail, 1: the first two transactions
        /// with their amounts, 2: the captions of the first five transactions. </param>
        /// <param name="TileImageFile"> New Tile filename without ext (to be appended) </param>
        /// <param name="List"> The transactions to show </param>
        /// <returns>the name of the tile file with its extension but without any path, or "" if the list is empty or the picture could not be written </returns>
        public static string CreateUpcomingOperationsTileBack(int ContentMode, string TileImageFile, IEnumerable<AccountOperation> List)
        {
            
            try
            {
                int yoffset = 0;
                // The bitmap is 173 by 173 pixels, and the text blocks are 165 wide, which leaves
                // a small right margin.
                WriteableBitmap bitMap = new WriteableBitmap(173, 173);
                StackPanel contentPanel = new StackPanel();
                string sOperations = "Upcoming";
                // An empty list returns "" before anything is drawn or written.
                if (List.Count() == 0) return "";

                CultureInfo RefCulture = Thread.CurrentThread.CurrentCulture;
                // The title language is chosen by culture-name prefix, and any culture other than
                // fr, es or it keeps the English title.
                if (RefCulture.Name.StartsWith("fr")) sOperations = "A venir";
                if (RefCulture.Name.StartsWith("es")) sOperations = "Próximas";
                if (RefCulture.Name.StartsWith("it")) sOperations = "Future";

                TextBlock OperationsTitle = new TextBlock();
                OperationsTitle.Width = 165;
                OperationsTitle.Foreground = new SolidColorBrush(Colors.White);
                OperationsTitle.FontSize = 32;
                OperationsTitle.FontWeight = FontWeights.Normal;
                OperationsTitle.Text = sOperations;
                OperationsTitle.Margin = new Thickness(0, 0, 0, 0);
                contentPanel.Children.Add(OperationsTitle);
                // After the title, each entry's top margin is 15 plus a step times the number of
                // children already in the panel. For example, mode 2 gives 37, 59, 81, 103 and 125
                // for five entries.
                yoffset = 15;

                // In mode 0, and in any mode other than 0, 1 or 2, enm stays the whole list, so
                // the ellipsis check below never adds "...".
                IEnumerable<AccountOperation> enm = List;
                if (ContentMode == 0)
                {
                    AccountOperation Operation = List.First();
                    TextBlock textBlock = new TextBlock();
                    textBlock.Width = 165;
                    textBlock.Foreground = new SolidColorBrush(Colors.White);
                    textBlock.FontSize = 20;
                    textBlock.FontWeight = FontWeights.Normal;
                    textBlock.Text = "\r\n" + Operation.ProcessingDate.ToShortDateString() + "\r\n" + Operation.ListItemCaption + "\r\n" + Operation._Party.Name + "\r\n" + Operation.FormatedAmount;
                    textBlock.Margin = new Thickness(0, (22 * contentPanel.Children.Count) + yoffset, 0, 0);
                    contentPanel.Children.Add(textBlock);
                }
                if (ContentMode == 1)
                {
                    enm = List.Take(2);
                    foreach (AccountOperation Operation in enm)
                    {
                        TextBlock textBlock = new TextBlock();
                        textBlock.Width = 165;
                        textBlock.Foreground = new SolidColorBrush(Colors.White);
                        textBlock.FontSize = 20;
                        textBlock.FontWeight = FontWeights.Normal;
                        textBlock.Text = "- " + Operation.ListItemCaption + "\r\n  " + Operation.FormatedAmount + "\r\n\r\n";
                        // Mode 1 uses a 44 step because each entry takes three lines, giving
                        // margins of 59 and 103 for the two entries.
                        textBlock.Margin = new Thickness(0, (44 * contentPanel.Children.Count) + yoffset, 0, 0);
                        contentPanel.Children.Add(textBlock);
                    }
                }
                if (ContentMode == 2)
                {
                    enm = List.Take(5);
                    foreach (AccountOperation Operation in enm)
                    {
                        TextBlock textBlock = new TextBlock();
                        textBlock.Width = 165;
                        textBlock.Foreground = new SolidColorBrush(Colors.White);
                        textBlock.FontSize = 20;
                        textBlock.FontWeight = FontWeights.Normal;
                        textBlock.Text = "- " + Operation.ListItemCaption;
                        textBlock.Margin = new Thickness(0, (22 * contentPanel.Children.Count) + yoffset, 0, 0);
                        contentPanel.Children.Add(textBlock);
                    }
                }
                // "..." is added only when entries were cut off. For example, a list of 7 in mode
                // 2 shows 5 entries and the ellipsis.
                if (enm.Count() < List.Count())
                {
                    TextBlock textBlock = new TextBlock();
                    textBlock.Width = 165;
                    textBlock.Foreground = new SolidColorBrush(Colors.White);
                    textBlock.FontSize = 20;
                    textBlock.FontWeight = FontWeights.Normal;
                    textBlock.Text = "  ...";
                    textBlock.Margin = new Thickness(0, 150, 0, 0);
                    contentPanel.Children.Add(textBlock);
                }

                Rectangle background = new Rectangle();
                background.Width = 173;
                background.Height = 173;
                // The background uses the phone's accent colour and is rendered first, so the text
                // panel is drawn on top of it.
                background.Fill = new SolidColorBrush((Color)Application.Current.Resources["PhoneAccentColor"]);
                
                bitMap.Render(background, null);
                bitMap.Render(contentPanel, null);
                // Invalidate pushes the rendered elements into the bitmap's pixels before they are
                // saved.
                bitMap.Invalidate();

                using (IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The parameter itself gains the extension, so the name returned below
                    // includes ".png".
                    TileImageFile += ".png";
                    string localpath = "/Shared/ShellContent/" + TileImageFile;
                    // FileMode.Create replaces the previous picture of the same name. The image is
                    // encoded with SaveJpeg at quality 100.
                    using (var stream = new IsolatedStorageFileStream(localpath, FileMode.Create, FileAccess.Write, ISF))
                        bitMap.SaveJpeg(stream, 173, 173, 0, 100);
                }
            }
            catch { return ""; }

            return TileImageFile;
        }
      
        /// <summary>
        /// Called only when at least one reminded operation exists; List.First() would otherwise
        /// throw, and a failure returns the empty URI that clears the back picture.
        /// </summary>
        public static Uri CreateRemindedOperationsTileBack()
        {
            try
            {
                int yoffset = 0;
                WriteableBitmap bitMap = new WriteableBitmap(173, 173);
                StackPanel contentPanel = new StackPanel();

                string sOperations = "Reminder";
                CultureInfo RefCulture = Thread.CurrentThread.CurrentCulture;
                if (RefCulture.Name.StartsWith("fr")) sOperations = "Rappel";
                if (RefCulture.Name.StartsWith("es")) sOperations = "Recordatorio";
                if (RefCulture.Name.StartsWith("it")) sOperations = "Promemoria";

                // Sorted by processing date, so First() is the earliest reminder, which decides
                // both the " !" in the title and the red background.
                IEnumerable<AccountOperation> List = ListOperationsToRemind.OrderBy(OperationToRemind => OperationToRemind.ProcessingDate); 
                IEnumerable<AccountOperation> enm = List;

                TextBlock OperationsTitle = new TextBlock();
                OperationsTitle.Width = 165;
                OperationsTitle.Foreground = new SolidColorBrush(Colors.White);
                OperationsTitle.FontSize = 32;
                OperationsTitle.FontWeight = FontWeights.Normal;
                OperationsTitle.Text = sOperations + ((List.First().ProcessingDate < DateTime.Now.Date ) ? " !" : "");
                OperationsTitle.Margin = new Thickness(0, 0, 0, 0);
                contentPanel.Children.Add(OperationsTitle);
                yoffset = 15;

                // Uses the same three layouts as CreateUpcomingOperationsTileBack, selected here
                // by the reminder tile setting instead of a parameter.
                if (GlobalSettings.RemindedTransactionTileMode == 0)
                {
                    AccountOperation Operation = List.First();
                    TextBlock textBlock = new TextBlock();
                    textBlock.Width = 165;
                    textBlock.Foreground = new SolidColorBrush(Colors.White);
                    textBlock.FontSize = 20;
                    textBlock.FontWeight = FontWeights.Normal;
                    textBlock.Text = "\r\n" + Operation.ProcessingDate.ToShortDateString() + "\r\n" + Operation.ListItemCaption + "\r\n" + Operation._Party.Name + "\r\n" + Operation.FormatedAmount;
                    textBlock.Margin = new Thickness(0, (22 * contentPanel.Children.Count) + yoffset, 0, 0);
                    contentPanel.Children.Add(textBlock);
                }
                if (GlobalSettings.RemindedTransactionTileMode == 1)
                {
                    enm = List.Take(2);
                    foreach (AccountOperation Operation in enm)
                    {
                        TextBlock textBlock = new TextBlock();
                        textBlock.Width = 165;
                        textBlock.Foreground = new SolidColorBrush(Colors.White);
                        textBlock.FontSize = 20;
                        textBlock.FontWeight = FontWeights.Normal;
                        textBlock.Text = "- " + Operation.ListItemCaption  + "\r\n  " + Operation.FormatedAmount + "\r\n\r\n";
                        textBlock.Margin = new Thickness(0, (44 * contentPanel.Children.Count) + yoffset, 0, 0);
                        contentPanel.Children.Add(textBlock);
                    }
                }
                if (GlobalSettings.RemindedTransactionTileMode == 2)
                {
                    enm = List.Take(5);
                    foreach (AccountOperation Operation in enm)
                    {
                        TextBlock textBlock = new TextBlock();
                        textBlock.Width = 165;
                        textBlock.Foreground = new SolidColorBrush(Colors.White);
                        textBlock.FontSize = 20;
                        textBlock.FontWeight = FontWeights.Normal;
                        textBlock.Text = "- " + Operation.ListItemCaption;
                        textBlock.Margin = new Thickness(0, (22 * contentPanel.Children.Count) + yoffset, 0, 0);
                        contentPanel.Children.Add(textBlock);
                    }
                }
                // Compared with the full reminder count. For example, 3 reminders in mode 1 show 2
                // entries and "...".
                if (enm.Count() < ListOperationsToRemind.Count)
                {
                    TextBlock textBlock = new TextBlock();
                    textBlock.Width = 165;
                    textBlock.Foreground = new SolidColorBrush(Colors.White);
                    textBlock.FontSize = 20;
                    textBlock.FontWeight = FontWeights.Normal;
                    textBlock.Text = "  ...";
                    textBlock.Margin = new Thickness(0, 150, 0, 0);
                    contentPanel.Children.Add(textBlock);
                }

                Rectangle background = new Rectangle();
                background.Width = 173;
                background.Height = 173;
                // When the earliest reminder is dated before today, the background is red;
                // otherwise it uses the accent colour.
                background.Fill = new SolidColorBrush((List.First().ProcessingDate < DateTime.Now.Date ) ? Colors.Red : (Color)Application.Current.Resources["PhoneAccentColor"]);

                bitMap.Render(background, null);
                bitMap.Render(contentPanel, null);
                bitMap.Invalidate();

                using (IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Every run writes to the same fixed file name, which replaces the last
                    // reminder picture.
                    string localpath = "/Shared/ShellContent/ReminderOperations.png";
                    using (var stream = new IsolatedStorageFileStream(localpath, FileMode.Create, FileAccess.Write, ISF))
                        bitMap.SaveJpeg(stream, 173, 173, 0, 100);
                }
            }
            catch { return new Uri("", UriKind.Relative); }

            return new Uri("isostore:/Shared/ShellContent/ReminderOperations.png", UriKind.Absolute);
        }
        #endregion

        /// <summary>
        /// The order of the steps matters. Lists must be bound to their files before loading.
        /// Settings must be loaded before the reminder horizon is read. Pending operations must be
        /// complete before balances and tiles are computed.
        /// </summary>
        public static void InvokeBAMAgentTask()
        {
            InitListsIfNeeded("");
            InitializeCurrentPhoneCurrency();

            LoadAllBAMData();
            
            CheckForPeriodicOperationsToImpute();
            CheckForOperationsToRemind();
            Report.UpcomingOperations.Process();
            BAMAccount.UpdateBalancesOfAllAccounts();
            UpdateAllTiles();
            try
            {
                // Storing only the date part makes OnInvoke's comparison skip any later run on the
                // same day. When saving fails, the next run repeats the work.
                appSettings["LastAgentProcessingDate"] = DateTime.Now.Date;
                appSettings.Save();
            }
            catch { }
        }

        private static void CheckForPeriodicOperationsToImpute()
        {
            ObservableCollection<AccountOperation> ListUpcomingOperations = new ObservableCollection<AccountOperation>();
            // Collects the periodic occurrences due up to now. Only the non-forecast ones become
            // real pending transactions.
            PeriodicOperation.ProcessUpcomingPeriodicOperations(ListUpcomingOperations, DateTime.Now, true, false);
            foreach (AccountOperation Operation in ListUpcomingOperations)
            {
                if (Operation.bForecastOperation == false) Operation.AddInPendingList();
            }
        }

        private static void CheckForOperationsToRemind()
        {
            ObservableCollection<AccountOperation> ListUpcomingOperations = new ObservableCollection<AccountOperation>();
            // Looks ahead by DaysBeforeToRemind. For example, with 3 days, occurrences due within
            // the next three days are added to the pending list early, so they can be reminded.
            PeriodicOperation.ProcessUpcomingPeriodicOperations(ListUpcomingOperations, DateTime.Now.AddDays(GlobalSettings.DaysBeforeToRemind), true, true);
            foreach (AccountOperation Operation in ListUpcomingOperations)
            {
                if (Operation.bForecastOperation == false) Operation.AddInPendingList();
            }
            try
            {
                // The horizon keeps the current time of day. For example, a run at 10:00 with 3
                // days includes an operation dated three days ahead at midnight. There is no lower
                // bound, so overdue reminders stay in the list.
                DateTime MaxDateToRemindFor = DateTime.Now.AddDays(GlobalSettings.DaysBeforeToRemind);
                // Replaced with a new list rather than cleared, so reminders from an earlier run
                // never remain.
                ListOperationsToRemind = new ListBAMObjects<AccountOperation>();
                foreach (AccountOperation PendingT in ListPendingTransactions)
                {
                    if (PendingT.Reminder == true && PendingT.ProcessingDate <= MaxDateToRemindFor) ListOperationsToRemind.Add(PendingT);
                }
            }
            catch { }
        }

        public static string GetFormatedAmount(double amount, string  CurrencySymbol)
        {
            // Dollar amounts use en-US currency format, so 1234.5 gives "$1,234.50". Other symbols
            // are appended to a two-decimal number in the current culture, for example "1234,50€"
            // under a French culture, with no group separator.
            if (CurrencySymbol == "$")
            {
                NumberFormatInfo f = new CultureInfo("en-US").NumberFormat;
                return String.Format(f, "{0:C}", amount);
            }
            else return String.Format("{0:F2}", amount) + CurrencySymbol ;
            
        }

        public static PaymentType GetDefaultPaymentType()
        {
            // The default payment type is copied from the last account in the list. With no
            // accounts, it comes from a newly constructed account's defaults. Either way,
            // ListPaymentTypes must hold at least one entry.
            if (BAMAccount.ListAccounts.Count > 0 ) 
            {
                BAMAccount Account = BAMAccount.ListAccounts[BAMAccount.ListAccounts.Count - 1];
                return Account.ListPaymentTypes[0].Copy();
            }
            else return (new BAMAccount()).ListPaymentTypes[0].Copy();
        }

        static void InitListsIfNeeded (string ListType)
        {
            // Initialize from persistent storage
            BAMAccount.ListAccounts = new ListBAMObjects<BAMAccount>(ScheduledAgent.FolderAccountFiles, ScheduledAgent.ListAccountsFile, false);
            // These lists are only bound to their folder and file names here. Their contents are
            // read later by DeSerializeBAMData.
            ScheduledAgent.ListPendingTransactions = new ListBAMObjects<AccountOperation>(ScheduledAgent.FolderTransactionsFile, ScheduledAgent.TransactionsFile, false);
            ScheduledAgent.ListPeriodicTransactions = new ListBAMObjects<PeriodicOperation>(ScheduledAgent.FolderPeriodicTransactionsFile, ScheduledAgent.PeriodicTransactionsFile, true);
            Currency.ListCurrencies = new ListBAMObjects<Currency>(ScheduledAgent.FolderDevisesFile, ScheduledAgent.DevisesFile, true);
        }

        private static void InitializeCurrentPhoneCurrency ()
        {
        // Define use Currency
        CultureInfo RefCulture = Thread.CurrentThread.CurrentCulture;
        // The region is taken from the current culture's name. For example, fr-FR gives the ISO
        // code EUR and the symbol €.
        RegionInfo UserRegionInfo = new RegionInfo(RefCulture.Name);
        ScheduledAgent.PhoneCurrentCurrency = new Currency(UserRegionInfo.ISOCurrencySymbol, UserRegionInfo.DisplayName, UserRegionInfo.CurrencySymbol);
        }


  
        /// <remarks>
        /// ScheduledAgent constructor, initializes the UnhandledException handler
        /// </remarks>
        public ScheduledAgent()
        {
            // The volatile static flag makes only the first agent instance in the process
            // subscribe the handler, so it is not added twice.
            if (!_classInitialized)
            {
                _classInitialized = true;
                // Subscribe to the managed exception handler
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    // The subscription is made through the dispatcher, like the other work in this
                    // class that touches Application.Current.
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        /// Code to execute on Unhandled Exceptions
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // The handler only breaks into an attached debugger. It does not mark the exception
            // handled.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred, break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Called by the system when the background task is executed.
        /// </summary>
        /// <remarks>
        /// A call to NotifyComplete is required to signal the system that the task has completed. 
        /// </remarks>
        protected override void OnInvoke(Microsoft.Phone.Scheduler.ScheduledTask task)
        {
            DateTime LastProcessingDate = DateTime.MinValue;
            try
            {
                // A missing key throws and is caught, which leaves MinValue. As a result, the
                // first run on a phone always processes.
                LastProcessingDate = (DateTime)IsolatedStorageSettings.ApplicationSettings["LastAgentProcessingDate"];
            }
            catch { }

            if (DateTime.Now.Date != LastProcessingDate)
            {
                InvokeBAMAgentTask();
            }
            
            // NotifyComplete is reached whether or not the daily work ran; InvokeBAMAgentTask
            // swallows most failures internally, but an exception escaping it would skip this
            // call. It is posted behind the tile updates, as the phone may end the agent once it
            // is called.
            Deployment.Current.Dispatcher.BeginInvoke(() => NotifyComplete());
        }

        #region Serialization data and Deserialization data functions
        /// <summary>
        /// The order is required, as the note below says: settings first, then accounts, so pending
        /// and periodic transactions and currencies load after the data they may refer to; the
        /// upcoming filter is built last from the loaded lists.
        /// </summary>
        public static void DeSerializeBAMData()
        {
            // Carefull, the deserialization order is important !
            BAMSettings.Deserialize(false);
            BAMAccount.ListAccounts.Deserialize(false);
            ScheduledAgent.ListPendingTransactions.Deserialize(false);
            ScheduledAgent.ListPeriodicTransactions.Deserialize(true);
            Currency.ListCurrencies.Deserialize(true);
            // The upcoming filter is built from lists that are already loaded, so it must stay
            // last.
            Report.CreateUpcomingFilter();
        }

         public static void LoadAllBAMData()
        {
            try
            {
                // An exception stops the remaining deserialization steps, so lists after the
                // failing one keep the empty state from InitListsIfNeeded.
                DeSerializeBAMData();
            }
            catch { ;}
            finally { bAllBAMDataLoaded = true; }
        }

        /// <summary>
        /// Create a folder if is not exists
        /// </summary>
        
        public static void CreateFoldersIfNeeded (string FolderPath)
        {
            // Creates the folder in the application's isolated storage, the same store used for
            // the tile pictures.
            IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication();
            ISF.CreateDirectory(FolderPath);
        }

        #endregion
    }
}
