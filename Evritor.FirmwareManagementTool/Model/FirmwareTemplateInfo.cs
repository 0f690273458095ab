/*
 * Holds one template's editable values (ID, name, passcode, config options, clone file path and
 * applied-device count) together with the flags for the editor's add, edit, save, remove and
 * browse buttons. Every setter stores the value first and only then calls Notify with the
 * property's own name, so a listener that reads the property on notification sees the new value.
 * Validation goes through the IDataErrorInfo indexer, which looks only at PassCode.
 */
using Evritor.CommonServices;
using Evritor.FirmwareManagementTool.Frameworks;
using System;
using System.ComponentModel;
using NotificationObject = Evritor.FirmwareManagementTool.Frameworks.NotificationObject;

namespace Evritor.FirmwareManagementTool.Model
{
    /// <summary>
    /// Template row for the template editor. Unlike FirmwareOnlineUpdateInfo, these setters notify
    /// on every assignment, even when the value is unchanged.
    /// </summary>
    public class FirmwareTemplateInfo : NotificationObject, IDataErrorInfo
    {
        /// <summary>
        /// PassCode starts empty, so the indexer reports a PassCode error until a value is entered.
        /// </summary>
        private string _passCode = string.Empty;
        private ConfigOptions _configOptions;
        private bool _enablecloneFileBrowseButton;
        private bool _isEdited;
        private string _templateName = string.Empty;
        /// <summary>
        /// The clone path starts null, unlike the passcode and template name.
        /// </summary>
        private string _cloneFilePath;
        /// <summary>
        /// Defaults to 0 until a caller assigns an ID. Nothing here checks for duplicates or
        /// negative values.
        /// </summary>
        private int _templateID;
        private bool _enableTemplateCreationAddButton;
        private bool _enableTemplateCreationSaveButton;
        private bool _enableTemplateCreationEditButton;
        private bool _enableTemplateCreationRemoveButton;
        /// <summary>
        /// Plain count with no range check. A negative value is stored and notified as given.
        /// </summary>
        private int _noOfDevicesTemplateApplied;

        public int TemplateID
        {
            set
            {
                _templateID = value; Notify("TemplateID");
            }
            get
            {
                return _templateID;
            }
        }
        public string PassCode
        {
            get
            {
                return _passCode;
            }
            set
            {
                _passCode = value;
                // Notifying PassCode lets a validating binding query the indexer again. Clearing
                // the box to "" then shows the error, and typing any character removes it.
                Notify("PassCode");
            }
        }
        public ConfigOptions ConfigOptions
        {
            get
            {
                return _configOptions;
            }
            set
            {
                _configOptions = value;
                Notify("ConfigOptions");
            }
        }
        public string CloneFilePath
        {
            get
            {
                return _cloneFilePath;
            }
            set
            {
                _cloneFilePath = value;
                Notify("CloneFilePath");
            }
        }
        public bool EnableCloneFileBrowseButton
        {
            get { return _enablecloneFileBrowseButton; }
            // The notified name is the property's name, not the differently cased backing field's
            // name. A rename must update this string by hand.
            set { _enablecloneFileBrowseButton = value; Notify("EnableCloneFileBrowseButton"); }
        }
        public string TemplateName
        {
            set
            {
                _templateName = value;
                Notify("TemplateName");
            }
            get
            {
                return _templateName;
            }

        }
        public int NoOfDevicesTemplateApplied
        {
            get => _noOfDevicesTemplateApplied; set
            {
                _noOfDevicesTemplateApplied = value;
                Notify("NoOfDevicesTemplateApplied");
            }
        }
        /// <summary>
        /// Nothing in this class sets or reads IsEdited. It only carries the flag between callers
        /// and bindings.
        /// </summary>
        public bool IsEdited
        {
            set
            {
                _isEdited = value; Notify("IsEdited");
            }
            get
            {
                return _isEdited;
            }
        }

        /// <summary>
        /// IDataErrorInfo indexer that WPF calls for each validated binding. Only PassCode is
        /// checked, and only the exact empty string fails. Every other property reports no error.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                // For example, a null PassCode or a single space passes this test, because ==
                // compares only against the empty literal.
                if (propertyName == "PassCode" && this.PassCode == "")
                {
                    return "Please enter valid Passcode";
                }
                // An empty string tells WPF that the property is valid.
                return String.Empty;
            }
        }

        /// <summary>
        /// No object-level error is ever reported; validation is per property only.
        /// </summary>
        public string Error { get { return null; } }
        /// <summary>
        /// The four template-creation flags are independent: setting one never changes another, so
        /// callers must set each combination themselves.
        /// </summary>
        public bool EnableTemplateCreationAddButton
        {
            get => _enableTemplateCreationAddButton; set
            {
                _enableTemplateCreationAddButton = value;
                Notify("EnableTemplateCreationAddButton");
            }
        }
        public bool EnableTemplateCreationEditButton
        {
            get => _enableTemplateCreationEditButton; set
            {
                _enableTemplateCreationEditButton = value;
                Notify("EnableTemplateCreationEditButton");
            }
        }

        public bool EnableTemplateCreationSaveButton
        {
            get => _enableTemplateCreationSaveButton; set
            {
                _enableTemplateCreationSaveButton = value;
                Notify("EnableTemplateCreationSaveButton");
            }
        }
        /// <summary>
        /// Like the other button flags, this starts false and stays false until a caller sets it.
        /// </summary>
        public bool EnableTemplateCreationRemoveButton
        {
            get => _enableTemplateCreationRemoveButton; set
            {
                _enableTemplateCreationRemoveButton = value;
                Notify("EnableTemplateCreationRemoveButton");
            }
        }
    }
}
