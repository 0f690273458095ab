/*
 * Manages firmware templates, each with a name, a passcode, a config option and an optional clone
 * file path, held in a collection shared with the caller. That collection is written to an XML
 * file after every add, edit and removal. One FirmwareTemplateInfo passed in serves as the edit
 * form: its fields hold what the user is typing, and its Enable flags decide which of the Add,
 * Edit, Remove, Save and browse buttons are active. Add, Edit followed by Save, and Remove copy
 * values between the form and list entries. Applying a template copies its settings into each
 * device row marked for upgrade and keeps per-template device counts. Stored names have their
 * first underscore doubled; it is made single again when an entry is loaded into the form.
 */
using Evritor.CommonServices;
using Evritor.FirmwareManagementTool.Frameworks;
using Evritor.FirmwareManagementTool.Model;
using Microsoft.Win32;
using JaldeMex.BrandIdentity.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows.Controls;
using System.Xml.Serialization;
using Evritor.UpgradeUtility;

using NotificationObject = Evritor.FirmwareManagementTool.Frameworks.NotificationObject;
namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// View Model for the template creation
    /// </summary>
    public class TemplateInfoViewModel : NotificationObject
    {
        /// <summary>
        /// This is the caller's own collection, so adds and removes here show up wherever it is
        /// bound, and it is the object that gets serialized.
        /// </summary>
        private ObservableCollection<FirmwareTemplateInfo> firmwareTemplateData;
        /// <summary>
        /// Only used to choose the browse dialog's starting folder, and only when it names a file
        /// that exists.
        /// </summary>
        private string cloneFile = string.Empty;
        private string cloneFilePath = string.Empty;
        private FirmwareTemplateInfo firmwareTemplateInfo;
        /// <summary>
        /// Highest template ID seen so far. Loading raises it to the largest stored ID, and
        /// AddCommand pre-increments it, so IDs keep growing. Example: loaded IDs 2 and 7 leave it
        /// at 7, and the next new template gets 8.
        /// </summary>
        private int templateID;
        /// <summary>
        /// Set once the user confirms a removal, so the remaining device rows linked to the same
        /// template are cleared without asking again. RemoveTemplateInfo resets it before each
        /// removal.
        /// </summary>
        private bool isUserSelectedToRemoveTemplate;
        /// <summary>
        /// Holds the device collection last passed to ApplyTemplateToSelectedDevices.
        /// </summary>
        private ObservableCollection<FirmwareUpgradeData> firmwareupgradeCollection;
        /// <summary>
        /// The name the form held when Edit was pressed, in single-underscore form.
        /// SaveTemplateInfo uses it to tell whether the name changed and to find the entry to
        /// update.
        /// </summary>
        private string templateNameWhenEditIsApplied = string.Empty;
        /// <summary>
        /// TemplateInfoViewModel
        /// </summary>
        /// <param name="firmwareTemplateInfo"></param>
        /// <param name="firmwareTemplateData"></param>
        public TemplateInfoViewModel(FirmwareTemplateInfo firmwareTemplateInfo, ObservableCollection<FirmwareTemplateInfo> firmwareTemplateData)
        {
            // The form is reset to its starting state (RestoreConfig, every button off) before the
            // saved templates are appended to the shared collection. Any exception, including a
            // null form, is swallowed so the view model is still created.
            try
            {
                this.firmwareTemplateData = firmwareTemplateData;
                this.firmwareTemplateInfo = firmwareTemplateInfo;
                firmwareTemplateInfo.ConfigOptions = ConfigOptions.RestoreConfig;
                firmwareTemplateInfo.EnableCloneFileBrowseButton = false;
                firmwareTemplateInfo.EnableTemplateCreationAddButton = false;
                firmwareTemplateInfo.EnableTemplateCreationEditButton = false;
                firmwareTemplateInfo.EnableTemplateCreationRemoveButton = false;
                firmwareTemplateInfo.EnableTemplateCreationSaveButton = false;
                LoadXmlTemplateInfoFromDisk();

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Lets the user pick a .uic clone file and writes its full path into the form. A cancelled
        /// dialog leaves the current path as it was.
        /// </summary>
        public void BrowseCloneFile()
        {
            try
            {
                OpenFileDialog diag = new OpenFileDialog();
                diag.Title = "Browse Clone  Files";
                diag.CheckFileExists = true;
                diag.CheckPathExists = true;
                diag.DefaultExt = "uic";
                diag.Filter = "Clone files (*.uic)|*.uic";
                diag.FilterIndex = 2;
                diag.RestoreDirectory = true;
                diag.ReadOnlyChecked = true;
                diag.ShowReadOnly = true;

                if (!string.IsNullOrEmpty(cloneFile) && File.Exists(cloneFile))
                {
                    diag.InitialDirectory = System.IO.Path.GetDirectoryName(cloneFile);
                }
                bool? isFileSelected = diag.ShowDialog();
                // ShowDialog returns null or false when nothing was chosen, and GetValueOrDefault
                // treats both as no selection.
                if (isFileSelected.GetValueOrDefault())
                {
                    firmwareTemplateInfo.CloneFilePath = diag.FileName;
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Adds the form's contents as a new template when both name and passcode are filled, then
        /// clears the form and saves to disk. It does nothing if UploadNewConfig is chosen without
        /// a clone file. It does nothing beyond the duplicate warning when the name is already
        /// taken.
        /// </summary>
        internal void AddCommand()
        {
            try
            {
                if (!string.IsNullOrEmpty(firmwareTemplateInfo.TemplateName) && !string.IsNullOrEmpty(firmwareTemplateInfo.PassCode))
                {
                    if (firmwareTemplateInfo.ConfigOptions == ConfigOptions.UploadNewConfig && string.IsNullOrEmpty(firmwareTemplateInfo.CloneFilePath))
                    {
                        return;
                    }
                    else if (!IsThetemplateNameAlreadyexists(firmwareTemplateInfo.TemplateName))
                    {
                        FirmwareTemplateInfo template = new FirmwareTemplateInfo();
                        // The name is encoded before storing. Example: "A_B_C" is stored as
                        // "A__B_C"; only the first underscore is doubled.
                        if (firmwareTemplateInfo.TemplateName.Contains("_"))
                        {
                            firmwareTemplateInfo.TemplateName = ReplaceFirstOccurrence(firmwareTemplateInfo.TemplateName, "_", "__");
                        }
                        // The pre-increment keeps every new ID above every existing one, including
                        // loaded ones.
                        template.TemplateID = ++templateID;
                        template.TemplateName = firmwareTemplateInfo.TemplateName;
                        template.PassCode = firmwareTemplateInfo.PassCode;
                        template.ConfigOptions = firmwareTemplateInfo.ConfigOptions;
                        template.CloneFilePath = firmwareTemplateInfo.CloneFilePath;
                        firmwareTemplateData.Add(template);
                        firmwareTemplateInfo.EnableTemplateCreationAddButton = false;
                        // The form keeps the new entry's ID while its other fields are reset for
                        // the next entry.
                        firmwareTemplateInfo.TemplateID = template.TemplateID;
                        firmwareTemplateInfo.TemplateName = string.Empty;
                        firmwareTemplateInfo.PassCode = string.Empty;
                        firmwareTemplateInfo.ConfigOptions = ConfigOptions.RestoreConfig;
                        firmwareTemplateInfo.CloneFilePath = string.Empty;
                        firmwareTemplateInfo.IsEdited = false;
                        // The save runs after the collection change so the file matches what the
                        // list now shows.
                        SaveTemplateInfoToDisk();
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns true, and shows a warning dialog, when the encoded name exactly equals an
        /// existing entry's name. The comparison is ordinal and case-sensitive, so "abc" and "ABC"
        /// are not duplicates.
        /// </summary>
        private bool IsThetemplateNameAlreadyexists(string templateName)
        {
            try
            {
                // Stored names have their first "_" doubled, so the typed name is compared the same way.
                if (templateName.Contains("_"))
                {
                    // Example: a typed "A_B" becomes "A__B" and so matches a stored "A__B".
                    templateName = ReplaceFirstOccurrence(templateName, "_", "__");
                }
                foreach (FirmwareTemplateInfo firmwareTemplateinfo in this.firmwareTemplateData)
                {
                    if (templateName == firmwareTemplateinfo.TemplateName)
                    {
                        string messageDislpayed = "The template name already exists. Please enter a unique name";
                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Duplicate Template Name", messageDislpayed,
MessageDialogButtonGroup.Ok, MessageDialogResult.Ok, MessageDialogImage.Warning);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {

                // An exception counts as no duplicate, so the caller goes on to add or save.
                return false;
            }

        }

        /// <summary>
        /// Copies the selected entry into the form, marks the form as edited and turns Save on and
        /// Add off. Nothing is written until SaveTemplateInfo runs.
        /// </summary>
        internal void EditTemplateInfo(FirmwareTemplateInfo firmwareTemplateInfoSelected)
        {
            try
            {
                // This changes the list entry itself, not a copy. Example: stored "A__B" becomes
                // "A_B". SaveTemplateInfo depends on this, because it finds the entry by comparing
                // its name with templateNameWhenEditIsApplied, which is set from this decoded
                // name.
                if (firmwareTemplateInfoSelected.TemplateName.Contains("__"))
                {
                    firmwareTemplateInfoSelected.TemplateName = ReplaceFirstOccurrence(firmwareTemplateInfoSelected.TemplateName, "__", "_");
                }
                firmwareTemplateInfo.TemplateName = firmwareTemplateInfoSelected.TemplateName;
                templateNameWhenEditIsApplied = firmwareTemplateInfo.TemplateName;
                firmwareTemplateInfo.PassCode = firmwareTemplateInfoSelected.PassCode;
                firmwareTemplateInfo.ConfigOptions = firmwareTemplateInfoSelected.ConfigOptions;
                firmwareTemplateInfo.CloneFilePath = firmwareTemplateInfoSelected.CloneFilePath;
                firmwareTemplateInfo.TemplateID = firmwareTemplateInfoSelected.TemplateID;
                firmwareTemplateInfo.EnableTemplateCreationSaveButton = true;
                firmwareTemplateInfo.EnableTemplateCreationAddButton = false;
                firmwareTemplateInfo.IsEdited = true;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Looks up the selected entry's name by ID, unlinks it from device rows, drops it from the
        /// list, then clears the form and saves.
        /// </summary>
        internal void RemoveTemplateInfo(FirmwareTemplateInfo firmwareTemplateInfoSelected, ObservableCollection<FirmwareUpgradeData> firmwareupgradedata)
        {
            try
            {
                string templateName = string.Empty;
                // Each removal asks again.
                isUserSelectedToRemoveTemplate = false;
                // The name is fetched by ID because the later removal works by name. If no ID
                // matches, the name stays empty.
                foreach (FirmwareTemplateInfo firmwareTemplate in this.firmwareTemplateData)
                {
                    if (firmwareTemplate.TemplateID == firmwareTemplateInfoSelected.TemplateID)
                    {
                        templateName = firmwareTemplate.TemplateName;
                        break;
                    }
                }
                RemoveTemplateLinksFromUpgradeOptionsHomePage(templateName, firmwareupgradedata);
                firmwareTemplateInfo.EnableTemplateCreationEditButton = false;
                firmwareTemplateInfo.EnableTemplateCreationRemoveButton = false;
                firmwareTemplateInfo.TemplateName = string.Empty;
                firmwareTemplateInfo.PassCode = string.Empty;
                firmwareTemplateInfo.ConfigOptions = ConfigOptions.RestoreConfig;
                firmwareTemplateInfo.CloneFilePath = string.Empty;
                firmwareTemplateInfo.IsEdited = false;
                // The save also runs when the user declined the confirmation; the list is then
                // unchanged and the file is rewritten as it was.
                SaveTemplateInfoToDisk();

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// When device rows exist, every row linked to the template is reset to no template: name
        /// "NA", RestoreConfig, empty passcode and clone file. The confirmation is asked only at
        /// the first linked row; later rows reuse the answer. Declining returns at once, so neither
        /// the rows nor the template change. The template is removed by name after all rows are
        /// handled, or straight away when there are no rows.
        /// </summary>
        private void RemoveTemplateLinksFromUpgradeOptionsHomePage(string templateName, ObservableCollection<FirmwareUpgradeData> firmwareupgradedata)
        {
            try
            {
                if (firmwareupgradedata.Count > 0)
                {
                    foreach (FirmwareUpgradeData firmwareUpgradeData in firmwareupgradedata)
                    {
                        if (firmwareUpgradeData.TemplateName == templateName)
                        {
                            if (DoestheUserWantToRemoveTemplateItems())
                            {
                                isUserSelectedToRemoveTemplate = true;
                                firmwareUpgradeData.PassCode = string.Empty;
                                firmwareUpgradeData.TemplateName = "NA";
                                firmwareUpgradeData.CloneFile = string.Empty;
                                firmwareUpgradeData.ConfigOptions = ConfigOptions.RestoreConfig;
                                firmwareUpgradeData.EnableDisableGridRowDetailsCloneFileBrowseButton = false;
                            }
                            else
                            {
                                return;
                            }
                        }
                    }

                    foreach (FirmwareTemplateInfo firmwareTemplate in this.firmwareTemplateData)
                    {
                        if (firmwareTemplate.TemplateName == templateName)
                        {
                            // The loop breaks right after Remove because continuing a foreach over
                            // a changed collection throws.
                            this.firmwareTemplateData.Remove(firmwareTemplate);
                            break;
                        }
                    }
                }
                else
                {
                    foreach (FirmwareTemplateInfo firmwareTemplate in this.firmwareTemplateData)
                    {
                        if (firmwareTemplate.TemplateName == templateName)
                        {
                            this.firmwareTemplateData.Remove(firmwareTemplate);
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns false only when a renamed template clashes with an existing name or an exception
        /// occurs; otherwise it returns true.
        /// </summary>
        internal bool SaveTemplateInfo()
        {
            try
            {
                if (firmwareTemplateInfo.IsEdited)
                {
                    // The duplicate check is skipped when the name is unchanged, since the entry
                    // would otherwise match itself.
                    if (firmwareTemplateInfo.TemplateName != templateNameWhenEditIsApplied)
                    {
                        if (IsThetemplateNameAlreadyexists(firmwareTemplateInfo.TemplateName))
                        {
                            return false;
                        }
                    }
                    foreach (FirmwareTemplateInfo firmwareTemplate in this.firmwareTemplateData)
                    {
                        if (firmwareTemplate.TemplateID == firmwareTemplateInfo.TemplateID && firmwareTemplate.TemplateName == templateNameWhenEditIsApplied)
                        {
                            // The name is re-encoded before being written back, so the entry
                            // returns to its stored double-underscore form.
                            if (firmwareTemplateInfo.TemplateName.Contains("_"))
                            {
                                firmwareTemplateInfo.TemplateName = ReplaceFirstOccurrence(firmwareTemplateInfo.TemplateName, "_", "__");
                            }
                            firmwareTemplate.TemplateName = firmwareTemplateInfo.TemplateName;
                            firmwareTemplate.PassCode = firmwareTemplateInfo.PassCode;
                            firmwareTemplate.ConfigOptions = firmwareTemplateInfo.ConfigOptions;
                            firmwareTemplate.CloneFilePath = firmwareTemplateInfo.CloneFilePath;
                            firmwareTemplate.IsEdited = false;
                            break;
                        }
                    }

                    // Clears the form and turns all edit buttons off, even if no entry matched
                    // above.
                    firmwareTemplateInfo.TemplateName = string.Empty;
                    firmwareTemplateInfo.PassCode = string.Empty;
                    firmwareTemplateInfo.ConfigOptions = ConfigOptions.RestoreConfig;
                    firmwareTemplateInfo.CloneFilePath = string.Empty;
                    firmwareTemplateInfo.IsEdited = false;
                    firmwareTemplateInfo.EnableTemplateCreationSaveButton = false;
                    firmwareTemplateInfo.EnableTemplateCreationEditButton = false;
                    firmwareTemplateInfo.EnableTemplateCreationRemoveButton = false;
                    SaveTemplateInfoToDisk();
                }
                else
                {
                    // When the form is not in edit mode, nothing is written and only the Save
                    // button is turned on.
                    firmwareTemplateInfo.EnableTemplateCreationSaveButton = true;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the named template's settings into every device row marked SelectForUpgrade, then
        /// recalculates how many devices use each affected template. Nothing is saved to disk here.
        /// </summary>
        internal void ApplyTemplateToSelectedDevices(string selectedComboboxTemplateItem, ObservableCollection<FirmwareUpgradeData> firmwareupgradedata)
        {
            try
            {
                string msg = "No devices are available to apply template. Please apply templates when devices are available after device selection  using checkbox";
                // This warning does not end the method; the template lookup and the row loops
                // still run.
                if (firmwareupgradedata.Count <= 0)
                {
                    MessageDialog.Show("Evritor Firmware Manangement Tool", "Template Selection", msg,
MessageDialogButtonGroup.Ok, MessageDialogResult.Ok, MessageDialogImage.Warning);
                }

                bool atleastOneDeviceIsSelectedForUpgrade = false;
                FirmwareTemplateInfo selectedTemplateData = null;
                // There is no break, so if names repeat, the last matching entry is used.
                foreach (FirmwareTemplateInfo firmwareTemplate in this.firmwareTemplateData)
                {
                    if (firmwareTemplate.TemplateName == selectedComboboxTemplateItem)
                    {
                        selectedTemplateData = firmwareTemplate;
                    }
                }
                // The chosen template's count is rebuilt from scratch: the unselected rows already
                // on it, plus one for each selected row below. Example: two unselected rows on it
                // and three selected rows give 2 + 3 = 5.
                if (selectedTemplateData != null)
                {
                    // Devices outside this selection that already use the template stay counted.
                    selectedTemplateData.NoOfDevicesTemplateApplied = firmwareupgradedata.Count(d => !d.SelectForUpgrade && d.TemplateName == selectedTemplateData.TemplateName);
                }


                firmwareupgradeCollection = firmwareupgradedata;

                if (selectedTemplateData != null)
                {
                    // Every row, selected or not, has its details collapsed and its clone browse
                    // button disabled.
                    foreach (FirmwareUpgradeData firmwareUpgradeData in firmwareupgradedata)
                    {
                        firmwareUpgradeData.EnableDisableGridRowDetailsCloneFileBrowseButton = false;
                        firmwareUpgradeData.DataGridRowDetailsExpand = false;
                    }

                    string templateAppliedBeforeSelection = string.Empty;
                    // A selected row that is moving from another template lowers that template's
                    // count by one. Example: a selected row on "T1", while "T2" is applied, lowers
                    // T1 from 4 to 3. Rows already on the chosen template, or with no template,
                    // change nothing here.
                    foreach (FirmwareUpgradeData firmwareUpgradeData in firmwareupgradedata)
                    {
                        if (firmwareUpgradeData.SelectForUpgrade)
                        {
                            templateAppliedBeforeSelection = firmwareUpgradeData.TemplateName;
                            if (!string.IsNullOrEmpty(templateAppliedBeforeSelection) && templateAppliedBeforeSelection != selectedComboboxTemplateItem)
                            {
                                foreach (FirmwareTemplateInfo firmwareTemplate in this.firmwareTemplateData)
                                {
                                    if (firmwareTemplate.TemplateName == templateAppliedBeforeSelection)
                                    {
                                        firmwareTemplate.NoOfDevicesTemplateApplied = firmwareTemplate.NoOfDevicesTemplateApplied - 1;
                                    }
                                }
                            }
                        }
                    }

                    foreach (FirmwareUpgradeData firmwareUpgradeData in firmwareupgradedata)
                    {
                        if (firmwareUpgradeData.SelectForUpgrade)
                        {
                            atleastOneDeviceIsSelectedForUpgrade = true;
                            selectedTemplateData.NoOfDevicesTemplateApplied = selectedTemplateData.NoOfDevicesTemplateApplied + 1;
                            firmwareUpgradeData.PassCode = selectedTemplateData.PassCode;
                            firmwareUpgradeData.TemplateName = selectedTemplateData.TemplateName;
                            firmwareUpgradeData.CloneFile = selectedTemplateData.CloneFilePath;
                            firmwareUpgradeData.ConfigOptions = selectedTemplateData.ConfigOptions;
                            firmwareUpgradeData.EnableDisableGridRowDetailsCloneFileBrowseButton = false;
                            firmwareUpgradeData.UpdateCloneConfigOptionsCombobox();
                        }
                    }

                    // Copies the final count to every list entry with the chosen name;
                    // selectedTemplateData is itself one of them.
                    foreach (FirmwareTemplateInfo firmwareTemplate in this.firmwareTemplateData)
                    {
                        if (firmwareTemplate.TemplateName == selectedComboboxTemplateItem)
                        {
                            firmwareTemplate.NoOfDevicesTemplateApplied = selectedTemplateData.NoOfDevicesTemplateApplied;
                        }
                    }
                    // This check runs after the counts are set, so with no selected row the
                    // template keeps only the unselected tally.
                    if (!atleastOneDeviceIsSelectedForUpgrade)
                    {
                        string messageDislpayed = "Please select a device";
                        MessageDialog.Show("Evritor Firmware Manangement Tool", "Template Selection", messageDislpayed,
MessageDialogButtonGroup.Ok, MessageDialogResult.Ok, MessageDialogImage.Warning);
                    }

                }
            }
            catch (Exception)
            {

            }
        }

        internal void AddTemplateInfo()
        {
            AddCommand();
        }

        /// <summary>
        /// With a true argument and both name and passcode filled, turns Add on, and Save as well
        /// in edit mode. A false argument or a missing field changes nothing; this method never
        /// turns a button off.
        /// </summary>
        internal void EnableTemplateAddButtom(bool enableAddSaveButton)
        {
            if (enableAddSaveButton)
            {
                if (!string.IsNullOrEmpty(firmwareTemplateInfo.PassCode) && !string.IsNullOrEmpty(firmwareTemplateInfo.TemplateName))
                {
                    if (firmwareTemplateInfo.IsEdited)
                    {
                        firmwareTemplateInfo.EnableTemplateCreationSaveButton = true;
                    }
                    firmwareTemplateInfo.EnableTemplateCreationAddButton = true;
                }
            }
        }
        /// <summary>
        /// The value is compared with the exact text "UploadNewConfig". That choice enables
        /// browsing and turns Add and Save off until a file is chosen. Any other value disables
        /// browsing, then turns Save on in edit mode, or Add on when name and passcode are both
        /// filled.
        /// </summary>
        internal void EnableDisableCloneFileBrowseButton(string selectedValue)
        {
            if (selectedValue == "UploadNewConfig")
            {
                firmwareTemplateInfo.EnableCloneFileBrowseButton = true;
                firmwareTemplateInfo.EnableTemplateCreationAddButton = false;
                firmwareTemplateInfo.EnableTemplateCreationSaveButton = false;
            }
            else
            {
                firmwareTemplateInfo.EnableCloneFileBrowseButton = false;
                if (firmwareTemplateInfo.IsEdited)
                {
                    firmwareTemplateInfo.EnableTemplateCreationSaveButton = true;
                }
                else if (!string.IsNullOrEmpty(firmwareTemplateInfo.TemplateName) && !string.IsNullOrEmpty(firmwareTemplateInfo.PassCode) && !firmwareTemplateInfo.IsEdited)
                {
                    firmwareTemplateInfo.EnableTemplateCreationAddButton = true;
                }
            }
        }

        /// <summary>
        /// Selecting a grid row offers only Edit and Remove; the selected item itself is not read.
        /// </summary>
        internal void TemplateDataGridSelectionChanged(FirmwareTemplateInfo firmwareTemplateInfoSelected)
        {
            firmwareTemplateInfo.EnableTemplateCreationAddButton = false;
            firmwareTemplateInfo.EnableTemplateCreationEditButton = true;
            firmwareTemplateInfo.EnableTemplateCreationRemoveButton = true;
            firmwareTemplateInfo.EnableTemplateCreationSaveButton = false;
        }
        internal void DisableEditSaveRemoveTemplateButtons()
        {
            firmwareTemplateInfo.EnableTemplateCreationAddButton = false;
            firmwareTemplateInfo.EnableTemplateCreationEditButton = false;
            firmwareTemplateInfo.EnableTemplateCreationRemoveButton = false;
            firmwareTemplateInfo.EnableTemplateCreationSaveButton = false;
        }
        /// <summary>
        /// Resets Add and Save, then enables Add for a new entry or Save for an edited one, when
        /// the name and the given password are both non-empty. The password comes from the
        /// argument, not from the form's PassCode.
        /// </summary>
        internal void EnableDisableAddButton(string password)
        {
            firmwareTemplateInfo.EnableTemplateCreationAddButton = false;
            firmwareTemplateInfo.EnableTemplateCreationSaveButton = false;

            if (!string.IsNullOrEmpty(firmwareTemplateInfo.TemplateName) && !string.IsNullOrEmpty(password) && !firmwareTemplateInfo.IsEdited)
            {
                firmwareTemplateInfo.EnableTemplateCreationAddButton = true;
            }

            if (!string.IsNullOrEmpty(firmwareTemplateInfo.TemplateName) && !string.IsNullOrEmpty(password) && firmwareTemplateInfo.IsEdited)
            {
                firmwareTemplateInfo.EnableTemplateCreationSaveButton = true;
            }
        }
        /// <summary>
        /// Follows the same rule as EnableDisableAddButton, but reads the passcode from the form
        /// and also turns Edit and Remove off.
        /// </summary>
        internal void OnTemplateBoxChangedEnableDisableTemplateButtons()
        {
            firmwareTemplateInfo.EnableTemplateCreationAddButton = false;
            firmwareTemplateInfo.EnableTemplateCreationEditButton = false;
            firmwareTemplateInfo.EnableTemplateCreationRemoveButton = false;
            firmwareTemplateInfo.EnableTemplateCreationSaveButton = false;

            if (!string.IsNullOrEmpty(firmwareTemplateInfo.TemplateName) && !string.IsNullOrEmpty(firmwareTemplateInfo.PassCode) && !firmwareTemplateInfo.IsEdited)
            {
                firmwareTemplateInfo.EnableTemplateCreationAddButton = true;
            }

            if (!string.IsNullOrEmpty(firmwareTemplateInfo.TemplateName) && !string.IsNullOrEmpty(firmwareTemplateInfo.PassCode) && firmwareTemplateInfo.IsEdited)
            {
                firmwareTemplateInfo.EnableTemplateCreationSaveButton = true;
            }
        }

        /// <summary>
        /// Cuts out the first match and inserts the replacement at the same index. Example:
        /// ("A_B_C", "_", "__") finds index 1 and returns "A__B_C". Callers test Contains first,
        /// because IndexOf returns -1 when there is no match and Remove would then throw.
        /// </summary>
        public string ReplaceFirstOccurrence(string Source, string Find, string Replace)
        {
            int Place = Source.IndexOf(Find);
            return Source.Remove(Place, Find.Length).Insert(Place, Replace);
        }
        /// <summary>
        /// After a Yes has set isUserSelectedToRemoveTemplate, later calls return true without
        /// showing the dialog. No is the default button, and any answer other than Yes counts as
        /// refusal.
        /// </summary>
        private bool DoestheUserWantToRemoveTemplateItems()
        {
            bool userSelection = false;
            string messsageDisplayed = "Are you sure to remove the template.This would remove all the links  and all all passcode and clone  file options";
            if (!this.isUserSelectedToRemoveTemplate)
            {
                var result = MessageDialog.Show("Evritor Firmware Manangement Tool", "Template - Removal", messsageDisplayed,
                    MessageDialogButtonGroup.YesNo, MessageDialogResult.No, MessageDialogImage.Warning);
                if (result == MessageDialogResult.Yes)
                {
                    userSelection = true;
                }
            }
            else
            {
                userSelection = true;
            }
            return userSelection;
        }

        /// <summary>
        /// Writes the whole list as XML to Templateinfo_FirmwareUpgrade.xml in the templates
        /// working folder, creating the folder if needed. A failure is logged and reported to the
        /// user but not passed on to the caller.
        /// </summary>
        private void SaveTemplateInfoToDisk()
        {
            try
            {
                string efmtWorkingFolder = EFMTPaths.GetEFMTWorkingFolder(@"Evritor\IxteLix\Templates");
                Directory.CreateDirectory(efmtWorkingFolder);
                XmlSerializer xmlSerializer = new XmlSerializer(this.firmwareTemplateData.GetType());
                using TextWriter tw = new StreamWriter(efmtWorkingFolder + @"\Templateinfo_FirmwareUpgrade.xml");
                xmlSerializer.Serialize(tw, this.firmwareTemplateData);
                tw.Close();
            } 
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("TemplateInfoViewModel.cs", "SaveTemplateInfoToDisk", ex);
                MessageDialog.Show("Evritor Firmware Manangement Tool", "Template", "The templates could not be saved.",
MessageDialogButtonGroup.Ok, MessageDialogResult.Ok, MessageDialogImage.Warning);
            }
        }


        /// <summary>
        /// Reads Templateinfo_FirmwareUpgrade.xml, and only if that fails for any reason,
        /// Templateinfo_EPack.xml from the same folder. Loaded entries are appended to the shared
        /// collection, and templateID is raised to the highest loaded ID. If both files are missing
        /// or unreadable, the list is left as it was and no message is shown.
        /// </summary>
        private void LoadXmlTemplateInfoFromDisk()
        {
            try
            {
                XmlSerializer xmlInst = new XmlSerializer(this.firmwareTemplateData.GetType());
                bool isLoaded = false;
                string efmtWorkingFolder = EFMTPaths.GetEFMTWorkingFolder(@"Evritor\IxteLix\Templates");
                try
                {
                    ObservableCollection<FirmwareTemplateInfo> templateInfolist = null;
                    // FileMode.Open throws when the file does not exist, which sends control to
                    // the catch and then to the second file.
                    using (FileStream fileStream = new FileStream(efmtWorkingFolder + @"\Templateinfo_FirmwareUpgrade.xml", FileMode.Open))
                    {
                        XmlReader xmlReader = XmlReader.Create(fileStream);
                        templateInfolist = (ObservableCollection<FirmwareTemplateInfo>)xmlInst.Deserialize(xmlReader);
                    }
                    // This is set only after deserializing succeeded, so a missing or malformed
                    // first file falls through to the second one.
                    isLoaded = true;
                    foreach (FirmwareTemplateInfo firmwareTemplate in templateInfolist)
                    {
                        this.firmwareTemplateData.Add(firmwareTemplate);
                        templateID = Math.Max(templateID, firmwareTemplate.TemplateID);
                    }
                }
                catch (Exception)
                {
                }
                if (!isLoaded)
                {
                    try
                    {
                        ObservableCollection<FirmwareTemplateInfo> templateInfolist = null;
                        using (FileStream fileStream = new FileStream(efmtWorkingFolder + @"\Templateinfo_EPack.xml", FileMode.Open))
                        {
                            XmlReader xmlReader = XmlReader.Create(fileStream);
                            templateInfolist = (ObservableCollection<FirmwareTemplateInfo>)xmlInst.Deserialize(xmlReader);
                        }
                        foreach (FirmwareTemplateInfo firmwareTemplate in templateInfolist)
                        {
                            this.firmwareTemplateData.Add(firmwareTemplate);
                            templateID = Math.Max(templateID, firmwareTemplate.TemplateID);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
