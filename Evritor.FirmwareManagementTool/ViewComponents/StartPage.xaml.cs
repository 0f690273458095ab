using System.Windows.Controls;
using Evritor.FirmwareManagementTool.ViewModels;

namespace Evritor.FirmwareManagementTool.ViewComponents
{
    /// <summary>
    /// The start page: the language choice, and the way on to the firmware upgrade screen.
    /// </summary>
    public partial class StartPage : UserControl
    {
        private readonly StartPageViewModel _startPageViewModel = new StartPageViewModel();

        public StartPage()
        {
            InitializeComponent();
            DataContext = _startPageViewModel;
        }

        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _startPageViewModel.ListTypeComboSelectionChangedCmd.Execute(LanguageComboBox.SelectedItem as string);
        }
    }
}
