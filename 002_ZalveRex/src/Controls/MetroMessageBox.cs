using ZalveRex.Properties;
using System.Windows;

namespace ZalveRex.Controls
{
    /// <summary>
    /// Shows the program's messages and questions, with the program's name as caption where none
    /// is given.
    /// </summary>
    public static class MetroMessageBox
    {
        public static MessageBoxResult Show(string message, string caption)
        {
            return MessageBox.Show(message, caption);
        }

        public static MessageBoxResult Show(Window owner, string message, MessageBoxButton button = MessageBoxButton.OK)
        {
            return MessageBox.Show(owner, message, Resources.AppName, button);
        }
    }
}
