/*
 * Wraps a list of shortcuts as selectable items for an import window and offers two commands that
 * mark every item selected or unselected. The constructor copies the list into its own observable
 * collection once. Items added to or removed from the source list later do not appear here, and
 * both commands act only on this collection.
 */
using ZalveRex.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ZalveRex
{
    public class ImportShortcutsWindowViewModel : ZalveRex.MVVM.BindableBase
    {
        private ZalveRex.MVVM.RelayCommand _selectAllCommand = default(ZalveRex.MVVM.RelayCommand);
        private ZalveRex.MVVM.RelayCommand _unselectAllCommand = default(ZalveRex.MVVM.RelayCommand);
        private ObservableCollection<SelectableShortcut> _selectableShortcuts = new ObservableCollection<SelectableShortcut>();

        /// <summary>
        /// Creates one wrapper per shortcut, keeping the list order. A null list throws at the
        /// foreach.
        /// </summary>
        public ImportShortcutsWindowViewModel(List<Shortcut> shortcuts)
        {
            foreach (var shortcut in shortcuts)
            {
                _selectableShortcuts.Add(new SelectableShortcut(shortcut));
            }
        }

        public ObservableCollection<SelectableShortcut> SelectableShortcuts { get { return _selectableShortcuts; } }
        public ICommand SelectAllCommand
        {
            get
            {
                // The command is built on first access and reused after that. Its can-execute
                // check always returns true, so the command is never disabled.
                if (null == _selectAllCommand)
                {
                    _selectAllCommand = new ZalveRex.MVVM.RelayCommand(param =>
                    {
                        foreach (var shortcut in _selectableShortcuts)
                        {
                            shortcut.IsSelected = true;
                        }
                    }, param => true);
                }
                return _selectAllCommand;
            }
        }

        public ICommand UnselectAllCommand
        {
            get
            {
                if (null == _unselectAllCommand)
                {
                    // Mirrors SelectAllCommand but clears the flag on each wrapper.
                    _unselectAllCommand = new ZalveRex.MVVM.RelayCommand(param =>
                    {
                        foreach (var shortcut in _selectableShortcuts)
                        {
                            shortcut.IsSelected = false;
                        }
                    }, param => true);
                }
                return _unselectAllCommand;
            }
        }
    }
}
