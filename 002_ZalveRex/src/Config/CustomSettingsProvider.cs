/*
 * Stores application settings as a flat XML file whose root holds one element per setting, named
 * after the setting and holding its serialized text. GetPropertyValues reads the whole file, if
 * there is one, into a name-to-text map and gives each requested property its stored text.
 * SetPropertyValues rewrites the whole file from the values it is handed, creating the folder
 * first. The file path is worked out once per process from the executing assembly's company and
 * product attributes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace ZalveRex.Config
{
    /// <summary>
    /// Keeps the user's settings in one fixed file, user.config under ApplicationData\Company\Product,
    /// so that they outlast an update. A missing file, or a setting missing from it, gives the
    /// setting's default.
    /// </summary>
    public class CustomSettingsProvider : SettingsProvider
    {
        public override string ApplicationName
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
            // Assigned values are discarded, so the name always follows the executing assembly.
            set { }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            // ApplicationSettingsBase passes a null name, which the base refuses.
            base.Initialize(name ?? "CustomSettingsProvider", config);
        }

        /// <summary>
        /// Both attributes must be present on the assembly, or reading them fails the first time
        /// the type is initialized.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCompanyAttribute>().Company,
            Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product,
            "user.config");

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var stored = new Dictionary<string, string>();
            // Only the root's direct children are read, and a later element with the same name
            // overwrites an earlier one in the map.
            if (File.Exists(SettingsFile))
                foreach (var element in XDocument.Load(SettingsFile).Root.Elements())
                    stored[element.Name.LocalName] = element.Value;

            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                string serialized;
                if (stored.TryGetValue(property.Name, out serialized))
                    value.SerializedValue = serialized;
                // Marked clean so a value that was just loaded does not count as a change.
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            // CreateDirectory does nothing when the folder already exists, so only the first save
            // creates the Company and Product folders.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            // Every value in the collection is written, changed or not. Setting names must be
            // valid XML element names, because XElement rejects any other name, and they are the
            // keys GetPropertyValues matches on when reading.
            new XElement("Settings",
                collection.Cast<SettingsPropertyValue>().Select(value => new XElement(value.Name, value.SerializedValue)))
                .Save(SettingsFile);
        }
    }
}
