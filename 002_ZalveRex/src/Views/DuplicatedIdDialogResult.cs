namespace ZalveRex.Views
{
    /// <summary>
    /// Import comes first: closing the dialog without a choice keeps the imported shortcut.
    /// </summary>
    public enum DuplicatedIdDialogResult
    {
        Import,
        Ignore,
        IgnoreAll
    }
}
