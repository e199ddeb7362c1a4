// Stand-in for Outlook's object model, the members that the Outlook calendar importer calls
// late-bound: the application, its MAPI namespace, folders and appointment items. The folders
// and appointments are those of the environment file; Restrict filters by its conditions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Outlook
{
    public class Application
    {
        readonly NameSpace session;

        public Application(List<MAPIFolder> folders) => session = new NameSpace { Folders = folders };

        public NameSpace GetNamespace(string type) =>
            type == "MAPI" ? session : throw new COMException("The operation failed.", unchecked((int)0x80004005));
    }

    public class NameSpace
    {
        public List<MAPIFolder> Folders { get; set; }

        public MAPIFolder GetFolderFromID(string entryID) =>
            Find(Folders, entryID) ?? throw new COMException("The operation failed. An object could not be found.", unchecked((int)0x8004010F));

        static MAPIFolder Find(IEnumerable<MAPIFolder> folders, string entryID) =>
            folders.Select(f => f.EntryID == entryID ? f : Find(f.Folders, entryID)).FirstOrDefault(f => f != null);
    }

    public class MAPIFolder
    {
        public string Name { get; set; }
        public string EntryID { get; set; }
        public int DefaultItemType { get; set; }
        public List<MAPIFolder> Folders { get; set; } = new List<MAPIFolder>();
        public Items Items { get; set; } = new Items();
    }

    public class Items : List<AppointmentItem>
    {
        public bool IncludeRecurrences { get; set; }

        public void Sort(string property) => Sort((a, b) => Comparer.Default.Compare(Value(a, property), Value(b, property)));

        /// <summary>The items meeting every condition of a filter like "[Start] &lt; 'DATE' AND [End] &gt; 'DATE'".</summary>
        public Items Restrict(string filter)
        {
            // Only "[Property] < 'value'" and "> 'value'" conditions are read, and all of them
            // must hold; Outlook's Restrict also applies other operators and OR, which this stub
            // ignores.
            var conditions = Regex.Matches(filter, @"\[(\w+)\]\s*([<>])\s*'([^']*)'");
            var items = new Items { IncludeRecurrences = IncludeRecurrences };
            items.AddRange(this.Where(item => conditions.All(c => Holds(item, c.Groups[1].Value, c.Groups[2].Value, c.Groups[3].Value))));
            return items;
        }

        static bool Holds(AppointmentItem item, string property, string comparison, string text)
        {
            var order = Comparer.Default.Compare(Value(item, property), Convert.ChangeType(text, Property(property).PropertyType, CultureInfo.CurrentCulture));
            return comparison == "<" ? order < 0 : order > 0;
        }

        static object Value(AppointmentItem item, string property) => Property(property).GetValue(item);

        static System.Reflection.PropertyInfo Property(string property) => typeof(AppointmentItem).GetProperty(property.Trim('[', ']'));
    }

    public class AppointmentItem
    {
        public string EntryID { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDayEvent { get; set; }
        public string Categories { get; set; }
    }
}
