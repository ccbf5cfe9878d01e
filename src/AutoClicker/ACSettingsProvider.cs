/*
 * Stores the application's user settings in a single XML file under the local application data
 * folder, instead of the default per-user config. The settings framework calls GetPropertyValues
 * to read and SetPropertyValues to save. Both fill SettingsDictionary from the file on first use,
 * creating an empty file first if none exists. The dictionary is the shared state: it maps setting
 * names to raw string values, SetPropertyValues overwrites entries in it, and SaveValuesToFile
 * writes every entry back into the file's settings group. Reset empties the dictionary, clears the
 * loaded flag and deletes the file, so the next read or save starts from an empty file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace AutoClicker
{
    class ACSettingsProvider : SettingsProvider
    {
        private const string NAME = "name";
        private const string SERIALIZE_AS = "serializeAs";
        /// <summary>
        /// Element names for the nesting configuration &gt; userSettings &gt; group &gt; setting,
        /// which CreateEmptyConfig writes and both load and save walk; the group element is named
        /// after the full type name of Properties.Settings.
        /// </summary>
        private const String CONFIG = "configuration",
                                 USER_SETTINGS = "userSettings",
                                SETTING = "setting";

        /// <summary>
        /// In-memory form of one setting element: its name attribute, its serializeAs attribute and
        /// its text content, all kept as raw strings.
        /// </summary>
        internal struct SettingStruct
        {
            internal string name;
            internal string serializeAs;
            internal string value;
        };
        /// <summary>
        /// Keyed by setting name; it is empty until the first load and again after Reset.
        /// </summary>
        private Dictionary<string, SettingStruct> SettingsDictionary { get; set; }
        /// <summary>
        /// Set before loading, so the file is read at most once per instance until Reset clears the
        /// flag.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Returns whichever instance was most recently constructed or most recently did its first
        /// load in GetPropertyValues, or null before any instance exists.
        /// </summary>
        public static ACSettingsProvider Default { get { return defaultProvider; } }
        private static ACSettingsProvider defaultProvider;

        public ACSettingsProvider()
            : base()
        {
            SettingsDictionary = new Dictionary<string, SettingStruct>();
            defaultProvider = this;
        }

        public override void Initialize(String name, System.Collections.Specialized.NameValueCollection config)
        {
            base.Initialize(ApplicationName, config);
        }

        /// <summary>
        /// Name of the executing assembly's manifest module; assignments are ignored, so this value
        /// never changes.
        /// </summary>
        public override string ApplicationName
        {
            get
            {
                return Assembly.GetExecutingAssembly().ManifestModule.Name;
            }
            set
            {
                //do nothing
            }
        }

        private String UserConfigPath
        {
            get
            {
                // Spaces in the company name become underscores, so a company name of "A B" gives
                // %LocalAppData%\A_B\ac.config; the path is rebuilt on every access.
                var companyFolderName = Application.CompanyName.Replace(' ', '_');
                var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + companyFolderName;
                return path + "\\ac.config";
            }
        }

        public void Reset()
        {
            SettingsDictionary.Clear();
            _loaded = false;
            // With the file gone, the next load recreates an empty config, so every setting falls
            // back to its default.
            if (File.Exists(UserConfigPath)) File.Delete(UserConfigPath);
        }

        /// <summary>
        /// Converts a stored string or a default value to the property type, and returns null for
        /// null input.
        /// </summary>
        private object changeType(object value, Type t)
        {
            if (value == null)
                return null;

            try
            {
                // Handles IConvertible targets such as strings, numbers and bools; other targets
                // throw and drop into the fallbacks below.
                return Convert.ChangeType(value, t);
            }
            catch
            {
                string data = value as string;
                if (t == typeof(System.Collections.Specialized.StringCollection))
                {
                    var coll = new System.Collections.Specialized.StringCollection();
                    if (string.IsNullOrEmpty(data))
                        return coll;

                    var doc = new XmlDocument();
                    // Keeps LoadXml from resolving external DTDs or entities named in the stored
                    // text.
                    doc.XmlResolver = null;
                    doc.LoadXml(data);
                    // Expects the layout of a serialized string array: an ArrayOfString root whose
                    // child elements each hold one string, and each child's inner text becomes one
                    // collection entry.
                    var values = doc["ArrayOfString"];
                    foreach (var n in values)
                    {
                        var nn = (XmlElement)n;
                        coll.Add(nn.InnerText);
                    }
                    return coll;
                }
                else if (t.IsEnum)
                    return Enum.Parse(t, (string)value);
            }
            // Reached when conversion failed and the type is neither a StringCollection nor an
            // enum, so the property value becomes null.
            return null;
        }

        /// <summary>
        /// Must override this, this is the bit that matches up the designer properties to the dictionary values
        /// </summary>
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            // Load the file
            if (!_loaded)
            {
                defaultProvider = this;
                _loaded = true;
                LoadValuesFromFile();
            }

            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty setting in collection)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(setting);

                // Freshly loaded values are marked unchanged.
                value.IsDirty = false;
                // Without an assembly-qualified name, Type.GetType only resolves types in mscorlib
                // or this assembly; otherwise the declared PropertyType is used.
                Type t = Type.GetType(setting.PropertyType.FullName);

                if (t == null)
                    t = setting.PropertyType;

                if (SettingsDictionary.ContainsKey(setting.Name))
                {
                    // The raw stored string is kept as the serialized value alongside the
                    // converted one.
                    value.SerializedValue = SettingsDictionary[setting.Name].value;
                    value.PropertyValue = changeType(SettingsDictionary[setting.Name].value, t);
                }
                else //use defaults in the case where there are no settings yet
                {
                    // DefaultValue is the designer's default text, and it is converted the same
                    // way as a stored value.
                    value.SerializedValue = setting.DefaultValue;
                    value.PropertyValue = changeType(setting.DefaultValue, t);
                }

                values.Add(value);
            }
            return values;
        }

        /// <summary>
        /// Must override this, this is the bit that does the saving to file.  Called when Settings.Save() is called
        /// </summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            //grab the values from the collection parameter and update the values in our dictionary.
            if (context == null)
            {
                throw new NullReferenceException("context is null");
            }
            if (collection == null)
            {
                throw new NullReferenceException("collection is null");
            }
            
            // After Reset the file is gone and the dictionary is empty, so it is loaded first; this
            // recreates the file that SaveValuesToFile reads.
            if (!_loaded)
            {
                _loaded = true;
                LoadValuesFromFile();
            }
            foreach (SettingsPropertyValue value in collection)
            {
                if (value == null)
                {
                    throw new NullReferenceException("value in collection is null");
                }
                if (value.Property == null)
                {
                    throw new NullReferenceException("value.Property is null");
                }
                if (SettingsDictionary == null)
                {
                    throw new NullReferenceException("SettingsDictionary is null");
                }

                // A null property value or serialized value is stored as an empty string; the
                // serializeAs text comes from the property metadata, for example "String".
                SettingStruct setting = new SettingStruct
                {
                    value = (value.PropertyValue == null || value.SerializedValue == null) ? String.Empty : value.SerializedValue.ToString(),
                    name = value.Name,
                    serializeAs = value.Property.SerializeAs.ToString()
                };

                // New names are added and existing ones are replaced whole, so the dictionary
                // holds one entry per setting name.
                if (!SettingsDictionary.ContainsKey(value.Name))
                {
                    SettingsDictionary.Add(value.Name, setting);
                }
                else
                {
                    SettingsDictionary[value.Name] = setting;
                }
            }

            // The whole dictionary is written, including entries loaded from the file that were
            // not in this collection.
            SaveValuesToFile();
        }

        private void LoadValuesFromFile()
        {
            if (!File.Exists(UserConfigPath))
            {
                //if the config file is not where it's supposed to be create a new one.
                CreateEmptyConfig();
            }
            //load the xml
            XElement xml = XDocument.Load(UserConfigPath).Element(CONFIG).Element(USER_SETTINGS).Element(typeof(AutoClicker.Properties.Settings).FullName);
            // Each setting child becomes one dictionary entry; a missing serializeAs attribute is
            // read as "String".
            foreach (XElement element in xml.Elements(SETTING))
            {
                var newSetting = new SettingStruct
                {
                    name = element.Attribute(NAME) == null ? String.Empty : element.Attribute(NAME).Value,
                    serializeAs = element.Attribute(SERIALIZE_AS) == null ? "String" : element.Attribute(SERIALIZE_AS).Value,
                    value = (element.Value == null) ? String.Empty : element.Value
                };

                SettingsDictionary.Add(element.Attribute(NAME).Value, newSetting);
            }
        }

        private void CreateEmptyConfig()
        {
            var dir = Path.GetDirectoryName(UserConfigPath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            XDocument doc = new XDocument();
            // Writes an XML 1.0 UTF-8 declaration marked standalone, followed by the empty
            // configuration > userSettings > group skeleton that load and save navigate.
            XDeclaration dec = new XDeclaration("1.0", "utf-8", "true");
            XElement config = new XElement(CONFIG);
            XElement userSettings = new XElement(USER_SETTINGS);
            XElement group = new XElement(typeof(AutoClicker.Properties.Settings).FullName);
            userSettings.Add(group);
            config.Add(userSettings);
            doc.Add(config);
            doc.Declaration = dec;
            doc.Save(UserConfigPath);
        }

        /// <summary>
        /// The file must already exist. LoadValuesFromFile, which SetPropertyValues runs first when
        /// nothing is loaded, creates it when it is missing.
        /// </summary>
        private void SaveValuesToFile()
        {
            // load the file
            XDocument file = XDocument.Load(UserConfigPath);
            // get the settings group (e.g. <Company.Project.Desktop.Settings>)
            XElement settingsSection = file.Element(CONFIG).Element(USER_SETTINGS).Element(typeof(AutoClicker.Properties.Settings).FullName);
            // Entries are only added or updated in the file; setting elements whose names are not
            // in the dictionary are left untouched.
            foreach (KeyValuePair<string, SettingStruct> entry in SettingsDictionary)
            {
                // find the node with the matching name
                XElement setting = settingsSection.Elements().FirstOrDefault(e => e.Attribute(NAME).Value == entry.Key);
                // if it doesn't exist, create it
                if (setting == null)
                {
                    // A new element carries the name and serializeAs attributes from the struct,
                    // matching what LoadValuesFromFile reads back.
                    setting = new XElement(SETTING);
                    setting.Add(
                        new XAttribute(NAME, entry.Value.name),
                        new XAttribute(SERIALIZE_AS, entry.Value.serializeAs)
                    );
                    setting.Value = entry.Value.value == null ? String.Empty : entry.Value.value;
                    settingsSection.Add(setting);
                }
                else
                {
                    // if it does exist, update the value
                    setting.Value = entry.Value.value == null ? String.Empty : entry.Value.value;
                }
            }
            // save
            file.Save(UserConfigPath);
        }

    }
}
