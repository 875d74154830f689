// Stand-in for the SharePoint server object model (a host program that no registry serves):
// field definitions and lookup values, with only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Only some of SharePoint's field kinds are here, and the numbers differ from SharePoint's,
    /// where Integer is 1 and Text is 2. Only the names match.
    /// </summary>
    public enum SPFieldType { Invalid, Text, Note, Boolean, Integer, Counter, DateTime, Choice, MultiChoice, Lookup, Calculated }

    public class SPField
    {
        public SPField(string title, string internalName, SPFieldType type)
        {
            Title = title;
            InternalName = internalName;
            Type = type;
            TypeAsString = type.ToString();
            Id = Guid.NewGuid();
            Description = string.Empty;
        }

        public string Title { get; set; }
        public string InternalName { get; set; }
        public string Description { get; set; }
        public string TypeAsString { get; set; }
        public SPFieldType Type { get; set; }
        public Guid Id { get; set; }
        public bool Indexed { get; set; }
        public bool ReadOnlyField { get; set; }
        public bool Hidden { get; set; }
        public bool Sealed { get; set; }

        public override string ToString() { return Title; }
    }

    public class SPFieldLookup : SPField
    {
        /// <summary>Looks up items of the given list.</summary>
        public SPFieldLookup(string title, string internalName, SPList lookupList)
            : base(title, internalName, SPFieldType.Lookup)
        {
            LookupList = lookupList.ID.ToString("B");
        }

        /// <summary>The looked-up list's id in braces.</summary>
        public string LookupList { get; set; }
        public bool AllowMultipleValues { get; set; }
    }

    public class SPFieldCollection : List<SPField>
    {
        public bool ContainsField(string fieldName)
        {
            return this.Any(f => f.InternalName == fieldName || f.Title == fieldName);
        }
    }

    public class SPFieldLookupValue
    {
        private const string Separator = ";#";

        public SPFieldLookupValue(int lookupId, string lookupValue)
        {
            LookupId = lookupId;
            LookupValue = lookupValue;
        }

        /// <summary>Parses "id;#value".</summary>
        public SPFieldLookupValue(string fieldValue)
        {
            int at = fieldValue.IndexOf(Separator, StringComparison.Ordinal);
            if (at < 0)
                throw new ArgumentException("Not a lookup value: " + fieldValue);
            LookupId = int.Parse(fieldValue.Substring(0, at));
            LookupValue = fieldValue.Substring(at + Separator.Length);
        }

        public int LookupId { get; private set; }
        public string LookupValue { get; private set; }

        public override string ToString() { return LookupId + Separator + LookupValue; }
    }

    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
        public SPFieldLookupValueCollection() { }

        /// <summary>Parses "1;#a;#2;#b".</summary>
        public SPFieldLookupValueCollection(string fieldValue)
        {
            string[] parts = fieldValue.Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
                Add(new SPFieldLookupValue(int.Parse(parts[i]), parts[i + 1]));
        }
    }
}
