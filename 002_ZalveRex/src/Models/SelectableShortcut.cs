/*
 * Wraps a Shortcut with an IsSelected flag, which starts true, and a display label, for lists
 * where the user ticks shortcuts.
 */
using ZalveRex.MVVM;

namespace ZalveRex.Models
{
    public class SelectableShortcut: BindableBase
    {
        public SelectableShortcut(Shortcut shortcut)
        {
            this._shortcut = shortcut;
        }

        #region Properties

        private Shortcut _shortcut;
        public Shortcut Shortcut { get { return this._shortcut; } }

        /// <summary>
        /// Built on each read and never announced as changed, e.g. Name "Tool" and Path "C:\t.exe"
        /// give "Tool (C:\t.exe)".
        /// </summary>
        public string Label { get { return this._shortcut.Name + " (" + this._shortcut.Path + ")"; } }

        private bool _isSelected = true;
        public bool IsSelected
        {
            get { return this._isSelected; }
            set { this.SetProperty(ref this._isSelected, value); }
        }

        #endregion
    }
}
