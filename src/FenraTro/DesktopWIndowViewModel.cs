using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using ToastNotifications.Core;
using WindowsDesktop;
using PSHostsFile;
using System.Threading.Tasks;

namespace FenraTro
{
    /// <summary>
    /// View model for the session window; the window passes in the toolbar tray and shutdown
    /// button, and this class positions them in code rather than through bindings.
    /// </summary>
    public class DesktopWindowViewModel : BaseViewModel
    {
        #region Fields
        private Window window;
        private ObservableCollection<AppInfo> _appInfos;
        private TaskBarLocation location;
        private ToolBarTray _Toolbar;
        private Button btnShutdown;
        /// <summary>
        /// Fires once a minute; each tick advances the elapsed-minutes counter _time.
        /// </summary>
        DispatcherTimer _timer;
        /// <summary>
        /// Counts completed minutes from 1 upward and is compared with TimeValue on every tick.
        /// </summary>
        int _time;
        /// <summary>
        /// Site names separated by Environment.NewLine; BlockWebsite and Out split it the same way.
        /// </summary>
        string _blockWebsite;
        LowLevelKeyboardListener _listener;
        ToastViewModel toast;
        List<string> _webSite;
        /// <summary>
        /// Full path of the system hosts file under the System folder's drivers\etc.
        /// </summary>
        string _hostpath;
        #endregion
        #region Backing Fields
        private string _backgroundImage;
        private int _heightIcon;
        private ObservableCollection<ToolbarData> _listIconButton;
        private int _heightTaskbar;
        private int _widthTaskbar;
        /// <summary>
        /// Spacer element; ProcessAppsList sets it to the taskbar's thickness on one axis and NaN,
        /// meaning auto size, on the other.
        /// </summary>
        private FrameworkElement _frameworkElement;
        private int _timeValue;
        private bool _showOnStartup;
        private ICommand _loadDesktopCommand;
        private ICommand _buttonCommand;
        private ICommand _shutdownCommand;
        #endregion
        #region Properties
        public string BackgroundImage
        {
            get => _backgroundImage;
            set
            {
                // Returning early on an equal value skips the PropertyChanged notification, so
                // bindings refresh only on real changes; every property below follows the same
                // pattern.
                if (Equals(_backgroundImage, value))
                    return;
                _backgroundImage = value;
                OnPropertyChanged("BackgroundImage");
            }
        }

        public int HeightIcon
        {
            get => _heightIcon;
            set
            {
                if (_heightIcon == value)
                    return;
                _heightIcon = value;
                OnPropertyChanged("HeightIcon");
            }
        }

        public ObservableCollection<ToolbarData> ListIconButton
        {
            get => _listIconButton;
            set
            {
                if (Equals(_listIconButton, value))
                    return;
                _listIconButton = value;
                OnPropertyChanged("ListIconButton");
            }
        }

        public int HeightTaskbar
        {
            get => _heightTaskbar;
            set
            {
                if (_heightTaskbar == value)
                    return;
                _heightTaskbar = value;
                OnPropertyChanged("HeightTaskbar");
            }
        }

        public int WidthTaskbar
        {
            get => _widthTaskbar;
            set
            {
                if (_widthTaskbar == value)
                    return;
                _widthTaskbar = value;
                OnPropertyChanged("WidthTaskbar");
            }
        }

        public FrameworkElement frameworkElement
        {
            get => _frameworkElement;
            set
            {
                if (Equals(_frameworkElement, value))
                    return;
                _frameworkElement = value;
                OnPropertyChanged("frameworkElement");
            }
        }

        public int TimeValue
        {
            get => _timeValue;
            set
            {
                if (_timeValue == value)
                    return;
                _timeValue = value;
                OnPropertyChanged("TimeValue");
            }
        }

        public bool ShowOnStartup
        {
            get => _showOnStartup;
            set
            {
                if (_showOnStartup == value)
                    return;
                _showOnStartup = value;
                OnPropertyChanged("ShowOnStartup");
            }
        }
        #endregion
        #region ICommands
        public ICommand LoadDesktopCommand
        {
            get => _loadDesktopCommand;
            set
            {
                if (Equals(_loadDesktopCommand, value))
                    return;
                _loadDesktopCommand = value;
                OnPropertyChanged("LoadDesktopCommand");
            }
        }

        public ICommand ButtonCommand
        {
            get => _buttonCommand;
            set
            {
                if (Equals(_buttonCommand, value))
                    return;
                _buttonCommand = value;
                OnPropertyChanged("ButtonCommand");
            }
        }

