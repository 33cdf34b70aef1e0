/*
 * Keeps the shortcut list in memory and in shortcuts.xml. The constructor locates that file under
 * the common application data folder and loads it, SaveShortcutsXML writes the whole collection
 * back, and ImportShortcutsXML merges another file. Before merging, it asks the user which entries
 * to take and how to treat matching Ids. Loading and import share one parser, which returns
 * entries sorted by Name. Entries added through Add point back to this collection, which
 * SimpleShortcut's copy and send commands use to save. Url is not stored in the file; it is
 * rebuilt when Name and Id are assigned on load.
 */
using ZalveRex.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace ZalveRex.Models
{
    public class Shortcuts: ObservableCollection<Shortcut>
    {
        #region Constructor

        public Shortcuts() : base()
        {
            // Get the shortcuts config file location
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The path is CommonApplicationData, then Company, then Product, taken from the
            // assembly attributes. That folder is created if it is missing so a later save can
            // write there, and only then is the file name appended.
            _shortcutsPath = System.IO.Path.Combine(
                System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.CommonApplicationData),
                assembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company,
                assembly.GetCustomAttribute<AssemblyProductAttribute>().Product);
            if (!System.IO.Directory.Exists(_shortcutsPath)) System.IO.Directory.CreateDirectory(_shortcutsPath);
            _shortcutsPath = System.IO.Path.Combine(_shortcutsPath, "shortcuts.xml");

            // Read current file
            this.ReadShortcutsXML();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Declared with new, so it runs only through a Shortcuts-typed reference. A call through
        /// Collection&lt;Shortcut&gt; or an interface skips setting CurrentShortcuts.
        /// </summary>
        new public void Add(Shortcut item)
        {
            item.CurrentShortcuts = this;
            base.Add(item);
        }

         #region XML file

        private void ReadShortcutsXML(string filePath = null)
        {
            // Set the default path if not defined
            if (string.IsNullOrEmpty(filePath)) filePath = _shortcutsPath;
            // A missing file leaves the collection empty without raising an error.
            if (File.Exists(filePath))
                foreach (Shortcut shortcut in ParseShortcutsXML(filePath))
                    this.Add(shortcut);
        }

        private List<Shortcut> ParseShortcutsXML(string filePath)
        {
            List<Shortcut> List = new List<Shortcut>();

            // Read the XML file
            using (XmlTextReader reader = new XmlTextReader(filePath))
            {
                // DTDs are ignored and no resolver is set, so only the file's own content is read.
                reader.DtdProcessing = DtdProcessing.Ignore;
                reader.XmlResolver = null;

                while (reader.ReadToFollowing("Shortcut"))
                {
                    // Get the shortcut node
                    Shortcut shortcut = new Shortcut();
                    // The subtree reader stops at this element's end, so the inner loop cannot run
                    // on into the next shortcut.
                    XmlReader xmlShortcut = reader.ReadSubtree();

                    // Elements are read in document order. Name must come before Id, because
                    // setting Name overwrites Id. Save writes them in that order. Unknown elements
                    // are skipped, and missing ones keep their defaults. Reading an element's
                    // content already moves to the next node, so only other nodes are read past.
                    xmlShortcut.Read();
                    while (!xmlShortcut.EOF)
                        switch (xmlShortcut.Name)
                        {
                            case "Name": shortcut.Name = xmlShortcut.ReadElementContentAsString(); break;
                            case "Id": shortcut.Id = xmlShortcut.ReadElementContentAsString(); break;
                            case "Path": shortcut.Path = xmlShortcut.ReadElementContentAsString(); break;
                            case "Arguments": shortcut.Arguments = xmlShortcut.ReadElementContentAsString(); break;
                            // The content must be an XML boolean such as true, false, 1 or 0.
                            // Anything else throws and ends the whole parse.
                            case "RunAsAdmin": shortcut.RunAsAdmin = xmlShortcut.ReadElementContentAsBoolean(); break;
                            case "SingleInstance": shortcut.SingleInstance = xmlShortcut.ReadElementContentAsBoolean(); break;
                            default: xmlShortcut.Read(); break;
                        }
                    // Fields absent from the element keep their defaults: empty strings and false.
                    List.Add(shortcut);
                }

                // Close the reader
                reader.Close();
            }

            // Return the list
            return List.OrderBy(shortcut => shortcut.Name).ToList();
        }

        /// <summary>
        /// Rewrites the whole file from the collection in its current order, with child elements in
        /// the order the parser expects.
        /// </summary>
        public void SaveShortcutsXML(string filePath = null)
        {
            // Set the default path if not defined
            if (string.IsNullOrEmpty(filePath)) filePath = _shortcutsPath;

            using (XmlTextWriter xmlWriter = new XmlTextWriter(filePath, null))
            {
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("Shortcuts");

                foreach (Shortcut shortcut in this)
                {
                    xmlWriter.WriteStartElement("Shortcut");
                    xmlWriter.WriteStartElement("Name"); xmlWriter.WriteValue(shortcut.Name); xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("Id"); xmlWriter.WriteValue(shortcut.Id); xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("Path"); xmlWriter.WriteValue(shortcut.Path); xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("Arguments"); xmlWriter.WriteValue(shortcut.Arguments); xmlWriter.WriteEndElement();
                    // Booleans are written as true or false, which ReadElementContentAsBoolean
                    // reads back.
                    xmlWriter.WriteStartElement("RunAsAdmin"); xmlWriter.WriteValue(shortcut.RunAsAdmin); xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("SingleInstance"); xmlWriter.WriteValue(shortcut.SingleInstance); xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
                xmlWriter.Close();
            }
        }

        /// <summary>
        /// Nothing is saved here; merged entries reach disk only on a later SaveShortcutsXML.
        /// </summary>
        public void ImportShortcutsXML(string filePath)
        {
            // Ask which shortcuts must be imported
            ImportShortcutsWindow importWindow = new ImportShortcutsWindow(this.ParseShortcutsXML(filePath));
            // The dialog is modal and gets the parsed, name-sorted list. Whatever its
            // ImportedShortcuts holds after it closes is what gets merged.
            importWindow.Owner = MainWindow.Current;
            importWindow.ShowDialog();
            // Once IgnoreAll is chosen, later clashes are dropped without asking. The first
            // existing shortcut with the same Id decides each case, and the breaks stop at that
            // match. After RemoveAt, i-- makes the outer i++ land on the entry that slid into slot
            // i. Example: with [a, b, c] and b dropped at i = 1, i goes to 0 and then back to 1,
            // now pointing at c.
            bool ignoreAll = false;

            // Ask how to handle duplicated ids
            for (int i = 0; i < importWindow.ImportedShortcuts.Count; i++)
                foreach (Shortcut shortcut in this)
                    // Check if the Ids are the same
                    if (shortcut.Id == importWindow.ImportedShortcuts[i].Id)
                    {
                        if (ignoreAll)
                        {
                            importWindow.ImportedShortcuts.RemoveAt(i);
                            i--;
                            break;
                        }
                        else
                        {
                            // The user must select what to do
                            DuplicatedIdWindow duplicatedWindow = new DuplicatedIdWindow(shortcut, importWindow.ImportedShortcuts[i]);
                            duplicatedWindow.Owner = MainWindow.Current;
                            duplicatedWindow.ShowDialog();

                            switch (duplicatedWindow.Result)
                            {
                                case DuplicatedIdDialogResult.IgnoreAll:
                                    ignoreAll = true;
                                    importWindow.ImportedShortcuts.RemoveAt(i);
                                    i--;
                                    break;
                                case DuplicatedIdDialogResult.Ignore:
                                    importWindow.ImportedShortcuts.RemoveAt(i);
                                    i--;
                                    break;
                                // Any other result keeps the imported entry, so two shortcuts may
                                // share an Id. Every kept entry is then added through Add, which
                                // links it to this collection.
                                default: break;
                            }
                            break;
                        }
                    }

            // Add imported shortcuts
            foreach (Shortcut shortcut in importWindow.ImportedShortcuts)
                this.Add(shortcut);
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Full path of shortcuts.xml, set in the constructor and used by any read or save that
        /// gets no path.
        /// </summary>
        private string _shortcutsPath = string.Empty;

        #endregion
    }
}
