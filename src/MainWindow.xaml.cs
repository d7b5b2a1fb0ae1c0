/*
 * Collects a thread count and a digit count, builds a random decimal string Q that ends in an even
 * digit or reads Q from a file, and hands it to gcLib.Prime to look for P1 and P2. In large-digit
 * mode only the digit count goes to the library. Bound properties raise PropertyChanged for the
 * XAML, and ReadFromFile, AllowLargeDigits and Calculating cascade into BrowseFile, ResultsToFile,
 * IsDigitsReadOnly and NotCalculating. Button_Click validates the input and then awaits
 * FindGBPairAsync, which runs on a thread-pool thread while Stop_Click sets Stopped and kills "gc"
 * processes. Export writes the results to a text file, and settings are saved on close.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using gcLib;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls.Primitives;

namespace gccWpf
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Used both as the smallest thread count accepted and as the multiplier applied to
        /// Environment.ProcessorCount when no saved value exists.
        /// </summary>
        private const uint NumThreadsPerProcessor = 2;
        public uint NumThreadsPerCore { get; set; }

        private bool _IsDigitsReadOnly;
        public bool IsDigitsReadOnly
        {
            get { return _IsDigitsReadOnly; }
            set
            {
                _IsDigitsReadOnly = value;
                OnPropertyChanged("IsDigitsReadOnly");
            }
        }

        private bool _ReadFromFile = Properties.Settings.Default.ReadFromFile;
        public bool ReadFromFile
        {
            get { return _ReadFromFile; }
            set
            {
                // Turning file input on also enables browsing, turns AllowLargeDigits off and so
                // clears ResultsToFile. The nested setter does not call back here, because it only
                // reacts when its new value is true.
                BrowseFile = _ReadFromFile = value;
                
                if (_ReadFromFile && AllowLargeDigits)
                {
                    AllowLargeDigits = false;
                }
                SetDigitsReadOnly();
                OnPropertyChanged("ReadFromFile");
            }
        }

        /// <summary>
        /// The Digits box is read-only whenever Q comes from a file or a run is in progress; the
        /// ReadFromFile and Calculating setters both call this, so a change to either one
        /// re-evaluates it.
        /// </summary>
        void SetDigitsReadOnly()
        {
            if (ReadFromFile)
            {
                IsDigitsReadOnly = true;
                return;
            }
            if (Calculating)
            {
                IsDigitsReadOnly = true;
                return;
            }
            IsDigitsReadOnly = false;
        }

        private bool _BrowseFile;
        public bool BrowseFile
        {
            get { return _BrowseFile; }
            set
            {
                _BrowseFile = value;
                OnPropertyChanged("BrowseFile");
            }
        }

        private bool _AllowLargeDigits = Properties.Settings.Default.AllowLargeDigits;
        public bool AllowLargeDigits
        {
            get { return _AllowLargeDigits; }
            set
            {
                // ResultsToFile follows every change to this flag, so turning large digits off
                // also clears it. ResultsToFile reaches TestGC as 1 or 0.
                ResultsToFile = _AllowLargeDigits = value;
                if (_AllowLargeDigits && ReadFromFile)
                {
                    ReadFromFile = false;
                }
                OnPropertyChanged("AllowLargeDigits");
            }
        }

        private bool _ResultsToFile = Properties.Settings.Default.ResultsToFile;
        public bool ResultsToFile
        {
            get { return _ResultsToFile; }
            set
            {
                _ResultsToFile = value;
                OnPropertyChanged("ResultsToFile");
            }
        }
        /// <summary>
        /// These four raise no PropertyChanged. The code writes tbDigits.Text directly and shows Q,
        /// P1 and P2 through the *Small copies.
        /// </summary>
        public ulong Digits { get; set; }
        public string Q { get; set; }
        public string P1 { get; set; }
        public string P2 { get; set; }

        private bool _GCIsFalse;
        public bool GCIsFalse
        {
            get { return _GCIsFalse; }
            set
            {
                _GCIsFalse = value;
                OnPropertyChanged("GCIsFalse");
            }
        }

        private bool _CalcSucceeded;
        public bool CalcSucceeded
        {
            get { return _CalcSucceeded; }
            set
            {
                _CalcSucceeded = value;
                OnPropertyChanged("CalcSucceeded");
            }
        }

        private bool _CalcFailed;
        public bool CalcFailed
        {
            get { return _CalcFailed; }
            set
            {
                _CalcFailed = value;
                OnPropertyChanged("CalcFailed");
            }
        }

        /// <summary>
        /// With _SmallLimit at 503, GetSmall keeps the first 500 characters and this many trailing
        /// ones.
        /// </summary>
        const int _SmallTailLength = 3;
        private string _QSmall = string.Empty;
        public string QSmall
        {
            get { return _QSmall; }
            set
            {
                _QSmall = value;
                OnPropertyChanged("QSmall");
            }
        }

        private string _P1Small = string.Empty;
        public string P1Small
        {
            get { return _P1Small; }
            set
            {
                _P1Small = value;
                OnPropertyChanged("P1Small");
            }
        }

        private string _P2Small = string.Empty;
        public string P2Small
        {
            get { return _P2Small; }
            set
            {
                _P2Small = value;
                OnPropertyChanged("P2Small");
            }
        }

        private string _Status = string.Empty;
        public string Status
        {
            get { return _Status; }
            set 
            {
                _Status = value;
                OnPropertyChanged("Status");
            }
        }
       
        private string _ExecTime = string.Empty;
        public string ExecTime
        {
            get { return _ExecTime; }
            set 
            {
                _ExecTime = value;
                OnPropertyChanged("ExecTime");
            }
        }

        /// <summary>
        /// Set by Stop_Click on the UI thread and polled on the worker thread by GenerateDigits and
        /// FindGBPairAsync; cleared when each run ends.
        /// </summary>
        public bool Stopped { get; set; }

        private const int _SmallLimit = 503;

        /// <summary>
        /// Set true on the dispatcher before the worker starts and false at the worker's end;
        /// Button_Click, Export_Click and Reset_Click return early while it is true.
        /// </summary>
        private bool _Calculating;
        public bool Calculating
        {
            get { return _Calculating; }
            set
            {
                _Calculating = value;
                SetDigitsReadOnly();
                NotCalculating = !_Calculating;                
                OnPropertyChanged("Calculating");                
            }
        }

        /// <summary>
        /// Starts true to match _Calculating being false, because the Calculating setter does not
        /// run during construction.
        /// </summary>
        private bool _NotCalculating = true;
        public bool NotCalculating
        {
            get { return _NotCalculating; }
            set
            {
                _NotCalculating = value;
                OnPropertyChanged("NotCalculating");
            }
        }

        /// <summary>
        /// Measures the run; the timer copies the elapsed time into ExecTime once a second.
        /// </summary>
        private readonly Stopwatch _stopwatch = new Stopwatch();

        private DispatcherTimer _timer;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = this;
            InitDigitsAndNumThreadsPerCore();
            Q = string.Empty;
            P1 = string.Empty;
            P2 = string.Empty;

            // The timer is created here on the UI thread, so its Tick handler runs on this
            // window's dispatcher.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += Timer_Tick;
            // Turns off hardware-accelerated rendering for the whole process.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;            
        }

        /// <summary>
        /// Loads the saved thread and digit counts and uses defaults when a value is zero or reset
        /// is true. For example, with 8 logical processors and no saved value, NumThreadsPerCore
        /// becomes 8 * 2 = 16, and Digits becomes 1000.
        /// </summary>
        private void InitDigitsAndNumThreadsPerCore(bool reset = false)
        {
            NumThreadsPerCore = Properties.Settings.Default.NumThreadsToUsePerCore;
            if (NumThreadsPerCore == 0 | reset)
            {
                try
                {
                    NumThreadsPerCore = (uint)(Environment.ProcessorCount * NumThreadsPerProcessor);
                }
                catch
                { }

                // Any result below 2 or above int.MaxValue is replaced by 130.
                if (NumThreadsPerCore < NumThreadsPerProcessor || NumThreadsPerCore > int.MaxValue)
                {
                    NumThreadsPerCore = 130;
                }
            }

            tbNumThreadsPerCore.Text = NumThreadsPerCore.ToString();

            Digits = Properties.Settings.Default.Digits;

            if (Digits == 0 | reset)
            {
                Digits = 1000;
            }

            tbDigits.Text = Digits.ToString();
            tbDigits.Focus();
        }

        /// <summary>
        /// Resets the window for Reset_Click. It clears the options, reloads the defaults while
        /// ignoring the saved settings, empties the results and status, collapses the options panel
        /// and kills leftover "gc" processes.
        /// </summary>
        private void Init()
        {
            ReadFromFile = false;
            AllowLargeDigits = false;
            ResultsToFile = false;
            InitDigitsAndNumThreadsPerCore(true);
            IsDigitsReadOnly = false;
            QSmall = Q = string.Empty;
            P1Small = P1 = string.Empty;
            P2Small = P2 = string.Empty;
            Status = string.Empty;
            ExecTime = string.Empty;
            GCIsFalse = false;
            CalcSucceeded= false;
            CalcFailed = false;
            Stopped = false;    
            Calculating = false;
            expOptions.IsExpanded = false;
            try
            {
                ((App)App.Current).KillGC();
            }
            catch
            { }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Formats as days:hours:minutes:seconds.milliseconds, so 1 minute 5.25 seconds shows
            // as "00:00:01:05.250".
            ExecTime = string.Format("{0:00}:{1:00}:{2:00}:{3:00}.{4:000}", _stopwatch.Elapsed.Days, _stopwatch.Elapsed.Hours,
                _stopwatch.Elapsed.Minutes, _stopwatch.Elapsed.Seconds, _stopwatch.Elapsed.Milliseconds);
        }

        /// <summary>
        /// Strings of up to 503 characters are returned as they are. Longer ones become the first
        /// 500 characters, "..." and the last 3, so a 600-character Q becomes a 506-character
        /// display string.
        /// </summary>
        private string GetSmall(string big)
        {
            string ret = string.Empty;
            if (big.Length > _SmallLimit)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(big.Substring(0, _SmallLimit - _SmallTailLength));
                sb.Append("...");
                sb.Append(big.Substring(big.Length - _SmallTailLength, _SmallTailLength));
                ret = sb.ToString();
                sb.Clear();
            }
            else
            {
                ret = big;
            }
            return ret;
        }

        private async Task FindGBPairAsync()
        {
            // Calculating is set here, on the dispatcher thread, so that a second click sees it.
            // The rest of the run, including setting bound properties, executes on a thread-pool
            // thread. WPF marshals PropertyChanged for scalar bindings, but controls are accessed
            // only through Dispatcher.Invoke.
            Calculating = true;
            await Task.Run(() =>
            {
                // Reset before the timer starts, so the display shows zero at once instead of the
                // previous run's time.
                ExecTime = "00:00:00:00.000";
                _timer.Start();
                _stopwatch.Restart();

                // Ends any "gc" processes still running before this run begins.
                try
                {
                    ((App)App.Current).KillGC();
                }
                catch
                { }

                GCIsFalse = false;
                CalcSucceeded = false;
                CalcFailed = false;

                try
                {
                    // In file mode Q keeps the value loaded by Browse_Click_1; otherwise it is
                    // cleared here and regenerated below.
                    if (!ReadFromFile)
                    {
                        QSmall = Q = string.Empty;
                    }

                    P1Small = P1 = string.Empty;
                    P2Small = P2 = string.Empty;
                    // At this point Q may be empty, so the summary can briefly show a Q length of
                    // 0 until GenerateDigits fills it.
                    SetStatus();

                    if (!ReadFromFile)
                    {
                        GenerateDigits();
                    }

                    // Stopped can be set while GenerateDigits loops; in that case the library is
                    // never called.
                    if (Stopped)
                    {
                        SetStatusOnExceptionOrStopped(calcStoppedMessage);
                    }
                    else
                    {
                        // Shows "Calculating..." in place of the P1 and P2 lengths, or after the
                        // digit count in large-digit mode.
                        SetStatus(true);

                        gcLib.Prime prime = new gcLib.Prime();
                        int ret = 0;
                        // In large-digit mode no Q is generated. Only Digits, the results-to-file
                        // flag and the thread count go to TestGC, and its own status text is shown
                        // as it is returned.
                        if (AllowLargeDigits)
                        {
                            string status = string.Empty;
                            prime.TestGC(Digits, ResultsToFile ? 1 : 0, out status, out ret, NumThreadsPerCore);
                            if (ret > 0)
                            {
                                CalcSucceeded = true;
                            }
                            else
                            {
                                GCIsFalse = true;
                            }
                            Status = status;
                        }
                        else
                        {
                            string sp1 = string.Empty;
                            string sp2 = string.Empty;
                            // ret > 0 means a pair was found, and sp1 and sp2 hold P1 and P2 as
                            // decimal strings.
                            prime.GetGBPairUsingRM(Q, 0, out sp1, out sp2, out ret, NumThreadsPerCore);
                            if (ret > 0)
                            {                     
                                P1 = sp1;
                                P1Small = GetSmall(P1);
                                P2 = sp2;
                                P2Small = GetSmall(P2);
                                CalcSucceeded = true;

                                SetStatus();
                                Status += "\nSuccess.";

                                // Scrolling touches controls, so it runs on the dispatcher.
                                // SystemIdle priority puts it after the pending binding updates of
                                // the new text. Invoke blocks the worker until the scroll is done.
                                this.Dispatcher.Invoke(() =>
                                {
                                    try
                                    {
                                        tbQSmall.ScrollToEnd();
                                        tbP1Small.ScrollToEnd();
                                        tbP2Small.ScrollToEnd();
                                        tbStatus.ScrollToEnd();
                                    }
                                    catch
                                    { }
                                }, DispatcherPriority.SystemIdle);
                            }
                            else
                            {
                                GCIsFalse = true;
                                Status = "Goldbach Conjecture is false for the even natural number, Q. "
                                    + "Click on 'Export...' button and examine Q in the saved file.";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // While Stopped is true, any exception is reported as the stop message and
                    // CalcFailed stays false.
                    if (!Stopped)
                    {
                        CalcFailed = true;
                    }
                    SetStatusOnExceptionOrStopped(Stopped ? calcStoppedMessage : ex.Message);
                }
                // Cleanup runs after success, a missing pair, a stop or an exception alike,
                // because the catch above takes every exception.
                try
                {
                    ((App)App.Current).KillGC();
                }
                catch
                { }
                _stopwatch.Stop();
                _timer.Stop();

                // Stopped is cleared before Calculating turns false, so a new run started after
                // that point begins with Stopped false.
                Stopped = false;
                Calculating = false;
            });            
        }

        const string calcStoppedMessage = "Calculation stopped by user.";

        /// <summary>
        /// In large-digit mode this shows the digit count and the message. Otherwise it clears P1
        /// and P2, rebuilds the length summary with both lengths at 0, and appends the message on a
        /// new line, for example "P2 length: 0" followed by "Calculation stopped by user."
        /// </summary>
        private void SetStatusOnExceptionOrStopped(string message)
        {
            if (AllowLargeDigits)
            {
                Status = string.Format("Digits: {0}\n{1}", Digits, message);
                return;
            }
            P1Small = P1 = string.Empty;
            P2Small = P2 = string.Empty;
            SetStatus();
            StringBuilder sb = new StringBuilder();
            sb.Append(Status);
            sb.AppendLine();
            sb.Append(message);
            Status = sb.ToString();

            // Called from the worker thread, so the scroll is marshalled through
            // Dispatcher.Invoke; any failure there is ignored.
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        tbStatus.ScrollToEnd();
                    }
                    catch
                    { }
                }, DispatcherPriority.SystemIdle);
            }
            catch
            { }
        }

        /// <summary>
        /// Without enteringGc the summary shows the current lengths; with it, both P lengths read
        /// "Calculating...", and large-digit mode shows "Calculating..." or "Success." after the
        /// digit count.
        /// </summary>
        private void SetStatus(bool enteringGc = false)
        {
            if (AllowLargeDigits)
            {
                Status = string.Format("Digits: {0}\n{1}", Digits, enteringGc ? "Calculating..." : "Success.");
                return;
            }
            Status = string.Format("Q length:  {0}\nP1 length: {1}\nP2 length: {2}", Q.Length, enteringGc ? "Calculating..." : P1.Length,
                                    enteringGc ? "Calculating..." : P2.Length);
        }

        /// <summary>
        /// Appends random 10-digit blocks until there are at least Digits characters or Stopped is
        /// set, then cuts the string to Digits characters. For Digits = 25, three blocks give 30
        /// characters, and 25 of them are kept.
        /// </summary>
        private void GenerateDigits()
        {
            if (AllowLargeDigits)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();

            do
            {
                Random rand = new Random();
                int numberOfDigits = 10;
                long min = (long)Math.Pow(10, (numberOfDigits - 1));
                long max = (long)Math.Pow(10, numberOfDigits) - 1;

                // With min 1000000000 and an upper bound of 9999999999 that is never returned,
                // each block has exactly 10 digits.
                long longnum = Math.Abs(rand.NextInt64(min, max));

                sb.Append(longnum.ToString());
            } while ((ulong)sb.Length < Digits && !Stopped);

            // A stopped loop may leave fewer than Digits characters, so indexing and truncating
            // happen only when no stop was requested.
            if (!Stopped)
            {
                int lastDigit = 0;

                try
                {
                    // When the loop was not stopped it produced at least Digits characters, so
                    // this index is in range. A failed parse leaves 0, which is even and changes
                    // nothing.
                    lastDigit = int.Parse(sb[(int)Digits - 1].ToString());
                }
                catch
                { }

                if (lastDigit % 2 != 0)
                {
                    // Makes the last digit even: an odd digit up to 7 gets 1 added, and 9 becomes
                    // 8, so 7 becomes 8.
                    lastDigit = lastDigit <= 8 ? lastDigit + 1 : lastDigit - 1;
                    sb[(int)Digits - 1] = lastDigit.ToString()[0];
                }

                Random rand1 = new Random();
                if (sb.Length > 1)
                {
                    int firstDigit = rand1.Next(1, 10);
                    sb[0] = firstDigit.ToString()[0];
                }

                Q = sb.ToString(0, (int)Digits);
                sb.Clear();

                // For Digits = 1, Q becomes 4, 6 or 8, because Next(1, 4) returns 1 to 3.
                if (Q.Length == 1)
                {
                    int num = rand1.Next(1, 4) * 2 + 2;
                    Q = num.ToString();
                }
                QSmall = GetSmall(Q);
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        tbQSmall.ScrollToEnd();
                    }
                    catch
                    { }
                }, DispatcherPriority.SystemIdle);
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Checks that the thread count is from 2 to int.MaxValue, checks the digit count, and in
        /// file mode requires a loaded Q, all before awaiting the run. The Calculating check stops
        /// a second run from starting while one is active.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Calculating)
            {
                return;
            }

            string snum = tbNumThreadsPerCore.Text.Trim();           
            // Commas and spaces are removed so that "1,000" parses as 1000. A parse failure leaves
            // ul at 0, which the range check then rejects.
            snum = tbNumThreadsPerCore.Text.Replace(",", "").Replace(" ", "");
            ulong ul = 0;
            try
            {
                ul = ulong.Parse(snum);
            }
            catch
            { }
            if (string.IsNullOrEmpty(snum) || ul < NumThreadsPerProcessor || ul > int.MaxValue)
            {
                MessageBox.Show(this, "The number of threads to use per core must be greater than one and " +
                                    "less than 2,147,483,648.",
                                    this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                tbNumThreadsPerCore.Focus();
                return;
            }
            NumThreadsPerCore = (uint)ul;

            snum = tbDigits.Text.Trim();
            snum = tbDigits.Text.Replace(",", "").Replace(" ", "");
            ul = 0;
            try
            {
                ul = ulong.Parse(snum);
            }
            catch
            { }

            // Large-digit mode accepts up to int.MaxValue digits. Otherwise the lower limit below
            // applies, and its message points to the options that raise it.
            if (AllowLargeDigits)
            {
                if (string.IsNullOrEmpty(snum) || ul == 0 || ul > int.MaxValue)
                {
                    MessageBox.Show(this, "The input digit size must be greater than zero and less than 2,147,483,648.",
                                        this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    tbDigits.Focus();
                    return;
                }
            }
            else if (string.IsNullOrEmpty(snum) || ul == 0 || ul > 1073739772)
            {
                string sMessage = "The input digit size must be greater than zero and less than 1,073,739,773.";
                sMessage += "\n\nIf you want to specify a larger value, check the checkbox \"Allow Large Digits\" ";
                sMessage += "in Options and optionally check the checkbox \"Results to File\" to see the values of ";
                sMessage += "Q, P1, and P2 in the resulting file.";
                MessageBox.Show(this, sMessage, this.Title, MessageBoxButton.OK, MessageBoxImage.Information);                                    
                tbDigits.Focus();
                return;
            }

            Digits = ul;
            // In file mode the Digits box is read-only and holds Q's length from Browse_Click_1.
            // An empty QSmall means no file has been loaded yet.
            if (ReadFromFile && string.IsNullOrEmpty(QSmall))
            {
                MessageBox.Show(this, "Please set the value of Q by reading it from a file.",
                                         this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                expOptions.IsExpanded = true;       
                btnBrowse.Focus();
                return;
            }

            await FindGBPairAsync();
        }

        /// <summary>
        /// During a run, this restores the window and asks for confirmation, and a "No" cancels the
        /// close. Otherwise it saves the options and counts to user settings and kills "gc"
        /// processes. The running task is not awaited.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool bOkToClose = true;

            if (Calculating)
            {
                if (this.WindowState == WindowState.Minimized) this.WindowState = WindowState.Normal;
                this.Activate();  // bring to foreground
                if (MessageBox.Show(this, "\"Find GB Pair\" in progress. Continue closing?",
                                         this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    bOkToClose = false;
                    e.Cancel = true;
                    return;
                }
            }

            if (bOkToClose)
            {
                Properties.Settings.Default.ReadFromFile = ReadFromFile;
                Properties.Settings.Default.AllowLargeDigits = AllowLargeDigits;
                Properties.Settings.Default.ResultsToFile = ResultsToFile;
                Properties.Settings.Default.NumThreadsToUsePerCore = NumThreadsPerCore;
                Properties.Settings.Default.Digits = Digits;
                Properties.Settings.Default.Save();
                try
                {
                    ((App)App.Current).KillGC();
                }
                catch
                { }
            }
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            if (!Calculating)
            {
                return;
            }

            if (MessageBox.Show(this, "Are you sure you want to stop the calculation?",
                                        this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Calculating is checked again because the run may have ended while the
                // confirmation box was open.
                if (Calculating)
                {
                    Stopped = true;
                }

                // Besides setting Stopped, which GenerateDigits and the worker check, this kills
                // any "gc" processes right away.
                try
                {
                    ((App)App.Current).KillGC();
                }
                catch
                { }

                tbDigits.Focus();
            }
        }

        /// <summary>
        /// The file name joins the digit count, the thread count, the processor count, ExecTime
        /// with ':' and '.' turned into '-', 0 if GCIsFalse or else 1, and the current time as
        /// yyyyMMdd_HHmmss, for example "1000_16_8_00-00-00-01-250_1_" followed by that time.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            if (Calculating)
            {
                return;
            }

            SaveFileDialog dlg = new SaveFileDialog();

            dlg.FileName = $"{(AllowLargeDigits ? Digits : (ulong)Q.Length)}_{NumThreadsPerCore}_{Environment.ProcessorCount}_"
                + $"{ExecTime.Replace(":", "-").Replace(".", "-")}_{(GCIsFalse ? 0 : 1)}_{DateTime.Now:yyyyMMdd_HHmmss}";
            dlg.DefaultExt = "txt";
            dlg.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            dlg.FilterIndex = 1;
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // The writer opens in append mode, so choosing an existing file adds a new
                    // block at its end instead of replacing its contents.
                    using (StreamWriter writer = new StreamWriter(dlg.FileName, true))
                    {
                        writer.Write("Digits:");
                        writer.WriteLine();
                        writer.Write(AllowLargeDigits ? Digits.ToString() : Q.Length.ToString());
                        writer.WriteLine();
                        writer.WriteLine();

                        writer.Write("Q:");
                        writer.WriteLine();
                        writer.Write(Q);
                        writer.WriteLine();
                        writer.WriteLine();

                        writer.Write("P1:");
                        writer.WriteLine();

                        writer.Write(P1);
                        writer.WriteLine();
                        writer.WriteLine();

                        writer.Write("P2:");
                        writer.WriteLine();
                        writer.Write(P2);
                        writer.WriteLine();
                        writer.WriteLine();

                        writer.Write("Status:");
                        writer.WriteLine();
                        // Status uses "\n" internally; it is converted to platform line breaks for
                        // the file.
                        writer.Write(Status.Replace("\n", Environment.NewLine));
                        writer.WriteLine();
                        writer.WriteLine();

                        writer.Write("Exec Time:");
                        writer.WriteLine();
                        writer.Write(ExecTime);
                        writer.WriteLine();
                        writer.WriteLine();

                        writer.Write("Number of Threads used per Core:");
                        writer.WriteLine();
                        writer.Write(NumThreadsPerCore.ToString());
                        writer.WriteLine();
                        writer.WriteLine();

                        // A failure here is ignored, so the export completes without the
                        // system-info section.
                        try
                        {
                            gcLib.Prime prime = new gcLib.Prime();
                            string sysInfo = string.Empty;
                            prime.GetSysInfo(out sysInfo);
                            if (!string.IsNullOrEmpty(sysInfo))
                            {
                                writer.Write("System Info:");
                                writer.WriteLine();
                                writer.Write(sysInfo.Replace("\n", Environment.NewLine));
                                writer.WriteLine();
                                writer.WriteLine();
                            }
                        }
                        catch
                        { }
                    }
                }
                catch (Exception ex)
                {
                    Mouse.OverrideCursor = null;
                    MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The cursor is reset after both the success path and the error path.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Lines are joined without separators. For a file written by Export_Click, the text
        /// between "Q:" and "P1:" is kept: "Digits:4Q:8P1:..." gives "8". A file with no "Q:" is
        /// taken whole, after trimming.
        /// </summary>
        private void Browse_Click_1(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            ofd.FilterIndex = 1;
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    using (StreamReader reader = new StreamReader(ofd.FileName))
                    {
                        StringBuilder sb = new StringBuilder();
                        string? line = null;
                        while ((line = reader.ReadLine()) != null)
                        {
                            sb.Append(line);
                        }                        

                        Q = sb.ToString();
                        int index = Q.IndexOf("Q:");
                        if (index != -1)
                        {
                            Q = Q.Substring(index + 2);
                            index = Q.IndexOf("P1:");
                            if (index != -1)
                            {
                                Q = Q.Substring(0, index);
                            }
                        }

                        Q = Q.Trim();
                        QSmall = GetSmall(Q);
                        // This handler runs on the UI thread, so the control is scrolled directly
                        // without the dispatcher.
                        tbQSmall.ScrollToEnd();

                        // Digits follows Q's length so that the read-only Digits box and later
                        // validation match the loaded value; earlier results are cleared.
                        Digits = (ulong)Q.Length;
                        tbDigits.Text = Digits.ToString();
                        GCIsFalse = false;
                        CalcSucceeded = false;
                        CalcFailed = false;
                        P1Small = P1 = string.Empty;
                        P2Small = P2 = string.Empty;
                        Status = string.Empty;
                        ExecTime = string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    Mouse.OverrideCursor = null;
                    MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                Mouse.OverrideCursor = null;
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            if (Calculating)
            {
                return;
            }
            Init();
        }
    }
}