        public ICommand ShutdownCommand
        {
            get => _shutdownCommand;
            set
            {
                if (Equals(_shutdownCommand, value))
                    return;
                _shutdownCommand = value;
                OnPropertyChanged("ShutdownCommand");
            }
        }
        #endregion
        public DesktopWindowViewModel(Window window, ObservableCollection<AppInfo> appInfos, string imagePath, ToolBarTray toolbartray, Button btnshutdown, int timevalue, string blockwebiste)
        {
            // With _time starting at 1, the first tick, one minute after construction, compares 1
            // with TimeValue. With TimeValue 30, Out runs on the 30th tick, 30 minutes in; with
            // TimeValue 0 or less the end check never matches.
            _time = 1;
            toast = new ToastViewModel();
            _webSite = new List<string>();
            _hostpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers\\etc\\hosts");
            _appInfos = appInfos;
            BackgroundImage = imagePath;
            this.window = window;
            _Toolbar = toolbartray;
            btnShutdown = btnshutdown;
            TimeValue = timevalue;
            _blockWebsite = blockwebiste;
            ListIconButton = new ObservableCollection<ToolbarData>();
            frameworkElement = new FrameworkElement();
            // The path is built by plain concatenation, so ShowOnStartup is true only when that
            // exact combined path exists.
            if (File.Exists(GlobalPath.saveIconPath + "cmd.exe"))
                ShowOnStartup = true;
            else ShowOnStartup = false;
            // The hook is installed here, before any command runs, and Out is the only place that
            // releases it.
            _listener = new LowLevelKeyboardListener();
            _listener.HookKeyboard();
            _timer = new DispatcherTimer();
            // TimeSpan(hours, minutes, seconds): one minute between ticks.
            _timer.Interval = new TimeSpan(0,1,0);
            _timer.Tick += (object sender, EventArgs eventArg) =>
            {
                if (_time == TimeValue)
                {
                    Out();
                }
                // This check runs after the end check on the same tick. With TimeValue 30 the
                // warning shows on the 25th tick, five minutes before the end.
                if(_time == TimeValue-5)
                {
                    // Larger font for the five-minute warning toast.
                    MessageOptions opt = new MessageOptions()
                    {
                        FontSize = 20.0
                    };
                    // The warning text comes from the application resource "Ntf_FiveMinutes";
                    // FindResource throws if that key is missing.
                    this.toast.ShowInformation((string)Application.Current.FindResource("Ntf_FiveMinutes"), opt);
                }
                _time++;
            };
            _timer.Start();
            // The work runs on a thread-pool thread inside ProcessAppsList, so the UI stays
            // responsive while the desktop loads.
            LoadDesktopCommand = new RelayCommand(async () => await ProcessAppsList());
            // The command parameter is passed through Press to OpenProcess, which treats it as a
            // string.
            ButtonCommand = new Commands.DelegateCommand((e) => Press(e));
            ShutdownCommand = new RelayCommand(() => Out());
        }

