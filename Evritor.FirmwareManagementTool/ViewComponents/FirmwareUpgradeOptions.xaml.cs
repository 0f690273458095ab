/*
 * Code-behind for a WPF control that lets a user configure firmware upgrades. It builds a
 * FirmwareUpgradeOptionsViewModel, sets it as DataContext, and hands it to a DownloadOnlineUpdates
 * dialog. Most handlers cast the sender's DataContext to a row item (FirmwareUpgradeData) or to
 * the view model and forward the event to a view-model method. The template combobox is refilled
 * from GetTemplateNames after construction, add, save and remove. Key handlers move focus across
 * four octet boxes for IP entry, and the first two share the focusMoved flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Evritor.CommonServices;
using Evritor.FirmwareManagementTool.Model;
using Evritor.FirmwareManagementTool.ViewModels;

namespace Evritor.FirmwareManagementTool.ViewComponents
{
	/// <summary>
	/// Interaction logic for FirmwareUpgradeOptions.xaml
	/// </summary>
	public partial class FirmwareUpgradeOptions : UserControl
	{
		/// <summary>
		/// Row most recently touched by the clone-file, diagnostics or toast handlers; each of them
		/// overwrites it from the sender's DataContext.
		/// </summary>
		private FirmwareUpgradeData _firmwaredata;
		private FirmwareUpgradeData _old_firmwaredata;
        /// <summary>
        /// Set when a period moves focus out of the first or second octet box. While it is set, a
        /// period in the second box does not jump but clears the flag. Example: "1." jumps to box
        /// two with the flag set; typing "2" there clears it, so the next "." jumps to box three.
        /// </summary>
        bool focusMoved = false;
        /// <summary>
        /// Interface name to subnet mask, filled by the view model during construction and read
        /// when the network-scan interface selection changes.
        /// </summary>
        Dictionary<string, string> _map;
        private object _dataGridRowDetailsExpandLock = new object();
        /// <summary>
        /// Created once with the view model and reused as the modal dialog for every online update
        /// check.
        /// </summary>
        private DownloadOnlineUpdates _downloadOnlineUpdates;
        /// <summary>
        /// Template names from the last refill; index 0 becomes the default selection.
        /// </summary>
        string[] _comboboxTemplateData = null;
	    /// <summary>
	    /// Template row holding the current cell of TemplateDataGrid; Edit and Remove act on it,
	    /// and it is null until a cell has been selected.
	    /// </summary>
	    FirmwareTemplateInfo _firmwareTemplateInfoSelected = null;
	    private FirmwareUpgradeOptionsViewModel _firmwareUpgradeOptionsViewModel = null;
        private NetworkScanInfo _nwScanInfo = null;
        /// <summary>
        /// Order matters here: InitializeComponent must run before any named control is touched.
        /// The view model must exist before DownloadOnlineUpdates receives it. _map must be created
        /// before GetActiveNetworkInterfaces fills it. Checking the local radio button can raise
        /// its Checked handler, which sets the same local-mode enable states as the lines after it.
        /// </summary>
        public FirmwareUpgradeOptions()
		{
			this.InitializeComponent();
            _firmwareUpgradeOptionsViewModel = new FirmwareUpgradeOptionsViewModel();
            //initialize online
            _downloadOnlineUpdates = new DownloadOnlineUpdates(_firmwareUpgradeOptionsViewModel);
            _firmwareUpgradeOptionsViewModel.MainContent = this;
            this.DataContext = this._firmwareUpgradeOptionsViewModel;
            Local_Upgrade_radioButton.IsChecked = true;
            comboBoxCheckForUpdates.IsEnabled = false;
            CheckForUpdates.IsEnabled = false;

            //Useful for getting subnet mask
            _map = new Dictionary<string, string>();
            UpdateTemplateSelectionComboboxFromDisk();
           //Useful for getting active network interfaces comboboxitems in Network Scan settings
            GetActiveNetworkInterfaces(comboBoxNetworkScanSettings, txtBoxNetworkScanSubnetMask, _map);
        }


        /// <summary>
        /// Gets the active network interfaces.
        /// </summary>
        /// <param name="comboBoxNetworkScanSettings">The networkscan settings combobox.</param>
        /// <param name="txtBoxNetworkScanSubnetMask">The networkscan subnet mask text box.</param>
        /// <param name="map">The map.</param>
        private void GetActiveNetworkInterfaces(ComboBox comboBoxNetworkScanSettings, TextBox txtBoxNetworkScanSubnetMask, Dictionary<string, string> map)
        {
            // The view model fills the combobox with interface entries and the map with their
            // masks, and may write the text box.
            _firmwareUpgradeOptionsViewModel.GetActiveNetworkInterfaces(comboBoxNetworkScanSettings,txtBoxNetworkScanSubnetMask,map);
        }
        /// <summary>
        /// Browse for a clone file on the clicked row; the cell-selection path passes true for the
        /// same call instead of false.
        /// </summary>
        private void Button_Click_CloneFile(object sender, RoutedEventArgs e)
		{
			_firmwaredata = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;
		    _firmwareUpgradeOptionsViewModel.UpdateCloneFile(_firmwaredata,false);
        }

		/// <summary>
		/// The typed path is committed to the row only when the box loses focus, not on each
		/// keystroke.
		/// </summary>
		private void CloneFile_LostFocus(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox)sender;
			_firmwaredata = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;
			_firmwaredata.CloneFile = textBox.Text;
		}

        /// <summary>
        /// The null check skips the clone-option validation when dataGridFirmware is still
        /// unassigned.
        /// </summary>
        private void cbRowDetailsVis_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            _firmwaredata = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;
            _firmwareUpgradeOptionsViewModel.UpdateCloneFile(_firmwaredata, true);
            if (dataGridFirmware != null)
            {
                _firmwaredata.CheckCloneCloneOptionIsValid();
            }
        }

		/// <summary>
		/// Both branches walk up the visual tree from the expander to the nearest DataGridRow and
		/// flip its DetailsVisibility. They toggle rather than copy the expander state, so details
		/// already Visible are collapsed by an Expanded event. The walk ends at the first
		/// DataGridRow, or when the parent is null or not a Visual.
		/// </summary>
		private void Expander_OnExpandedCollapsed(object sender, RoutedEventArgs e)
		{
			FirmwareUpgradeData firmwareUpgradeData = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;

			if (e.RoutedEvent.Name == "Expanded")
			{
				for (Visual visual = sender as Visual; visual != null; visual = VisualTreeHelper.GetParent(visual) as Visual)
				{
					if (visual is DataGridRow)
					{
						var row = (DataGridRow)visual;

						row.DetailsVisibility = (row.DetailsVisibility == Visibility.Visible
													? Visibility.Collapsed
													: Visibility.Visible);
						break;
					}
				}
			}

			if (e.RoutedEvent.Name == "Collapsed")
			{
				for (Visual visual = sender as Visual; visual != null; visual = VisualTreeHelper.GetParent(visual) as Visual)
				{
					if (visual is DataGridRow)
					{
						var row = (DataGridRow)visual;

						row.DetailsVisibility = (row.DetailsVisibility == Visibility.Visible
													? Visibility.Collapsed
													: Visibility.Visible);
						break;
					}
				}
			}
			_old_firmwaredata = firmwareUpgradeData;
		}

		/// <summary>
		/// The popup flag is raised before the await, so the popup opens while diagnostics load. An
		/// exception from the awaited call is not caught in this async void handler.
		/// </summary>
		private async void Button_Click_Diagnostics(object sender, RoutedEventArgs e)
		{
			_firmwaredata = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;
			_firmwaredata.DataGridRowDetailsToastPopup = true;
			await _firmwareUpgradeOptionsViewModel.GetDiagnosticInfo(_firmwaredata);
		}

		private void ToastCloseToggleButton_Click(object sender, RoutedEventArgs e)
		{
			_firmwaredata = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;
			_firmwaredata.DataGridRowDetailsToastPopup = false;
		}

		private void Popup_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		private void Popup_Opened(object sender, EventArgs e)
		{
		}

        /// <summary>
        /// Saves the template, then rebuilds the combobox from the fresh name list and selects the
        /// first name. If the list is empty, the group box keeps its previous enabled state.
        /// Finally it clears the grid selection and disables the edit, save and remove buttons.
        /// </summary>
        private void Button_Click_Save(object sender, RoutedEventArgs e)
        {
            _firmwareUpgradeOptionsViewModel.SaveTemplateInfo();
            _comboboxTemplateData = _firmwareUpgradeOptionsViewModel.GetTemplateNames();
            // Clearing first keeps names from being added twice on each refresh.
            this.ComboboxTemplateSelection.Items.Clear();
            foreach (string item in _comboboxTemplateData)
            {
                this.ComboboxTemplateSelection.Items.Add(item);
            }

            if (ComboboxTemplateSelection.Items.Count > 0)
            {
                this.TemplateSelectionGroupBox.IsEnabled = true;
                ComboboxTemplateSelection.SelectedIndex = 0;
            }
            this.TemplateDataGrid.UnselectAllCells();
            _firmwareUpgradeOptionsViewModel.DisableEditSaveRemoveTemplateButtons();
        }

        /// <summary>
        /// Removes the template from the last cell selection, then reloads names through the same
        /// path the constructor uses.
        /// </summary>
        private void Button_Click_Remove(object sender, RoutedEventArgs e)
        {
            _firmwareUpgradeOptionsViewModel.TemplateInfoRemove(_firmwareTemplateInfoSelected);
            this.UpdateTemplateSelectionComboboxFromDisk();
        }

        private void Button_Click_Edit(object sender, RoutedEventArgs e)
        {
            _firmwareUpgradeOptionsViewModel.TemplateInfoEdit(_firmwareTemplateInfoSelected);
        }

        /// <summary>
        /// CurrentItem is the row of the current cell, which is what Edit and Remove later act on.
        /// </summary>
        private void TemplateDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            DataGrid dataGrid = (DataGrid)sender;
            _firmwareTemplateInfoSelected = (FirmwareTemplateInfo)dataGrid.CurrentItem;
            _firmwareUpgradeOptionsViewModel.TemplateDataGridSelectionChanged(_firmwareTemplateInfoSelected);
        }

        /// <summary>
        /// Every control is null-checked, so this handler can run while named elements are still
        /// unassigned. It leaves local file entry enabled and the online controls disabled.
        /// </summary>
        private void Local_Upgrade_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (OnlineradioButton != null)
            {
                OnlineradioButton.IsChecked = false;
            }

            if (comboBoxCheckForUpdates != null)
            {
                comboBoxCheckForUpdates.IsEnabled = false;
            }

            if (UpfFilePath != null)
            {
                this.UpfFilePath.IsEnabled = true;
            }

            if (UpfFileBrowseButton != null)
            {
                this.UpfFileBrowseButton.IsEnabled = true;
            }

            if (CheckForUpdates != null)
            {
                this.CheckForUpdates.IsEnabled = false;
            }
        }

        /// <summary>
        /// Reverse of the local case. It has no null checks, so it assumes every named control is
        /// already assigned.
        /// </summary>
        private void OnlineradioButton_Checked(object sender, RoutedEventArgs e)
        {
            Local_Upgrade_radioButton.IsChecked = false;
            UpfFilePath.IsEnabled = false;
            UpfFileBrowseButton.IsEnabled = false;
            comboBoxCheckForUpdates.IsEnabled = true;
            this.CheckForUpdates.IsEnabled = true;
        }

        /// <summary>
        /// The button stays disabled across the await so a second click cannot start another check.
        /// The dialog opens only when CheckForUpdates returns true, owned by the window containing
        /// MainWindowDataContext.MainContent.
        /// </summary>
        private async void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            CheckForUpdates.IsEnabled = false;
            if (_downloadOnlineUpdates != null)
            {
                if (await _downloadOnlineUpdates.CheckForUpdates() == true)
                {
                    _downloadOnlineUpdates.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    _downloadOnlineUpdates.Owner = Window.GetWindow(_firmwareUpgradeOptionsViewModel.MainWindowDataContext.MainContent);
                    _downloadOnlineUpdates.ShowDialog();
                }
            }
            CheckForUpdates.IsEnabled = true;
        }

        /// <summary>
        /// SelectedValue is cast to string; index and value go to the dialog together.
        /// </summary>
        private void comboBoxCheckForUpdates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedIndex = ((Selector)sender).SelectedIndex;
            var selectedValue = (string)((Selector)sender).SelectedValue;
            _downloadOnlineUpdates.UpdateDeviceinfowithUPFfile(selectedValue, selectedIndex);
        }

        private void TemplateSelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null-conditional passes null when the selection is cleared.
            var templatename = ((Selector)sender).SelectedValue?.ToString();
            _firmwareUpgradeOptionsViewModel.EnableDisableCloneFileBrowseButton(templatename);
        }

        /// <summary>
        /// The password text is passed on so the view model can decide whether Add is enabled.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var password = ((PasswordBox)sender).Password;
            _firmwareUpgradeOptionsViewModel.EnableDisableAddButton(password);
        }

        /// <summary>
        /// Any edit to the template fields drops the grid selection, then the view model
        /// re-evaluates the template buttons.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.TemplateDataGrid.UnselectAllCells();
            _firmwareUpgradeOptionsViewModel.EnableDisableTemplateButtons();
        }

        /// <summary>
        /// Same refill as Save, but it does not disable the edit, save and remove buttons
        /// afterwards.
        /// </summary>
        private void TemplatInfoAddButton_Click(object sender, RoutedEventArgs e)
        {
            _firmwareUpgradeOptionsViewModel.AddTemplateInfo();
            _comboboxTemplateData = _firmwareUpgradeOptionsViewModel.GetTemplateNames();
            this.ComboboxTemplateSelection.Items.Clear();
            foreach (string item in _comboboxTemplateData)
            {
                this.ComboboxTemplateSelection.Items.Add(item);
            }

            if (ComboboxTemplateSelection.Items.Count > 0)
            {
                this.TemplateSelectionGroupBox.IsEnabled = true;
                ComboboxTemplateSelection.SelectedIndex = 0;
            }
            this.TemplateDataGrid.UnselectAllCells();
        }

        private void UpdateTemplateSelectionComboboxFromDisk()
        {
            try
            {
                _comboboxTemplateData = _firmwareUpgradeOptionsViewModel.GetTemplateNames();
                this.ComboboxTemplateSelection.Items.Clear();
                foreach (string item in _comboboxTemplateData)
                {
                    this.ComboboxTemplateSelection.Items.Add(item);
                }

                if (ComboboxTemplateSelection.Items.Count > 0)
                {
                    this.TemplateSelectionGroupBox.IsEnabled = true;
                    ComboboxTemplateSelection.SelectedIndex = 0;
                    // Unlike the Add and Save refreshes, this one also hands the first name to the
                    // view model. Any failure while reading names is logged, so construction
                    // still completes with whatever the combobox held.
                    _firmwareUpgradeOptionsViewModel.SelectedComboboxTemplateItem = _comboboxTemplateData[0];
                }
            }
            catch (Exception ex)
            {
                // Logged with this file and method name; the combobox keeps whatever it held when
                // the exception occurred.
                Evritor.UpgradeUtility.LogManager.WriteErrorLog("FirmwareUpgradeOptions.xaml.cs", "UpdateTemplateSelectionComboboxFromDisk", ex);
            }
        }

        /// <summary>
        /// The check is case-sensitive and matches "uic" anywhere in the text. It only ever enables
        /// the Add button; it never disables it.
        /// </summary>
        private void CloneFileTemplateCreation_TextChanged(object sender, TextChangedEventArgs e)
        { 
            var cloneFile = ((TextBox)sender).Text;
            if(cloneFile.Contains("uic"))
                _firmwareUpgradeOptionsViewModel.EnableTemplateAddButtom(true);
        }

        /// <summary>
        /// An empty octet box turns scanning off. Both start-address properties are then assigned
        /// to themselves, so their setters run again with the current values. Every exception is
        /// swallowed.
        /// </summary>
        private void IP_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                _nwScanInfo = ((FirmwareUpgradeOptionsViewModel)((FrameworkElement)sender).DataContext).NetworkScanInfo;
                if (_nwScanInfo != null)
                {
                    var txtbox = sender as TextBox;
                    if (txtbox != null && string.IsNullOrEmpty(txtbox.Text))
                    {
                        _nwScanInfo.ScanEnableDisable = false;
                    }
                    _nwScanInfo.StartIPAddressField4 = _nwScanInfo.StartIPAddressField4;
                    _nwScanInfo.StartIPAddressField8 = _nwScanInfo.StartIPAddressField8;
                }
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// A period in the first box jumps to the second and sets focusMoved; any other key clears
        /// it.
        /// </summary>
        private void txtboxFirstPart_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.OemPeriod)
                {
                    this.txtOct2.Focus();
                    focusMoved = true;
                }
                else
                {
                    focusMoved = false;
                }
            }
            catch (Exception)
            {                
            }
        }

        private void txtboxSecondPart_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.OemPeriod && !focusMoved)
                {
                    this.txtOct3.Focus();
                    focusMoved = true;
                }
                else
                {
                    focusMoved = false;
                }
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// The third box does not use the flag; a period always jumps to the fourth box.
        /// </summary>
        private void txtboxThridPart_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.OemPeriod)
                {
                    this.txtOct4.Focus();
                }
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// After any key is released, a box holding exactly three characters moves focus on. For
        /// example, typing "192" advances to the next octet, and so does an arrow key released
        /// while the box is full.
        /// </summary>
        private void txtboxFirstPart_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (((TextBox)sender).Text.Length == 3)
                {
                    txtOct2.Focus();
                }
            }
            catch (Exception)
            {                
            }
        }

        private void txtboxSecondPart_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (((TextBox)sender).Text.Length == 3)
                {
                    txtOct3.Focus();
                }
            }
            catch (Exception)
            {                
            }
        }

        private void txtboxThridPart_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (((TextBox)sender).Text.Length == 3)
                {
                    txtOct4.Focus();
                }
            }
            catch (Exception)
            {                
            }
        }

        private void dataGridFirmware_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Passes the header checkbox state on so the view model can select or clear every upgrade
        /// row.
        /// </summary>
        private void chkHeader_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var chkB = sender as CheckBox;
                if (chkB != null)
                {
                    var isChecked = chkB.IsChecked.Value;
                    _firmwareUpgradeOptionsViewModel.SelectUnSelectAllUpgradeOptions(isChecked);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rows flagged DisableChangesWhilePerformingUpgrade skip the clone-only rules, but still
        /// take part in the header check below. When a row is checked in
        /// SkipFirmwareUpdateAndLoadCloneFile mode, the row's clone-only option is enabled, or the
        /// box is unchecked again if that fails. In every other case the option is disabled.
        /// </summary>
        private void Select_CheckBox_CheckedUnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                var checkBox = sender as CheckBox;
                if (checkBox != null)
                {
                    var isChecked = checkBox.IsChecked.Value;

                    var fileupgradeData = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;

                    if (fileupgradeData != null)
                    {
                        if (fileupgradeData.DisableChangesWhilePerformingUpgrade == false)
                        {
                            if (isChecked)
                            {
                                if (_firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile)
                                {
                                    //if true enable, else disable and uncheck
                                    if (!fileupgradeData.EnablePerformLoadNewCloneFileOnlyOption())
                                        checkBox.IsChecked = false;
                                }
                                else
                                {
                                    //disable performloadcloneonly option for this file upgrade
                                    fileupgradeData.DisablePerformLoadNewCloneFileOnlyOption(false);
                                }
                            }
                            else
                            {
                                //disable performloadcloneonly option for this file upgrade
                                fileupgradeData.DisablePerformLoadNewCloneFileOnlyOption(false);
                            }
                        }
                    }
                    // All is true for an empty collection too, so the header is cleared then as
                    // well. The header is only ever cleared here, never set.
                    var allFirmwareItemsUnchecked =
                        _firmwareUpgradeOptionsViewModel.Firmwareupgradedata.All(x => !x.SelectForUpgrade);
                    if (allFirmwareItemsUnchecked)
                        chkHeader.IsChecked = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The selected item's text is the map key. An unknown key leaves value null, which clears
        /// the mask box and passes null on. A null selection throws, is caught, and nothing is
        /// updated.
        /// </summary>
        private void ComboBoxItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var comboBox = sender as ComboBox;
                if (comboBox != null)
                {
                    var item = comboBox.SelectedItem.ToString();
                    _map.TryGetValue(item, out string value);
                    this.txtBoxNetworkScanSubnetMask.Text = value;
                    _firmwareUpgradeOptionsViewModel.UpdateStartIPandEndIP(item, value);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gives callers the same view model instance this control uses as its DataContext.
        /// </summary>
        public FirmwareUpgradeOptionsViewModel FirmwareUpgradeOptionsVMGetInstance()
        {
            return _firmwareUpgradeOptionsViewModel;
        }
    }
}
