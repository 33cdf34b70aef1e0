/*
 * Backs the main window. It holds the user's custom shortcuts and a fixed, name-sorted list of
 * built-in system shortcuts, and exposes commands to add, save, export and import custom
 * shortcuts. The constructor subscribes to the collection's change event and to each shortcut's
 * property changes. Any add, remove or property change then sets IsXmlSavePending, which is the
 * only thing that enables the save command. A shortcut removes itself by raising a
 * "RemoveRequested" property change, which goes through the same handlers, so it is also
 * unsubscribed and marks a save as pending.
 */
using Microsoft.Win32;
using ZalveRex.Models;
using ZalveRex.MVVM;
using ZalveRex.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace ZalveRex
{
    public class MainWindowViewModel : BindableBase
    {
        #region Constructor

        public MainWindowViewModel()
        {
            InitializeSystemShortcuts();
            _customShortcuts.CollectionChanged += OnCustomShortcutsChanged;
            // Hooks any shortcuts the collection already holds when it is created. Items added
            // later are hooked by OnCustomShortcutsChanged instead, so without this loop, edits to
            // the initial items would never set the pending flag.
            foreach(var shortcut in _customShortcuts)
            {
                shortcut.PropertyChanged += OnCustomShortcutPropertyChanged;
            }
        }

        /// <summary>
        /// Detaches the same handlers that the constructor and OnCustomShortcutsChanged attached.
        /// </summary>
        ~MainWindowViewModel()
        {
            _customShortcuts.CollectionChanged -= OnCustomShortcutsChanged;
            foreach (var shortcut in _customShortcuts)
            {
                shortcut.PropertyChanged -= OnCustomShortcutPropertyChanged;
            }
        }

        #endregion Constructor

        #region Backing Fields

        private Shortcuts _customShortcuts = new Shortcuts();
        private ObservableCollection<SimpleShortcut> _systemShortcuts = new ObservableCollection<SimpleShortcut>();
        /// <summary>
        /// Dirty flag for the custom shortcuts. It becomes true after any change to the collection
        /// or to an item and becomes false again only after SaveShortcutsCommand runs. Export does
        /// not reset it.
        /// </summary>
        private bool _isXmlSavePending = false;

        private RelayCommand _newShortcutCommand;
        private RelayCommand _saveShortcutsCommand;
        private RelayCommand _exportShortcutsCommand;
        private RelayCommand _importShortcutsCommand;

        #endregion Backing Fields

        #region Observable Properties

        public Shortcuts CustomShortcuts { get { return _customShortcuts; }}
        public ObservableCollection<SimpleShortcut> SystemShortcuts { get { return _systemShortcuts; } }

        public bool IsXmlSavePending
        {
            get { return _isXmlSavePending; }
            // Goes through SetProperty so that bindings are notified. This includes anything
            // reading the save command's can-execute state.
            set { SetProperty(ref _isXmlSavePending, value); }
        }

        #endregion Observable Properties

        #region Commands

        public ICommand NewShortcutCommand
        {
            get
            {
                // Created lazily on first get and cached, like every command here.
                if (null == _newShortcutCommand)
                {
                    _newShortcutCommand = new ZalveRex.MVVM.RelayCommand(param =>
                    {
                        // Adding raises CollectionChanged. That hooks the new item's property
                        // changes and marks a save as pending, so a fresh blank shortcut
                        // immediately enables Save.
                        _customShortcuts.Add(new Shortcut());
                    }, param => true);
                }
                return _newShortcutCommand;
            }
        }

        public ICommand SaveShortcutsCommand
        {
            get
            {
                if (null == _saveShortcutsCommand)
                {
                    _saveShortcutsCommand = new ZalveRex.MVVM.RelayCommand(param =>
                    {
                        // Saves with a null path, unlike export, which passes the chosen file.
                        // Clearing the flag afterwards disables the command again until the next
                        // change.
                        _customShortcuts.SaveShortcutsXML(null);
                        IsXmlSavePending = false;
                    }, param => { return _isXmlSavePending; });
                }
                return _saveShortcutsCommand;
            }
        }

        public ICommand ExportShortcutsCommand
        {
            get
            {
                if (null == _exportShortcutsCommand)
                {
                    _exportShortcutsCommand = new ZalveRex.MVVM.RelayCommand(param =>
                    {
                        // Offers "shortcuts.xml" on the desktop by default. The filter pairs the
                        // localized label from resources with the *.xml pattern.
                        var dlg = new SaveFileDialog();
                        dlg.AddExtension = true;
                        dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        dlg.RestoreDirectory = true;
                        dlg.ValidateNames = true;
                        dlg.FileName = "shortcuts";
                        dlg.DefaultExt = ".xml";
                        dlg.Filter = Resources.XMLFile + "|*.xml";
                        // ShowDialog returns a nullable bool. Only a confirmed dialog gives true,
                        // so cancelling skips the write.
                        if (dlg.ShowDialog().Value)
                        {
                            // Writes to the chosen file but leaves IsXmlSavePending unchanged, so
                            // unsaved edits still count as pending.
                            _customShortcuts.SaveShortcutsXML(dlg.FileName);
                        }
                    }, param => true);
                }
                return _exportShortcutsCommand;
            }
        }

        public ICommand ImportShortcutsCommand
        {
            get
            {
                if (null == _importShortcutsCommand)
                {
                    _importShortcutsCommand = new ZalveRex.MVVM.RelayCommand(param =>
                    {
                        var dlg = new OpenFileDialog();
                        dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        dlg.RestoreDirectory = true;
                        dlg.Multiselect = false;
                        dlg.Filter = Resources.XMLFile + "|*.xml";
                        if (dlg.ShowDialog().Value)
                        {
                            // If the import adds items through the collection,
                            // OnCustomShortcutsChanged hooks them and marks a save as pending.
                            _customShortcuts.ImportShortcutsXML(dlg.FileName);
                        }
                    }, param => true);
                }
                return _importShortcutsCommand;
            }
        }

        #endregion Commands

        #region Private Methods

        /// <summary>
        /// Builds the fixed list of built-in shortcuts, sorts it by the localized display name, and
        /// appends the items in that order. Each Id matches a case in the URL handler's ReadCommand
        /// switch; for example, "cmdadmin" there starts cmd.exe elevated. Adding an entry here
        /// needs a matching case there, or the URL is reported as not recognized.
        /// </summary>
        private void InitializeSystemShortcuts()
        {
            foreach (var item in new List<SimpleShortcut>() {
                new SimpleShortcut() { Name = Resources.AppName, Id = "launcher" },
                new SimpleShortcut() { Name = Resources.SystemComputer, Id = "computer" },
                new SimpleShortcut() { Name = Resources.SystemDocumentsLibrary, Id = "documentslibrary" },
                new SimpleShortcut() { Name = Resources.SystemLibraries, Id = "libraries" },
                new SimpleShortcut() { Name = Resources.SystemMusicLibrary, Id = "musiclibrary" },
                new SimpleShortcut() { Name = Resources.SystemPicturesLibrary, Id = "pictureslibrary" },
                new SimpleShortcut() { Name = Resources.SystemRecycleBin, Id = "recyclebin" },
                new SimpleShortcut() { Name = Resources.SystemSkydriveFolder, Id = "skydrivefolder" },
                new SimpleShortcut() { Name = Resources.SystemVideosLibrary, Id = "videoslibrary" },
                new SimpleShortcut() { Name = Resources.SystemActionCenter, Id = "actioncenter" },
                new SimpleShortcut() { Name = Resources.SystemControlPanel, Id = "controlpanel" },
                new SimpleShortcut() { Name = Resources.SystemControlPanelIcons, Id = "controlpanelicons" },
                new SimpleShortcut() { Name = Resources.SystemDeviceManager, Id = "devicemanager" },
                new SimpleShortcut() { Name = Resources.SystemDevices, Id = "devices" },
                new SimpleShortcut() { Name = Resources.SystemDisplay, Id = "display" },
                new SimpleShortcut() { Name = Resources.SystemNetwork, Id = "network" },
                new SimpleShortcut() { Name = Resources.SystemPower, Id = "power" },
                new SimpleShortcut() { Name = Resources.SystemPrinters, Id = "printers" },
                new SimpleShortcut() { Name = Resources.SystemPrograms, Id = "programs" },
                new SimpleShortcut() { Name = Resources.SystemRun, Id = "run" },
                new SimpleShortcut() { Name = Resources.SystemSearchFiles, Id = "searchfiles" },
                new SimpleShortcut() { Name = Resources.SystemUserAccounts, Id = "useraccounts" },
                new SimpleShortcut() { Name = Resources.SystemWinDefender, Id = "windefender" },
                new SimpleShortcut() { Name = Resources.SystemWinFirewall, Id = "winfirewall" },
                new SimpleShortcut() { Name = Resources.SystemWinUpdate, Id = "winupdate" },
                new SimpleShortcut() { Name = Resources.SystemCalculator, Id = "calculator" },
                new SimpleShortcut() { Name = Resources.SystemCmd, Id = "cmd" },
                new SimpleShortcut() { Name = Resources.SystemCmdAdmin, Id = "cmdadmin" },
                new SimpleShortcut() { Name = Resources.SystemNotepad, Id = "notepad" },
                new SimpleShortcut() { Name = Resources.SystemPaint, Id = "paint" },
                new SimpleShortcut() { Name = Resources.SystemRegedit, Id = "regedit" },
                new SimpleShortcut() { Name = Resources.SystemTaskManager, Id = "taskmanager" },
                new SimpleShortcut() { Name = Resources.SystemShutdown, Id = "shutdown" },
                new SimpleShortcut() { Name = Resources.SystemRestart, Id = "restart" },
                new SimpleShortcut() { Name = Resources.SystemLogOut, Id = "logout" },
                new SimpleShortcut() { Name = Resources.SystemSleep, Id = "sleep" },
                new SimpleShortcut() { Name = Resources.SystemHibernate, Id = "hibernate" }
            }.OrderBy(s => s.Name).ToList())
            {
                // Items are appended one at a time in sorted order. The collection starts empty
                // because this runs once, from the constructor.
                _systemShortcuts.Add(item);
            }
        }

        #endregion Private Methods
        #region Events

        /// <summary>
        /// NewItems and OldItems are each null when an action carries no such items. A Replace
        /// carries both, so the incoming item is hooked and the outgoing one unhooked in the same
        /// call. A Reset carries neither, so it changes no subscriptions but still sets the flag.
        /// </summary>
        private void OnCustomShortcutsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // The casts assume every item is a Shortcut. Any other type would throw
                // InvalidCastException here.
                foreach (Shortcut item in e.NewItems)
                {
                    item.PropertyChanged += OnCustomShortcutPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (Shortcut item in e.OldItems)
                {
                    item.PropertyChanged -= OnCustomShortcutPropertyChanged;
                }
            }
            // Every collection change marks a save as pending, including moves and resets.
            IsXmlSavePending = true;
        }

        private void OnCustomShortcutPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A shortcut asks to be removed by raising a property change with this name. Remove
            // then raises CollectionChanged, which unhooks this handler from the item and sets the
            // pending flag.
            if (e.PropertyName == "RemoveRequested")
            {
                _customShortcuts.Remove((Shortcut)sender);
            }
            // Any other property edit on a custom shortcut also enables Save.
            IsXmlSavePending = true;
        }

        #endregion Events
    }
}