        /// <summary>
        /// Runs on a background thread; every change to ListIconButton and to the toolbar controls
        /// is marshalled with Dispatcher.Invoke because those objects belong to the UI thread.
        /// </summary>
        async Task ProcessAppsList() => await Task.Run(() =>
        {
            foreach (var item in _appInfos)
            {
                // to load process into ToolbarData     
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Invoke is synchronous, so buttons appear in the same order as _appInfos.
                    ListIconButton.Add(
                        new ToolbarData()
                        {
                            ButtonName = item.AppName,
                            IconPath = GlobalPath.saveIconPath + @"\" + item.AppName + @".png",
                            ExePath = item.AppPath,
                        }
                    );
                });
            }
            // DetectTaskbar then sets HeightTaskbar or WidthTaskbar from the gap between the
            // screen bounds and the working area. Those setters run on this background thread.
            TaskBar.HideTaskBar();
            location = DetectTaskbar();
            Application.Current.Dispatcher.Invoke(() =>
            {
                // to Adjust the blank area
                // to set the TaskBar and Shutdown button to a suitable location 
                if (location == TaskBarLocation.Bottom)
                {
                    _Toolbar.VerticalAlignment = VerticalAlignment.Bottom;
                    // A bottom gap of 0 means no space is reserved along the bottom, so a 40-pixel
                    // bar is used instead.
                    if (HeightTaskbar == 0)
                        HeightTaskbar = 40;
                    // Math.Abs is needed because the Top and Left measurements come out negative:
                    // Bounds.Top 0 minus WorkingArea.Top 40 gives -40, which is drawn as 40.
                    _Toolbar.Height = Math.Abs(HeightTaskbar);
                    frameworkElement.Height = Math.Abs(HeightTaskbar);
                    frameworkElement.Width = double.NaN;
                    btnShutdown.VerticalAlignment = VerticalAlignment.Bottom;
                    btnShutdown.HorizontalAlignment = HorizontalAlignment.Right;
                    btnShutdown.Height = Math.Abs(HeightTaskbar);
                }
                if (location == TaskBarLocation.Top)
                {
                    _Toolbar.VerticalAlignment = VerticalAlignment.Top;
                    _Toolbar.Height = Math.Abs(HeightTaskbar);
                    frameworkElement.Height = Math.Abs(HeightTaskbar);
                    frameworkElement.Width = double.NaN;
                    btnShutdown.VerticalAlignment = VerticalAlignment.Top;
                    btnShutdown.HorizontalAlignment = HorizontalAlignment.Right;
                    btnShutdown.Height = Math.Abs(HeightTaskbar);
                }
                // For a side taskbar the toolbar becomes vertical and the shutdown button sits at
                // the bottom of that side.
                if (location == TaskBarLocation.Left)
                {
                    _Toolbar.Orientation = Orientation.Vertical;
                    _Toolbar.HorizontalAlignment = HorizontalAlignment.Left;
                    _Toolbar.Width = Math.Abs(WidthTaskbar);
                    frameworkElement.Height = double.NaN;
                    frameworkElement.Width = Math.Abs(WidthTaskbar);
                    btnShutdown.VerticalAlignment = VerticalAlignment.Bottom;
                    btnShutdown.HorizontalAlignment = HorizontalAlignment.Left;
                    btnShutdown.Width = Math.Abs(WidthTaskbar);
                }
                if (location == TaskBarLocation.Right)
                {
                    _Toolbar.Orientation = Orientation.Vertical;
                    _Toolbar.HorizontalAlignment = HorizontalAlignment.Right;
                    _Toolbar.Width = Math.Abs(WidthTaskbar);
                    frameworkElement.Height = double.NaN;
                    frameworkElement.Width = Math.Abs(WidthTaskbar);
                    btnShutdown.VerticalAlignment = VerticalAlignment.Bottom;
                    btnShutdown.HorizontalAlignment = HorizontalAlignment.Right;
                    btnShutdown.Width = Math.Abs(WidthTaskbar);
                }
                // The toolbar and the button are shown only after they have been sized and
                // aligned.
                btnShutdown.Visibility = Visibility.Visible;
                _Toolbar.Visibility = Visibility.Visible;
            });
            // Runs last, still on the background thread, after the UI has been laid out.
            BlockWebsite();
        });
        void Press(object obj) => OpenProcess(obj);

        /// <summary>
        /// Passes the target path to the helper process through GlobalPath.temp. The file is
        /// deleted only after RunAsDesktopUser returns, because the helper has to read it first.
        /// </summary>
        void OpenProcess(object obj)
        {
            //To make this app can run on the Desktop over the original app
            File.WriteAllText(GlobalPath.temp, obj as string);
            //returns once helper.exe has read the file and started the app.
            RunAsDesktop.RunAsDesktopUser(GlobalPath.PathtoHelper);
            File.Delete(GlobalPath.temp);
        }

        TaskBarLocation DetectTaskbar()
        {
            // Bottom is the default, so HeightTaskbar is first measured as bottom space. Example:
            // bounds bottom 1080 minus working-area bottom 1040 gives 40.
            var location = TaskBarLocation.Bottom;
            HeightTaskbar = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom;
            // A working area as wide as the screen means no space is reserved at the sides, so the
            // bar is treated as horizontal.
            bool TaskBarOnHorizontalWindowsEdge = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width ==
                System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            if (TaskBarOnHorizontalWindowsEdge)
            {
                // A working area that starts below y = 0 means the space is at the top; otherwise
                // the Bottom default stands.
                if (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top > 0)
                {
                    location = TaskBarLocation.Top;
                    HeightTaskbar = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Top - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top;
                }
            }
            else
            {
                // Otherwise the bar is vertical: Left if the working area starts right of x = 0,
                // else Right. Example: bounds right 1920 minus working-area right 1860 gives a
                // width of 60.
                if(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left > 0)
                {
                    location = TaskBarLocation.Left;
                    WidthTaskbar = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left;
                }
                else
                {
                    location = TaskBarLocation.Right;
                    WidthTaskbar = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Right - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right;
                }
            }
            return location;
        }

        /// <summary>
        /// Ends the session. The data file and hosts cleanup are done before the hook is released
        /// and the desktop removed, and Shutdown comes last because it ends the application.
        /// </summary>
        void Out()
        {
            List<string> processList = new List<string>();

            foreach (var item in _appInfos)
            {
                processList.Add(item.AppPath);
            }
            // The website list is written as the final entry after every app path; any newlines
            // inside it split it across several lines of the data file.
            processList.Add(_blockWebsite);
            File.WriteAllLines(GlobalPath.dataFile, processList.ToArray());
            TaskBar.ShowTaskBar();

            if (!string.IsNullOrEmpty(_blockWebsite))
            {
                // Splits exactly as BlockWebsite does, so every entry that was added is removed.
                var lines = _blockWebsite.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in lines)
                {
                    HostsFile.Remove(item);
                }
            }

            _listener.UnHookKeyboard();
            // Removes the virtual desktop that hosts this window, using the WindowsDesktop
            // library.
            window.GetCurrentDesktop().Remove();
            Application.Current.Shutdown();
        }

        void BlockWebsite()
        {
            // Sets the hosts file's attributes to Normal, clearing flags such as read-only, before
            // it is edited.
            File.SetAttributes(_hostpath, FileAttributes.Normal);
            string IP = "127.0.0.1";
            if (!string.IsNullOrEmpty(_blockWebsite))
            {
                var lines = _blockWebsite.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in lines)
                {
                    HostsFile.Set(item, IP, null);
                }
            }
        }
    }
}
