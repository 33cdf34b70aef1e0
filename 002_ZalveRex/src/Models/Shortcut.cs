/*
 * Launchable shortcut model that extends SimpleShortcut with a target path, arguments and two run
 * options, each raising a change notification. It also gives the view commands that fill Path from
 * a file picker or a folder picker. The constructor switches the URL prefix, so any Id set
 * afterwards produces a Url under that prefix. IsFile is worked out from Path on every read, and
 * the Path setter does not announce it. The two picker methods and PathChangedCommand raise it
 * themselves after Path changes.
 */
using Microsoft.Win32;
using ZalveRex.MVVM;
using ZalveRex.Properties;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;

namespace ZalveRex.Models
{
    public class Shortcut: SimpleShortcut
    {
        public Shortcut(): base()
        {
            // Runs after the base field initializer and before any Name or Id is set, so every Url
            // this instance builds uses this prefix.
            this._baseUrl = "sdlauncher://runid/";
        }

        #region Properties

        private string _path = string.Empty;
        public string Path
        {
            get { return _path; }
            set { SetProperty(ref _path, value); }
        }

        private string _arguments = string.Empty;
        public string Arguments
        {
            get { return _arguments; }
            set { SetProperty(ref _arguments, value); }
        }

        private bool _runAsAdmin = false;
        public bool RunAsAdmin
        {
            get { return _runAsAdmin; }
            set { SetProperty(ref _runAsAdmin, value); }
        }

        private bool _singleInstance = false;
        public bool SingleInstance
        {
            get { return _singleInstance; }
            set { SetProperty(ref _singleInstance, value); }
        }

        #endregion

        #region Commands

        public ICommand PickFileCommand
        {
            get
            {
                if (_pickFileCommand == null)
                    _pickFileCommand = new RelayCommand(
                        p => { PickFile(); },
                        p => true);
                return _pickFileCommand;
            }
        }
        private RelayCommand _pickFileCommand;
        private void PickFile()
        {
            Microsoft.Win32.OpenFileDialog Dlg = new Microsoft.Win32.OpenFileDialog();
            Dlg.InitialDirectory = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
            Dlg.Multiselect = false;
            Dlg.Filter = Resources.AllFiles + "|*.*|" + Resources.ShortcutFiles + " (*.lnk)|*.lnk";

            // When a path is already set, the dialog opens in that path's folder instead of the
            // default initial directory.
            if (!string.IsNullOrEmpty(this._path))
            {
                string dir = System.IO.Path.GetDirectoryName(this._path);
                if (!string.IsNullOrEmpty(dir)) Dlg.InitialDirectory = dir;
            }

            // ShowDialog returns a nullable bool. Only an explicit true applies the choice, so a
            // cancel leaves Path unchanged.
            if (Dlg.ShowDialog() == true)
            {
                Path = Dlg.FileName;
                this.OnPropertyChanged("IsFile");
            }
        }

        public ICommand PickFolderCommand
        {
            get
            {
                if (_pickFolderCommand == null)
                    _pickFolderCommand = new RelayCommand(
                        p => { PickFolder(); },
                        p => true);
                return _pickFolderCommand;
            }
        }
        private RelayCommand _pickFolderCommand;
        private void PickFolder()
        {
            FolderBrowserDialog Dlg = new FolderBrowserDialog();
            Dlg.RootFolder = System.Environment.SpecialFolder.MyComputer;

            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Path = Dlg.SelectedPath;
                this.OnPropertyChanged("IsFile");
            }
        }

        /// <summary>
        /// True for an empty path, a missing file or an existing file. False for a directory and
        /// for any other exception from reading the attributes.
        /// </summary>
        public bool IsFile
        {
            get
            {
                if (string.IsNullOrEmpty(this.Path)) return true;
                try
                {
                    FileAttributes attr = File.GetAttributes(this.Path);
                    return !attr.HasFlag(FileAttributes.Directory);
                }
                catch (FileNotFoundException) { return true; }
                catch { return false; }
            }
        }

        public ICommand PathChangedCommand
        {
            get
            {
                // This command only re-raises IsFile, so a binding can refresh it after Path was
                // changed some other way than through the pickers.
                if (_pathChangedCommand == null)
                    _pathChangedCommand = new RelayCommand(
                        p => { this.OnPropertyChanged("IsFile"); },
                        p => true);
                return _pathChangedCommand;
            }
        }
        private RelayCommand _pathChangedCommand;

        #endregion
    }
}
