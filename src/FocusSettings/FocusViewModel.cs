/*
 * View model for a settings window in which the user chooses up to seven programs, a picture, a
 * time value, a block-website text and a task switch, then starts a separate Desktop window with
 * those choices. The constructor wires every command to a private handler. Load reads the
 * registry, writes a helper file if absent and refills the app list and website text from a saved
 * data file on the UI thread. StartDesktop checks the list, saves one PNG icon per app into the
 * icon folder and hands the live collection to Desktop before hiding this window. Update compares
 * a downloaded version number against 11.0.
 */
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Commands;
using FenraTro;


namespace FocusSettings
{
    internal class FocusViewModel : BaseViewModel
	{
		/// <summary>
		/// Hidden once Desktop opens and closed when the service warning is acknowledged.
		/// </summary>
		private System.Windows.Window _window;

		private MahApps.Metro.Controls.Dialogs.IDialogCoordinator _dialogCoordinator;

		/// <summary>
		/// Rebuilt from scratch on each StartDesktop call and used only for the running-process
		/// check.
		/// </summary>
		private List<string> _allowedProcessNames;

		private int _timeValue;

		private string _blockWebsite;

		private string _imagePath;

		private bool _disableTask;

		private ObservableCollection<AppInfo> _listViewApp;

		private ICommand _selectAppCommand;

		private ICommand _selectPictureCommand;

		private ICommand _startDesktopCommand;

		private ICommand _loadCommand;

		private ICommand _deleteSelectAppCommand;

		private ICommand _changeLanguageCommand;

		private ICommand _navigateToWebsite;

		private ICommand _updateCommand;

