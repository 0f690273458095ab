/*
 * Offers a fixed list of language names and switches the application's string resources when one
 * is picked. The constructor applies English first, then builds a command whose string parameter,
 * the chosen name, goes to SetLanguageDictionary. That method scans the application's merged
 * dictionaries for the first one whose "Language" entry starts with the name and moves that
 * dictionary to the end.
 */
using Evritor.FirmwareManagementTool.Frameworks;
using System.Collections.Generic;
using System;
using System.Windows;
using System.Windows.Input;

namespace Evritor.FirmwareManagementTool.ViewModels
{
    /// <summary>
    /// Start page view model
    /// </summary>
    public class StartPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Language list
        /// </summary>
        private List<string> languages = new List<string> {
            "English", "French"};

        /// <summary>
        /// Language list
        /// </summary>
        public List<string> Languages
        {
            get
            { return languages; }
            set
            { languages = value; }
        }

        public ICommand ListTypeComboSelectionChangedCmd
        {
            get; set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StartPageViewModel()
        {
            SetLanguageDictionary("English");
            ListTypeComboSelectionChangedCmd = new DelegateCommand<string>(
                delegate (string parameter)
                {
                    SetLanguageDictionary(parameter);
                }, null);
        }

        /// <summary>
        /// Set Language Dictionary
        /// </summary>
        private void SetLanguageDictionary(string paramter)
        {
            for (int count = 0; count < Application.Current.Resources.MergedDictionaries.Count; count++)
            {
                ResourceDictionary dictionary = Application.Current.Resources.MergedDictionaries[count];
                if (dictionary.Contains("Language"))
                {
                    // This is a case-sensitive prefix match on the entry's text. Dictionaries
                    // without a Language key are skipped, and if nothing matches the order stays
                    // unchanged.
                    var match = dictionary["Language"].ToString().StartsWith(paramter);
                    if (match)
                    {
                        // The last merged dictionary wins, so the chosen one goes to the end.
                        Application.Current.Resources.MergedDictionaries.Remove(dictionary);
                        Application.Current.Resources.MergedDictionaries.Add(dictionary);
                        // Stopping right away keeps the loop from indexing the list after it has
                        // been reordered.
                        break;
                    }
                }
            }
        }
    }
}
