using System.Windows;
using MahApps.Metro.Controls.Dialogs;

namespace FocusSettings
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var viewModel = new FocusViewModel(this, DialogCoordinator.Instance);
            DataContext = viewModel;
            Loaded += (sender, e) => viewModel.LoadCommand.Execute(null);
        }
    }
}
