/*
 * Code-behind for a WPF user control that drives a firmware upgrade screen. The constructor builds
 * one view model, gives it a back-reference to this control, makes it the DataContext, then fills
 * the template combo box and the network-interface list. Most handlers read the bound
 * FirmwareUpgradeData or FirmwareTemplateInfo from the sender's DataContext or the grid's current
 * item and pass it to the view model, which holds the data. Fields carry state between events: the
 * last row whose expander fired, the current template, the interface-to-subnet map and a flag
 * shared by the octet key handlers. After each template add, save or remove, the combo box items
 * are rebuilt from the view model's name list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Evritor.CommonServices;
using Evritor.UpgradeUtility.Model;
using Evritor.FirmwareManagementTool.Model;
using Evritor.FirmwareManagementTool.ViewModels;
using System.Windows.Media;

namespace Evritor.FirmwareManagementTool.ViewComponents
{
    /// <summary>
    /// Interaction logic for FirmwareUpgradeOptions.xaml
    /// </summary>
    public partial class FirmwareUpgradeOptions : UserControl
    {
        /// <summary>
        /// Row data from the latest row button or combo box event; each handler overwrites it
        /// before use, so it only ever refers to the last row touched.
        /// </summary>
        FirmwareUpgradeData _firmwaredata = null;
        /// <summary>
        /// Row whose expander fired last; the Expanded branch uses it to clear the previous row's
        /// details and toast popup flags when a different row is expanded.
        /// </summary>
        FirmwareUpgradeData _old_firmwaredata = null;
        /// <summary>
        /// Set when a period key moves focus from one octet box to the next; the second-octet
        /// KeyDown handler does not move focus while it is true.
        /// </summary>
        private bool focusMoved;
        /// <summary>
        /// Maps each interface key shown in comboBoxNetworkScanSettings to its subnet mask text;
        /// the view model fills it in GetActiveNetworkInterfaces and ComboBoxItem_SelectionChanged
        /// reads it.
        /// </summary>
        Dictionary<string, string> _map;

        /// <summary>
        /// Single dialog created in the constructor; CheckForUpdates_Click reuses this same
        /// instance on every click.
        /// </summary>
        DownloadOnlineUpdates _downloadOnlineUpdates = null;
        object _dataGridRowDetailsExpandLock = new object();
        /// <summary>
        /// Latest template names fetched from the view model; the combo box items are rebuilt from
        /// this array.
        /// </summary>
        String[] _comboboxTemplateData = null;
        /// <summary>
        /// Template that TemplateDataGrid last reported as current; Edit and Remove act on it, and
        /// it stays null until the first cell selection change.
        /// </summary>
        FirmwareTemplateInfo _firmwareTemplateInfoSelected = null;
        FirmwareUpgradeOptionsViewModel _firmwareUpgradeOptionsViewModel = null;
        /// <summary>
        /// Network scan settings taken from the sender's view model in IP_TextChanged.
        /// </summary>
        NetworkScanInfo _nwScanInfo = null;

        /// <summary>
        /// Order matters: the view model must exist before the dialog and DataContext use it. Local
        /// upgrade starts checked and the online controls start disabled, then templates and
        /// network interfaces are loaded.
        /// </summary>
        public FirmwareUpgradeOptions()
        {
            InitializeComponent();
            //Create instance of Firmware Upgrade View Model Object
            _firmwareUpgradeOptionsViewModel = new FirmwareUpgradeOptionsViewModel();
            // Created only after the view model, because its constructor receives it.
            _downloadOnlineUpdates = new DownloadOnlineUpdates(_firmwareUpgradeOptionsViewModel);
            // Gives the view model a reference back to this control.
            _firmwareUpgradeOptionsViewModel.MainContent = this;
            DataContext = _firmwareUpgradeOptionsViewModel;
            //Make the Local Upgrade Radio Button Checked Initially
            Local_Upgrade_radioButton.IsChecked = true;
            //Online Upgrade Radio Button Checked Disabled
            comboBoxCheckForUpdates.IsEnabled = false;
            CheckForUpdates.IsEnabled = false;
            _map = new Dictionary<string, string>();
            UpdateTemplateSelectionComboboxFromDisk();
            // Fills the interface combo box and subnet text box and populates _map, which
            // ComboBoxItem_SelectionChanged later looks up.
            GetActiveNetworkInterfaces(comboBoxNetworkScanSettings,txtBoxNetworkScanSubnetMask,_map);
        }

        /// <summary>
        /// Thin wrapper that passes the controls and the shared map on to the view model.
        /// </summary>
        private void GetActiveNetworkInterfaces(ComboBox comboBoxNetworkScanSettings, TextBox txtBoxNetworkScanSubnetMask,Dictionary<string,string> map )
        {
            _firmwareUpgradeOptionsViewModel.GetActiveNetworkInterfaces(comboBoxNetworkScanSettings, txtBoxNetworkScanSubnetMask,map);
        }

        /// <summary>
        /// Passes the clicked row's data to UpdateCloneFile with false;
        /// cbRowDetailsVis_SelectionChanged makes the same call with true.
        /// </summary>
        private void Button_Click_CloneFile(object sender, RoutedEventArgs e)
        {
            _firmwaredata = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;
            _firmwareUpgradeOptionsViewModel.UpdateCloneFile(_firmwaredata, false);
        }

        /// <summary>
        /// After the update, a row whose ConfigOptions is CloneFile gets its details expanded, but
        /// only once dataGridFirmware has been assigned.
        /// </summary>
        private void cbRowDetailsVis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _firmwaredata = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;
            _firmwareUpgradeOptionsViewModel.UpdateCloneFile(_firmwaredata, true);
            //Default Selection while loading the firmware files form Plugins
            if (dataGridFirmware != null)
            {
                if (_firmwaredata.ConfigOptions == ConfigOptions.CloneFile)
                {
                    _firmwaredata.DataGridRowDetailsExpand = true;
                }
            }
        }
       
        /// <summary>
        /// Handles both Expanded and Collapsed by comparing the routed event name. In each case it
        /// climbs from the expander to the first DataGridRow and flips that row's
        /// DetailsVisibility. On Expanded, a different previously recorded row has its expand and
        /// toast flags cleared.
        /// </summary>
        private void Expander_OnExpandedCollapsed(object sender, RoutedEventArgs e)
        {
            FirmwareUpgradeData temp = null;
            temp = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;
            if (e.RoutedEvent.Name == "Expanded")
            {
                // Walks upward through VisualTreeHelper.GetParent until a DataGridRow is found or
                // the root is passed.
                for (Visual iterVisual = sender as Visual; iterVisual != null; iterVisual = VisualTreeHelper.GetParent(iterVisual) as Visual)
                {
                    if (iterVisual is DataGridRow)
                    {
                        DataGridRow row = (DataGridRow)iterVisual as DataGridRow;
                        /* Workaround to make sure the DataGridRowDetails will be visible when we click the expander even though there was no other rows been expanded before */
                        row.DetailsVisibility = (row.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible);
                        break;
                    }
                }
                // Reference comparison: expanding the same row again leaves its own flags
                // untouched.
                if (_old_firmwaredata != temp && _old_firmwaredata != null)
                {
                    _old_firmwaredata.DataGridRowDetailsExpand = false;
                    _old_firmwaredata.DataGridRowDetailsToastPopup = false;
                }
            }
            if (e.RoutedEvent.Name == "Collapsed")
            {
                for (Visual iterVisual = sender as Visual; iterVisual != null; iterVisual = VisualTreeHelper.GetParent(iterVisual) as Visual)
                {
                    if (iterVisual is DataGridRow)
                    {
                        DataGridRow row = (DataGridRow)iterVisual as DataGridRow;
                        /* Workaround to make sure the DataGridRowDetails will be visible when we click the expander even though there was no other rows been expanded before */
                        row.DetailsVisibility = (row.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible);
                        break;
                    }
                }
            }

            // Recorded after both branches, so a collapse also updates which row counts as the
            // previous one.
            _old_firmwaredata = temp;
        }

        /// <summary>
        /// Sets the row's toast popup flag before awaiting the diagnostics call, so the popup is
        /// open while the information is collected.
        /// </summary>
        private async void Button_Click_Diagnostics(object sender, RoutedEventArgs e)
        {   
            _firmwaredata = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;
            //Open the Toast Popup
            _firmwaredata.DataGridRowDetailsToastPopup = true;
            //call to collect the Diagnostics information
            await _firmwareUpgradeOptionsViewModel.GetDiagnosticInfo(_firmwaredata);
        }

        /// <summary>
        /// Clears the toast popup flag of the row that owns the toggle button.
        /// </summary>
        private void ToastCloseToggleButton_Click(object sender, RoutedEventArgs e)
        {
            _firmwaredata = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;
            //close the Toast Popup
            _firmwaredata.DataGridRowDetailsToastPopup = false;
        }     

        private void Popup_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }  
        private void Popup_Opened(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Same refresh as TemplatInfoAddButton_Click, plus disabling the edit, save and remove
        /// buttons at the end. With no names, the group box keeps its current enabled state.
        /// </summary>
        private void Button_Click_Save(object sender, RoutedEventArgs e)
        {
            _firmwareUpgradeOptionsViewModel.SaveTemplateInfo();            
                _comboboxTemplateData = _firmwareUpgradeOptionsViewModel.GetTemplateNames();
                // Items are cleared first so names are not duplicated across refreshes.
                ComboboxTemplateSelection.Items.Clear();
                foreach (string item in _comboboxTemplateData)
                {
                    ComboboxTemplateSelection.Items.Add(item);
                }

            if (ComboboxTemplateSelection.Items.Count > 0)
            {
                TemplateSelectionGroupBox.IsEnabled = true;
                ComboboxTemplateSelection.SelectedIndex = 0;
            }
            TemplateDataGrid.UnselectAllCells();
            _firmwareUpgradeOptionsViewModel.DisableEditSaveRemoveTemplateButtons();

        }

        /// <summary>
        /// Removes the template last made current in the grid, then reloads; unlike Save and Add,
        /// this reload also sets SelectedComboboxTemplateItem.
        /// </summary>
        private void Button_Click_Remove(object sender, RoutedEventArgs e)
        {
            _firmwareUpgradeOptionsViewModel.TemplateInfoRemove(_firmwareTemplateInfoSelected);
            UpdateTemplateSelectionComboboxFromDisk(); 

        }

         
        /// <summary>
        /// Edits whichever template the grid last reported as current.
        /// </summary>
        private void Button_Click_Edit(object sender, RoutedEventArgs e)
        {
            _firmwareUpgradeOptionsViewModel.TemplateInfoEdit(_firmwareTemplateInfoSelected);

        }
        
        /// <summary>
        /// Uses the grid's CurrentItem rather than the cells in the event args, so the stored
        /// template follows the current row.
        /// </summary>
        private void TemplateDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            _firmwareTemplateInfoSelected = (FirmwareTemplateInfo)((DataGrid)sender).CurrentItem;

            _firmwareUpgradeOptionsViewModel.TemplateDataGridSelectionChanged(_firmwareTemplateInfoSelected);
            

        }

        /// <summary>
        /// Each control is null-checked before use, unlike in OnlineradioButton_Checked. Unchecks
        /// online, enables the local file path and browse button, and disables both online
        /// controls.
        /// </summary>
        private void Local_Upgrade_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (OnlineradioButton != null)
            {
                OnlineradioButton.IsChecked = false;
            }
            //Disable Online Upgrade Drop down
            if (comboBoxCheckForUpdates != null)
            {
                comboBoxCheckForUpdates.IsEnabled = false;
            }
            //Enable Local Upgrade TextBox
            if (UpfFilePath != null)
            {
                UpfFilePath.IsEnabled = true;
            }
            //Enable Local Upgrade Browse Button
            if (UpfFileBrowseButton != null)
            {
                UpfFileBrowseButton.IsEnabled = true;
            }
            //Online Upgrade Radio Button Checked Disabled
            if (CheckForUpdates != null)
            {
                CheckForUpdates.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirror of the local handler: unchecks local, disables the file path and browse button,
        /// and enables the version list and the CheckForUpdates button.
        /// </summary>
        private void OnlineradioButton_Checked(object sender, RoutedEventArgs e)
        {
            Local_Upgrade_radioButton.IsChecked = false;
            UpfFilePath.IsEnabled = false;
            UpfFileBrowseButton.IsEnabled = false;
            comboBoxCheckForUpdates.IsEnabled = true;
            CheckForUpdates.IsEnabled = true;
        }

        /// <summary>
        /// The button stays disabled while the check runs and is re-enabled afterwards whatever the
        /// result. When CheckForUpdates returns true, the shared dialog is centred, owned by the
        /// window holding the main window content, and shown modally, so the handler waits until it
        /// closes.
        /// </summary>
        private async void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            CheckForUpdates.IsEnabled = false;
            if (_downloadOnlineUpdates != null)
            {
                bool retVal = await _downloadOnlineUpdates.CheckForUpdates();
                if (retVal)
                {
                    _downloadOnlineUpdates.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    _downloadOnlineUpdates.Owner = System.Windows.Window.GetWindow(_firmwareUpgradeOptionsViewModel.MainWindowDataContext.MainContent);
                    _downloadOnlineUpdates.ShowDialog();
                }
            }
            CheckForUpdates.IsEnabled = true;


        }

        /// <summary>
        /// Passes both the index and the value; with no selection the index is -1 and the value
        /// null.
        /// </summary>
        private void comboBoxCheckForUpdates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int i = ((ComboBox)sender).SelectedIndex;
            string strVersion = (string)((ComboBox)sender).SelectedValue;
            _downloadOnlineUpdates.UpdateDeviceinfowithUPFfile(strVersion, i);

        }

        private void TemplateSelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null-conditional ToString yields null when nothing is selected, and that null is
            // passed to the view model.
            String value = ((ComboBox)sender).SelectedValue?.ToString();
            _firmwareUpgradeOptionsViewModel.EnableDisableCloneFileBrowseButton(value);
            
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Forwards the full password text on every change to EnableDisableAddButton.
            String value = ((PasswordBox)sender).Password;
            _firmwareUpgradeOptionsViewModel.EnableDisableAddButton(value);
            
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any typing deselects the template grid before the view model re-evaluates its
            // template buttons.
            TemplateDataGrid.UnselectAllCells();
            _firmwareUpgradeOptionsViewModel.EnableDisableTemplateButtons();
            
        }

        /// <summary>
        /// Adds a template, then rebuilds the combo box; when at least one name exists the group
        /// box is enabled and the first name selected.
        /// </summary>
        private void TemplatInfoAddButton_Click(object sender, RoutedEventArgs e)
        {
            _firmwareUpgradeOptionsViewModel.AddTemplateInfo();
            _comboboxTemplateData = _firmwareUpgradeOptionsViewModel.GetTemplateNames();
            ComboboxTemplateSelection.Items.Clear();
            foreach (string item in _comboboxTemplateData)
            {
                ComboboxTemplateSelection.Items.Add(item);
            }

            if (ComboboxTemplateSelection.Items.Count > 0)
            {
                TemplateSelectionGroupBox.IsEnabled = true;
                ComboboxTemplateSelection.SelectedIndex = 0;
            }
            TemplateDataGrid.UnselectAllCells();
        }


        /// <summary>
        /// Used at start-up and after a removal. Unlike the Add and Save refreshes, it also copies
        /// the first name to SelectedComboboxTemplateItem. Any exception is swallowed, which can
        /// leave the combo box empty or partly filled.
        /// </summary>
        private void UpdateTemplateSelectionComboboxFromDisk()
        {
            try
            {
                //Update ComboboxTemplateSelection
                _comboboxTemplateData = _firmwareUpgradeOptionsViewModel.GetTemplateNames();
                ComboboxTemplateSelection.Items.Clear();
                foreach (string item in _comboboxTemplateData)
                {
                    ComboboxTemplateSelection.Items.Add(item);
                }
                //Make the First Combobox item selected initially
                if (ComboboxTemplateSelection.Items.Count > 0)
                {
                    TemplateSelectionGroupBox.IsEnabled = true;
                    ComboboxTemplateSelection.SelectedIndex = 0;
                    _firmwareUpgradeOptionsViewModel.SelectedComboboxTemplateItem = _comboboxTemplateData[0];
                }
            }
            catch (Exception ) { }
            
        }

        /// <summary>
        /// Case-sensitive substring test on "uic"; this handler only ever enables the add button
        /// and never disables it.
        /// </summary>
        private void CloneFileTemplateCreation_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Enable Template Add Button
            if (((TextBox)sender).Text.Contains("uic"))
            {
                _firmwareUpgradeOptionsViewModel.EnableTemplateAddButtom(true);
            }
        }

        /// <summary>
        /// Reads NetworkScanInfo from the sender's DataContext rather than the field. An empty box
        /// sets ScanEnableDisable to false. The two start-address fields are read and written back
        /// unchanged, which runs their setters again.
        /// </summary>
        private void IP_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                FirmwareUpgradeOptionsViewModel firmwareUpgradeOptionsView = (FirmwareUpgradeOptionsViewModel)((FrameworkElement)sender).DataContext;
                _nwScanInfo = firmwareUpgradeOptionsView.NetworkScanInfo;
                if (_nwScanInfo != null)
                {
                    var textBox = sender as TextBox;
                    if (textBox != null 
                        && string.IsNullOrEmpty(textBox.Text))
                    {
                        _nwScanInfo.ScanEnableDisable = false;
                    }
                    string sVal = _nwScanInfo.StartIPAddressField4;
                    _nwScanInfo.StartIPAddressField4 = sVal;
                    sVal = _nwScanInfo.StartIPAddressField8;
                    _nwScanInfo.StartIPAddressField8 = sVal;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// A period in the first octet jumps to the second box and sets focusMoved; any other key
        /// clears it.
        /// </summary>
        private void txtboxFirstPart_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.OemPeriod)
                {
                    txtOct2.Focus();
                    focusMoved = true; // mark that we don't need to process KeyUp
                }
                else focusMoved = false;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A period moves to the third box only when focusMoved is false. A period arriving while
        /// it is true only clears the flag, so the next period press moves focus.
        /// </summary>
        private void txtboxSecondPart_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.OemPeriod && focusMoved == false)
                {
                    txtOct3.Focus();
                    focusMoved = true; // mark that we don't need to process KeyUp;
                }
                else focusMoved = false;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A period moves to the fourth box without reading or changing focusMoved.
        /// </summary>
        private void txtboxThridPart_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.OemPeriod)
                {
                    txtOct4.Focus();
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Auto-advance: with text "192" the length is 3, so focus moves to the second box.
        /// </summary>
        private void txtboxFirstPart_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (((TextBox)sender).Text.Length == 3) // 3 digits entered
                {
                    txtOct2.Focus();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same three-character rule, moving to the third box.
        /// </summary>
        private void txtboxSecondPart_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (((TextBox)sender).Text.Length == 3) // 3 digits entered
                {
                    txtOct3.Focus();
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Same three-character rule, moving to the fourth box.
        /// </summary>
        private void txtboxThridPart_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (((TextBox)sender).Text.Length == 3) // 3 digits entered
                {
                    txtOct4.Focus();
                }
            }
            catch (Exception ) { }
        }

        private void dataGridFirmware_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

     
        /// <summary>
        /// Passes the header's checked state to SelectUnSelectAllUpgradeOptions.
        /// </summary>
        private void chkHeader_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var checkbox = sender as CheckBox;
                if (checkbox != null)
                {
                    bool chk = (bool)checkbox.IsChecked;
                    _firmwareUpgradeOptionsViewModel.SelectUnSelectAllUpgradeOptions(chk);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only while SkipFirmwareUpdateAndLoadCloneFile is set does the device type change a row's
        /// config. An "EPack" row selected for upgrade becomes CloneFile with editing and the
        /// options combo box locked. A deselected "EPack" row goes back to LoadDefaultConfigOnly
        /// with both unlocked. An "EPackLite" row becomes FailSafeImage with its combo box locked,
        /// whatever its selection.
        /// </summary>
        private void Select_CheckBox_CheckedUnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb != null)
                {
                    bool chk = (bool)cb.IsChecked;
                    FirmwareUpgradeData firmwareUpgradeData = (FirmwareUpgradeData)((FrameworkElement)sender).DataContext;

                    if (firmwareUpgradeData != null && _firmwareUpgradeOptionsViewModel.SkipFirmwareUpdateAndLoadCloneFile)
                    {
                        if (firmwareUpgradeData.SelectForUpgrade && firmwareUpgradeData.DeviceTypeForUpgradePlugin == "EPack")
                        {
                            firmwareUpgradeData.ConfigOptions = ConfigOptions.CloneFile;
                            firmwareUpgradeData.EnableDisableGridRowEditing = false;
                            firmwareUpgradeData.EnableDisableConfigOptionsCombobox = false;
                        }
                        if (!(firmwareUpgradeData.SelectForUpgrade) && firmwareUpgradeData.DeviceTypeForUpgradePlugin == "EPack")
                        {
                            firmwareUpgradeData.ConfigOptions = ConfigOptions.LoadDefaultConfigOnly;
                            firmwareUpgradeData.EnableDisableGridRowEditing = true;
                            firmwareUpgradeData.EnableDisableConfigOptionsCombobox = true;
                        }
                        if (firmwareUpgradeData.DeviceTypeForUpgradePlugin == "EPackLite")
                        {
                            firmwareUpgradeData.ConfigOptions = ConfigOptions.FailSafeImage;
                            firmwareUpgradeData.EnableDisableConfigOptionsCombobox = false;
                        }

                    }


                    
                    //Uncheck the SelectAll Checkbox if the Item are selected/deselected to make sure to synchronize with the grid 
                    if ((_firmwareUpgradeOptionsViewModel.Firmwareupgradedata.All(x => x.SelectForUpgrade == false)))
                    {
                        // Reached when no row is selected, and also for an empty list because All
                        // returns true then; this handler never sets the header to checked.
                        chkHeader.IsChecked = false;
                    }
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Looks up the selected interface key in _map. When the key is missing, TryGetValue sets
        /// val_ to null, and that null goes to both the subnet box and UpdateStartIPandEndIP.
        /// </summary>
        private void ComboBoxItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;
                if (cb != null)
                {
                    
                    string key_ = cb.SelectedItem.ToString();
                    string val_ = string.Empty;
                    _map.TryGetValue(key_, out val_);
                    txtBoxNetworkScanSubnetMask.Text = val_;
                    _firmwareUpgradeOptionsViewModel.UpdateStartIPandEndIP(key_,val_);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Gives other code the view model this control created and uses as its DataContext.
        /// </summary>
        public FirmwareUpgradeOptionsViewModel FirmwareUpgradeOptionsVMGetInstance()
        {
            if (_firmwareUpgradeOptionsViewModel == null)
                return null;
            else
                return _firmwareUpgradeOptionsViewModel;
        }


    }
}
