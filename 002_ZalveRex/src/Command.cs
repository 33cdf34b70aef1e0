namespace ZalveRex
{
    /// <summary>
    /// What a sdlauncher:// link asks for, as read by UrlProtocolHandler.
    /// </summary>
    public class Command
    {
        public CommandResponse Response { get; set; }
        public string ShortcutId { get; set; }
        public string FileName { get; set; }
        public string FileArguments { get; set; }
        public string WorkingDirectory { get; set; }
        public string ProcessName { get; set; }
        public bool RunAsAdmin { get; set; }
    }

    public enum CommandResponse
    {
        Ok,
        NotRecognized,
        IncorrectId,
        KeepWindowOpen,
        Handled
    }
}
