/*
 * Reads and writes named entries grouped in named sections of a settings file. Subclasses supply
 * the string access. The typed GetValue overloads parse that string with invariant formatting and
 * fall back to the caller's default when the entry is missing or does not parse. The Xml subclass
 * reloads the whole file from Name on every call, finds elements by their name attribute, and on
 * SetValue adds any missing section or entry before saving.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SmartSwitch.Profile
{
    /// <summary>
    /// A settings file of sections and entries, named by Name. A missing file, section or entry gives the
    /// caller's default; every SetValue writes the file at once.
    /// </summary>
    public abstract class Profile
    {
        /// <summary>
        /// The file path that the Xml profile loads from and saves to.
        /// </summary>
        public string Name { get; set; }

        public abstract string GetValue(string section, string entry, string defaultValue);

        public abstract void SetValue(string section, string entry, object value);

        public abstract bool HasSection(string section);

        public abstract bool HasEntry(string section, string entry);

        public int GetValue(string section, string entry, int defaultValue)
        {
            // A null default makes a missing entry fail to parse, so defaultValue is returned.
            // "12" gives 12, while "12.0" or "" gives the default.
            return int.TryParse(GetValue(section, entry, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }

        public double GetValue(string section, string entry, double defaultValue)
        {
            // Invariant culture without thousands separators: "1.5" gives 1.5, but "1,5" fails and
            // returns the default.
            return double.TryParse(GetValue(section, entry, null), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
        }

        public bool GetValue(string section, string entry, bool defaultValue)
        {
            // Accepts "true" or "false" in any case; "1" or "yes" returns the default.
            return bool.TryParse(GetValue(section, entry, null), out bool value) ? value : defaultValue;
        }
    }

    /// <summary>
    /// A profile kept as an XML file: &lt;profile&gt;&lt;section name=".."&gt;&lt;entry name=".."&gt;value&lt;/entry&gt;...
    /// </summary>
    public class Xml : Profile
    {
        private XDocument Load()
        {
            // A missing file gives an empty profile root in memory, which is not written until
            // SetValue saves it.
            return File.Exists(Name) ? XDocument.Load(Name) : new XDocument(new XElement("profile"));
        }

        private static XElement Find(XElement parent, string tag, string name)
        {
            // A null parent passes null through, so a missing section also makes the entry lookup
            // null. With duplicate names, the first match wins.
            return parent?.Elements(tag).FirstOrDefault(e => (string)e.Attribute("name") == name);
        }

        public override string GetValue(string section, string entry, string defaultValue)
        {
            XElement element = Find(Find(Load().Root, "section", section), "entry", entry);
            return element != null ? element.Value : defaultValue;
        }

        public override void SetValue(string section, string entry, object value)
        {
            XDocument doc = Load();
            XElement sectionElement = Find(doc.Root, "section", section);
            if (sectionElement == null)
            {
                sectionElement = new XElement("section", new XAttribute("name", section));
                doc.Root.Add(sectionElement);
            }
            XElement entryElement = Find(sectionElement, "entry", entry);
            if (entryElement == null)
            {
                entryElement = new XElement("entry", new XAttribute("name", entry));
                sectionElement.Add(entryElement);
            }
            // Invariant formatting writes 1.5 as "1.5", the form the numeric readers parse back. A
            // null value is stored as empty text.
            entryElement.Value = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            // Saves the whole document on every call, creating the file on the first write.
            doc.Save(Name);
        }

        public override bool HasSection(string section)
        {
            return Find(Load().Root, "section", section) != null;
        }

        public override bool HasEntry(string section, string entry)
        {
            return Find(Find(Load().Root, "section", section), "entry", entry) != null;
        }
    }
}
