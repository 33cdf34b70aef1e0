/*
 * Holds the two conflicting shortcuts that share an ID, one already present and one being
 * imported, so the duplicate-ID dialog can bind to both. The values are set once in the
 * constructor and exposed read-only.
 */
using System.Runtime.CompilerServices;
using ZalveRex.MVVM;
using ZalveRex.Models;

namespace ZalveRex.ViewModels
{
    public class DuplicatedIdWindowViewModel : BindableBase
    {
        private Shortcut _currentShortcut;
        private Shortcut _importedShortcut;

        public DuplicatedIdWindowViewModel(Shortcut currentShortcut, Shortcut importedShorcut)
        {
            _currentShortcut = currentShortcut;
            _importedShortcut = importedShorcut;
        }

        public Shortcut CurrentShortcut
        {
            get
            {
                return _currentShortcut;
            }
        }

        public Shortcut ImportedShortcut
        {
            get
            {
                return _importedShortcut;
            }
        }
    }
}