		/// <summary>
		/// Each setter raises change notification only when the value really differs, passing a
		/// name from the string lookup; reference types compare ordinally or with object.Equals.
		/// </summary>
		public int TimeValue
		{
			get
			{
				return _timeValue;
			}
			set
			{
				if (_timeValue != value)
				{
					_timeValue = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1360));
				}
			}
		}

		public string BlockWebsite
		{
			get
			{
				return _blockWebsite;
			}
			set
			{
				if (!string.Equals(_blockWebsite, value, StringComparison.Ordinal))
				{
					_blockWebsite = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1630));
				}
			}
		}

		public string ImagePath
		{
			get
			{
				return _imagePath;
			}
			set
			{
				if (!string.Equals(_imagePath, value, StringComparison.Ordinal))
				{
					_imagePath = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1658));
				}
			}
		}

		public bool DisableTask
		{
			get
			{
				return _disableTask;
			}
			set
			{
				if (_disableTask != value)
				{
					_disableTask = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1680));
				}
			}
		}

		public ObservableCollection<AppInfo> ListViewApp
		{
			get
			{
				return _listViewApp;
			}
			set
			{
				if (!object.Equals(_listViewApp, value))
				{
					_listViewApp = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1706));
				}
			}
		}

		public ICommand SelectAppCommand
		{
			get
			{
				return _selectAppCommand;
			}
			set
			{
				if (!object.Equals(_selectAppCommand, value))
				{
					_selectAppCommand = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1732));
				}
			}
		}

		public ICommand SelectPictureCommand
		{
			get
			{
				return _selectPictureCommand;
			}
			set
			{
				if (!object.Equals(_selectPictureCommand, value))
				{
					_selectPictureCommand = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1768));
				}
			}
		}

		public ICommand StartDesktopCommand
		{
			get
			{
				return _startDesktopCommand;
			}
			set
			{
				if (!object.Equals(_startDesktopCommand, value))
				{
					_startDesktopCommand = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1812));
				}
			}
		}

		public ICommand LoadCommand
		{
			get
			{
				return _loadCommand;
			}
			set
			{
				if (!object.Equals(_loadCommand, value))
				{
					_loadCommand = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1854));
				}
			}
		}

		public ICommand DeleteSelectAppCommand
		{
			get
			{
				return _deleteSelectAppCommand;
			}
			set
			{
				if (!object.Equals(_deleteSelectAppCommand, value))
				{
					_deleteSelectAppCommand = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1880));
				}
			}
		}

		public ICommand ChangeLanguageCommand
		{
			get
			{
				return _changeLanguageCommand;
			}
			set
			{
				if (!object.Equals(_changeLanguageCommand, value))
				{
					_changeLanguageCommand = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1928));
				}
			}
		}

		public ICommand NavigateToWebsite
		{
			get
			{
				return _navigateToWebsite;
			}
			set
			{
				if (!object.Equals(_navigateToWebsite, value))
				{
					_navigateToWebsite = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(1974));
				}
			}
		}

		public ICommand UpdateCommnand
		{
			get
			{
				return _updateCommand;
			}
			set
			{
				if (!object.Equals(_updateCommand, value))
				{
					_updateCommand = value;
					OnPropertyChanged(StringLookup.Resources.WWITmHXTEk(2012));
				}
			}
		}

		public FocusViewModel(System.Windows.Window window, IDialogCoordinator dialogCoordinator)
		{
			_allowedProcessNames = new List<string>();
			// Set through the field, so no notification is raised; Desktop receives 2 unless the
			// user changes it.
			_timeValue = 2;
			ListViewApp = new ObservableCollection<AppInfo>();
			Languages.ApplyLanguage(StringLookup.Resources.WWITmHXTEk(2044));
			// CreateDirectory does nothing if the folder exists; it must exist before icons are
			// saved and before LoadData lists its files.
			System.IO.Directory.CreateDirectory(GlobalPath.saveIconPath);
			_window = window;
			_dialogCoordinator = dialogCoordinator;
			SelectAppCommand = new RelayCommand(OnSelectApp);
			SelectPictureCommand = new RelayCommand(OnSelectPicture);
			StartDesktopCommand = new RelayCommand(OnStartDesktop);
			LoadCommand = new RelayCommand(Load);
			DeleteSelectAppCommand = new DelegateCommand(DeleteSelectedApp);
			// The command parameter must be non-null, since ToString is called on it directly.
			ChangeLanguageCommand = new DelegateCommand(para => Languages.ApplyLanguage(para.ToString()));
			NavigateToWebsite = new RelayCommand(() => Process.Start("http://focus-app.example/focus-home.html"));
			UpdateCommnand = new RelayCommand(Update);
		}

		private void SelectApps()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = StringLookup.Resources.WWITmHXTEk(2058);
			openFileDialog.Multiselect = true;
			// Each chosen file is added with no duplicate check, so choosing the same program
			// twice lists it twice.
			if (openFileDialog.ShowDialog() == true)
			{
				foreach (string fileName in openFileDialog.FileNames)
				{
					ListViewApp.Add(new AppInfo
					{
						AppName = Path.GetFileName(fileName),
						AppPath = fileName
					});
				}
			}
		}

		private void SelectPicture()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = StringLookup.Resources.WWITmHXTEk(2124);
			if (openFileDialog.ShowDialog() == true)
			{
				ImagePath = openFileDialog.FileName;
			}
		}

		private async void StartDesktop()
		{
			// A count of 8 or more is refused, so at most 7 apps can be started; nothing is
			// cleared or written before this return.
			if (ListViewApp.Count >= 8)
			{
				await _dialogCoordinator.ShowMessageAsync(this, (string)Application.Current.FindResource("Warning"), (string)Application.Current.FindResource("NumberExceed"));
				return;
			}
			_allowedProcessNames.Clear();
			foreach (AppInfo app in ListViewApp)
			{
				// Every occurrence of a looked-up substring is removed from the file name and the
				// result is lowercased, so it can be compared with lowercased process names below.
				_allowedProcessNames.Add(app.AppName.Replace(StringLookup.Resources.WWITmHXTEk(230), "").ToLower());
			}
			// If any chosen program is already running, the user is warned and the start is
			// abandoned before any icon file is written.
			foreach (Process process in Process.GetProcesses())
			{
				if (_allowedProcessNames.Contains(process.ProcessName.ToLower()))
				{
					await _dialogCoordinator.ShowMessageAsync(this, (string)Application.Current.FindResource("Warning"), (string)Application.Current.FindResource("HostsWarning"));
					return;
				}
			}
			foreach (AppInfo app in ListViewApp)
			{
				IconExtractor extractor = new IconExtractor(app.AppPath);
				Icon icon = extractor.GetIcon(0);
				Icon[] icons = IconUtil.Split(icon);
				// The frame with the greatest height is chosen; if several share that height,
				// First takes the earliest one in the array.
				int max = icons.Max((Icon i) => i.Size.Height);
				Icon largest = icons.First((Icon x) => x.Size.Height == max);
				using (Bitmap bitmap = largest.ToBitmap())
				{
					// The file name is the app's file name plus the same looked-up suffix that
					// LoadData later matches when deleting.
					bitmap.Save(GlobalPath.saveIconPath + "/" + app.AppName + StringLookup.Resources.WWITmHXTEk(1618), ImageFormat.Png);
				}
				// Split frames and the source icon are disposed only after the bitmap is saved.
				Array.ForEach(icons, (Icon i) => i.Dispose());
				icon.Dispose();
			}
			// Desktop gets the same ObservableCollection instance, not a copy; hiding rather than
			// closing keeps this window and its view model alive.
			new Desktop(ListViewApp, ImagePath, TimeValue, BlockWebsite, DisableTask).Show();
			_window.Hide();
		}

		private async Task InitializeAsync()
		{
			// This method is async void and is not awaited, so its dialog can still be open while
			// the helper check and data load continue.
			CheckTimeBrokerService();
			if (!File.Exists(GlobalPath.PathtoHelper))
			{
				GlobalPath.WriteHelper();
			}
			// The pool thread only marshals LoadData back onto the dispatcher and blocks until it
			// finishes, so the collection is changed on the UI thread.
			await Task.Run(() => LoadDataOnDispatcher());
		}

		private async void CheckTimeBrokerService()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey("SYSTEM\\ControlSet001\\Services\\TimeBrokerSvc");
			// The Start value, a number, is read as its text and any value containing the digit 4
			// counts as acceptable, as does a missing service; only other values raise the warning.
			string start = key?.GetValue("Start")?.ToString();
			// The key is disposed after its value is read; the null-conditional calls cover a
			// missing key.
			key?.Dispose();
			if (start != null && !start.Contains("4"))
			{
				MessageDialogResult result = await _dialogCoordinator.ShowMessageAsync(this, (string)Application.Current.FindResource("Warning"), (string)Application.Current.FindResource("DeviceDriver"));
				// Only an affirmative answer to the warning closes the settings window; otherwise
				// loading proceeds.
				if (result == MessageDialogResult.Affirmative)
				{
					_window.Close();
				}
			}
		}

		private async Task CheckUpdateAsync()
		{
			// Any exception in the try block, whether from the download, the number parse, a
			// dialog or Process.Start, ends in the single error dialog shown after it.
			bool failed = false;
			try
			{
				string version = await DownloadTextAsync(GlobalPath.UpdateLink);
				// The invariant culture makes "11.5" parse the same in every locale; "12" offers
				// the download, while "11.0" or "10.9" shows the other message, and non-numeric
				// text throws FormatException.
				if (Convert.ToDouble(version, CultureInfo.InvariantCulture) > 11.0)
				{
					MessageDialogResult result = await _dialogCoordinator.ShowMessageAsync(this, (string)Application.Current.FindResource("Warning"), (string)Application.Current.FindResource("WantUpdate"), MessageDialogStyle.AffirmativeAndNegative);
					if (result == MessageDialogResult.Affirmative)
					{
						Process.Start(GlobalPath.LinkDownload);
					}
				}
				else
				{
					await _dialogCoordinator.ShowMessageAsync(this, (string)Application.Current.FindResource("Warning"), (string)Application.Current.FindResource(StringLookup.Resources.WWITmHXTEk(2628)));
				}
			}
			catch (Exception)
			{
				failed = true;
			}
			if (failed)
			{
				await _dialogCoordinator.ShowMessageAsync(this, (string)Application.Current.FindResource("Warning"), (string)Application.Current.FindResource("CheckUpdateError"));
			}
		}

		private async Task<string> DownloadTextAsync(string link)
		{
			// A new client is made per call and is disposed only after the awaited body has been
			// read; a non-success status makes GetStringAsync throw.
			using (HttpClient client = new HttpClient())
			{
				return await client.GetStringAsync(new Uri(link));
			}
		}

		private void OnSelectApp()
		{
			SelectApps();
		}

		private void OnSelectPicture()
		{
			SelectPicture();
		}

		private void OnStartDesktop()
		{
			StartDesktop();
		}

		private async void Load()
		{
			await InitializeAsync();
		}

		private void DeleteSelectedApp(object para)
		{
			// The parameter is unboxed as int, so any other type throws; -1, the index a selector
			// reports with no selection, is ignored, and other indexes go straight to RemoveAt.
			if ((int)para != -1)
			{
				ListViewApp.RemoveAt((int)para);
			}
		}

		private async void Update()
		{
			await CheckUpdateAsync();
		}

		private void LoadDataOnDispatcher()
		{
			Application.Current.Dispatcher.Invoke(LoadData);
		}

		/// <summary>
		/// Each saved line that names an existing file becomes an app entry, and every other line,
		/// empty ones included, is appended to the website text followed by a newline.
		/// </summary>
		private void LoadData()
		{
			if (File.Exists(GlobalPath.dataFile))
			{
				foreach (string line in File.ReadAllLines(GlobalPath.dataFile))
				{
					if (File.Exists(line))
					{
						ListViewApp.Add(new AppInfo
						{
							AppName = Path.GetFileName(line),
							AppPath = line
						});
					}
					else
					{
						// Concatenating onto a null string treats it as empty, so the first line
						// needs no special case; a second Load would append to the text and list
						// already present.
						BlockWebsite = BlockWebsite + line + Environment.NewLine;
					}
				}
				if (BlockWebsite != null)
				{
					// TrimEnd removes any trailing run of carriage-return and line-feed
					// characters, so lines "a.exe" (existing), "site1", "site2" give one app and
					// the text "site1", newline, "site2".
					BlockWebsite = BlockWebsite.TrimEnd(Environment.NewLine.ToCharArray());
				}
			}
			foreach (string file in System.IO.Directory.GetFiles(GlobalPath.saveIconPath))
			{
				// Files whose lowercased extension equals the icon suffix are deleted, and other
				// files in the folder stay.
				if (new FileInfo(file).Extension.ToLower() == StringLookup.Resources.WWITmHXTEk(1618))
				{
					File.Delete(file);
				}
			}
		}
	}
}
