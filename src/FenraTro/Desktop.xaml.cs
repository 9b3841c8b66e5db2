using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.Win32;
using WindowsDesktop;

namespace FenraTro
{
    public partial class Desktop : Window
    {
        private const string PolicyKey = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";

        public Desktop(ObservableCollection<AppInfo> appInfos, string imagePath, int timeValue, string blockWebsite, bool disableTask)
        {
            InitializeComponent();
            var desktop = VirtualDesktop.Create();
            desktop.Switch();
            this.MoveToDesktop(desktop);
            var viewModel = new DesktopWindowViewModel(this, appInfos, imagePath, toolBarTray, btnShutdown, timeValue, blockWebsite);
            DataContext = viewModel;
            Loaded += (sender, e) => viewModel.LoadDesktopCommand.Execute(null);
            if (disableTask)
            {
                SetTaskManager(1);
                Closed += (sender, e) => SetTaskManager(0);
            }
        }

        private static void SetTaskManager(int disabled)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(PolicyKey))
            {
                key.SetValue("DisableTaskMgr", disabled, RegistryValueKind.DWord);
            }
        }
    }
}
