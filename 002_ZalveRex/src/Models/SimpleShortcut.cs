/*
 * Base shortcut model holding a name, a sanitized Id and a Url made of a prefix plus that Id,
 * along with commands to remove the shortcut, copy its Url or send it on. Setting Name cascades:
 * Name sets Id, and Id sanitizes the value and sets Url. One assignment can therefore raise three
 * notifications. Copy and send also save the owning Shortcuts collection when one is linked.
 */
using ZalveRex.MVVM;
using ZalveRex.Properties;
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace ZalveRex.Models
{
    public class SimpleShortcut: BindableBase
    {
        public SimpleShortcut() { }


        #region Properties

        protected string _baseUrl = "sdlauncher://";

        protected string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set
            {
                // Only an actual change copies the name into Id; e.g. "My App!" gives Id "myapp".
                if (SetProperty(ref _name, value)) this.Id = value;
            }
        }

        protected string _id = string.Empty;
        public string Id
        {
            get { return _id; }
            set
            {
                string safeId = EnsureValidId(value);
                if (SetProperty(ref _id, safeId)) this.Url = string.IsNullOrEmpty(safeId) ?
                                                              string.Empty :
                                                              (this._baseUrl + safeId);
            }
        }

        protected string _url = string.Empty;
        public string Url
        {
            get { return _url; }
            set { SetProperty(ref _url, value); }
        }

        public Shortcuts CurrentShortcuts { get; set; }

        #endregion

        #region Commands

        public ICommand RemoveShortcutCommand
        {
            get
            {
                if (_removeShortcutCommand == null)
                    _removeShortcutCommand = new RelayCommand(
                        p => { this.OnPropertyChanged("RemoveRequested"); },
                        p => true);
                return _removeShortcutCommand;
            }
        }
        private RelayCommand _removeShortcutCommand;

        public ICommand CopyUrlCommand
        {
            get
            {
                if (_copyUrlCommand == null)
                    _copyUrlCommand = new RelayCommand(
                        p => { Clipboard.SetText(this._url, TextDataFormat.UnicodeText); if (CurrentShortcuts != null) this.CurrentShortcuts.SaveShortcutsXML(); },
                        p => !string.IsNullOrEmpty(this._url));
                return _copyUrlCommand;
            }
        }
        private RelayCommand _copyUrlCommand;

        public ICommand SendToPinMoreCommand
        {
            get
            {
                if (_sendToPinMoreCommand == null)
                    _sendToPinMoreCommand = new RelayCommand(
                        p => { Process.Start("pinmore://tile?title=" + Uri.EscapeDataString(this._name) +
                                             ";url=" + this._url); if (CurrentShortcuts != null) this.CurrentShortcuts.SaveShortcutsXML(); },
                        p => !string.IsNullOrEmpty(this._url));
                return _sendToPinMoreCommand;
            }
        }
        private RelayCommand _sendToPinMoreCommand;

        protected string EnsureValidId(string id)
        {
            Regex rx = new Regex(@"(?:[^\w\d_\.])",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            // Drops every character that is neither a word character nor a dot. A null id makes
            // Replace throw ArgumentNullException.
            string safeId = rx.Replace(id, string.Empty);

            // Then leading underscores and dots are stripped. For example, "_.My App!" becomes
            // "_.MyApp" after the regex, "MyApp" here, and "myapp" once lowercased. An id made
            // only of such characters ends up empty.
            while (safeId.StartsWith("_") | safeId.StartsWith("."))
                safeId = safeId.Remove(0, 1);

            return safeId.ToLowerInvariant();
        }

        #endregion
    }
}
