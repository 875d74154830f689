/*
 * Wraps a SharePoint list item as a snapshot of its common metadata and builds a display-form URL
 * and dialog-opening anchor HTML from it. The constructor records the parent list's field
 * collection, which the private safe helpers check before reading a field, so absent fields, null
 * values and conversion errors give defaults. The OnPropertyChanged overloads record changes by
 * setting a flag, raising PropertyChanged and appending a key/value pair to AfterProperties.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint;

namespace RenneVan.Common
{
    public partial class Item
    {
        /// <summary>
        /// Metadata is read only when the item has a positive ID; otherwise every property except
        /// Culture and fieldsCol keeps its type default.
        /// </summary>
        public Item(SPListItem i)
        {
            Culture = System.Globalization.CultureInfo.CurrentCulture.LCID;
            // A null fieldsCol makes the helpers skip the ContainsField check and read the field
            // directly, relying on their catch blocks.
            if (i.ListItems != null)
                fieldsCol = i.ListItems.Fields;
            else
                fieldsCol = null;

            if (i.ID > 0)
            {
                ID = i.ID;
                UniqueId = i.UniqueId;

                // On failure Title keeps its default null, whereas Editor and Author fall back to
                // an empty string and the dates to DateTime.MinValue.
                try
                {
                    Title = safe<string>(i, Fields.Title);
                }
                catch { }

                try
                {
                    // A failure either in the typed read or in LookupValue lands in the catch.
                    Editor = safe<SPFieldLookupValue>(i, Fields.Editor).LookupValue;
                }
                catch
                {
                    Editor = string.Empty;
                }

                try
                {
                    Author = safe<SPFieldLookupValue>(i, Fields.Author).LookupValue;
                }
                catch
                {
                    Author = string.Empty;
                }

                try
                {
                    Created = safe<DateTime>(i, Fields.Created);
                }
                catch
                {
                    Created = DateTime.MinValue;
                }

                try
                {
                    Modified = safe<DateTime>(i, Fields.Modified);
                }
                catch
                {
                    Modified = DateTime.MinValue;
                }

                // listID and webUrl are what Url combines with ID.
                listID = i.ParentList.ID;
                webUrl = i.Web.Url;
            }
        }

        public SPFieldCollection fieldsCol { get; private set; }

        public int ID { get; private set; }

        public Guid UniqueId { get; private set; }

        public string Title { get; private set; }

        public string Editor { get; private set; }

        public string Author { get; private set; }

        public DateTime Created { get; private set; }

        public DateTime Modified { get; private set; }

        /// <summary>
        /// Holds the current culture's LCID, comparable with the CultureEnum values.
        /// </summary>
        public int Culture { get; set; }

        public Guid listID { get; private set; }

        public string webUrl { get; private set; }

        public string Url
        {
            get
            {
                var anchorUrl = new System.Text.StringBuilder();
                anchorUrl.Append(webUrl);
                // A trailing slash is added only when webUrl lacks one, so a web URL ending in
                // "sites/a" becomes "sites/a/" and one already ending in "/" is not doubled.
                if (webUrl.Substring(webUrl.Length - 1, 1) != "/")
                    anchorUrl.Append("/");

                // The list GUID and the item ID are placed in the query string after the layouts
                // path.
                anchorUrl.AppendFormat("_layouts/15/listform.aspx?PageType=4&ListId={0}&ID={1}&RootFolder=*", listID.ToString(), ID);

                return anchorUrl.ToString();
            }
        }

        /// <summary>
        /// Internal field names passed to the typed readers.
        /// </summary>
        public class Fields
        {
            public static readonly string Editor = "Editor";

            public static readonly string Author = "Author";

            public static readonly string Created = "Created";

            public static readonly string Modified = "Modified";

            public static readonly string Title = "Title";
        }

        /// <summary>
        /// Values are Windows LCIDs, the same numbering Culture holds.
        /// </summary>
        public enum CultureEnum
        {
            el = 1032,
            en = 1033
        }

        /// <summary>
        /// [href="url"]label&lt;a&gt;
        /// </summary>
        public string anchorHtml(string hyperlinkText)
        {
            // Url is written into both the href and the openInDialog call; hyperlinkText is
            // inserted as given, without HTML encoding.
            return string.Format("<a href=\"{0}\" onclick=\"javascript:openInDialog(900, 600, true, true, false, '{0}');return (false);\">{1}</a>", Url, hyperlinkText);
        }

        /// <summary>
        /// [href="url"]title&lt;a&gt;
        /// </summary>
        public string anchorHtml()
        {
            // Same markup as the overload above, with the item Title HTML-encoded as the link
            // text.
            return string.Format("<a href=\"{0}\" onclick=\"javascript:openInDialog(900, 600, true, true, false, '{0}');return (false);\">{1}</a>", Url, System.Web.HttpUtility.HtmlEncode(Title));
        }

        /// <summary>
        /// Each change appends an entry; repeated changes to the same property add further entries
        /// rather than replacing earlier ones.
        /// </summary>
        public List<DictionaryEntry> AfterProperties = new List<DictionaryEntry>();
        private bool _propertiesHaveChanged = false;
        /// <summary>
        /// indicates update request (used in UPDATE, DELETE)
        /// </summary>
        public bool PropertiesHaveChanged
        {
            get { return _propertiesHaveChanged; }
            private set { _propertiesHaveChanged = value; }
        }

        /// <summary>
        /// event handler to track update requests (used in UPDATE, DELETE)
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method can be called if data updated to set UPDATE flag
        /// </summary>
        /// <param name="propertyName">The caller property name which is updated</param>
        protected virtual void OnPropertyChanged(string propertyName, Guid propertyGuid, object propertyValue)
        {
            // The flag is set before handlers run, so they already see PropertiesHaveChanged as
            // true, but the new AfterProperties entry is added only after they return.
            _propertiesHaveChanged = true;

            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
                h(this, new PropertyChangedEventArgs(propertyName));

            // This overload keys the entry by field Guid; the other keys it by property name.
            AfterProperties.Add(new DictionaryEntry(propertyGuid, propertyValue.ToString()));
        }

        /// <summary>
        /// Method can be called if data updated to set UPDATE flag
        /// </summary>
        /// <param name="propertyName">The caller property name which is updated</param>
        protected virtual void OnPropertyChanged(string propertyName, object propertyValue)
        {
            _propertiesHaveChanged = true;

            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
                h(this, new PropertyChangedEventArgs(propertyName));

            // The value is stored in its string form.
            AfterProperties.Add(new DictionaryEntry(propertyName, propertyValue.ToString()));
        }

        private string safeString(object p)
        {
            string s = string.Empty;
            // Null input gives an empty string, never null.
            if (p == null) return s;

            return p.ToString();
        }

        private string safeString(SPListItem item, string fieldName)
        {
            string s = string.Empty;

            try
            {
                // Returns empty if the field is not in the list, its value is null, or reading it
                // throws.
                if (fieldsCol == null || fieldsCol.ContainsField(fieldName))
                    if (item[fieldName] != null) s = item[fieldName].ToString();
            }
            catch
            { }

            return s;
        }

        private SPFieldLookupValueCollection safeSPFieldLookupValueCollection(object p)
        {
            SPFieldLookupValueCollection s = new SPFieldLookupValueCollection();
            if (p == null) return s;

            try
            {
                // The value's string form is parsed as a lookup collection; a parse failure leaves
                // the collection empty.
                s.AddRange(new SPFieldLookupValueCollection(p.ToString()));
            }
            catch
            { }

            return s;
        }

        private SPFieldLookupValueCollection safeSPFieldLookupValueCollection(SPListItem item, string fieldName)
        {
            SPFieldLookupValueCollection s = new SPFieldLookupValueCollection();

            // With a known field collection, a field the list lacks yields an empty collection
            // without touching the item.
            if (fieldsCol == null || fieldsCol.ContainsField(fieldName))
                try
                {
                    if (item[fieldName] != null) s.AddRange(new SPFieldLookupValueCollection(item[fieldName].ToString()));
                }
                catch
                { }

            return s;
        }

        private SPFieldLookupValue safeSPFieldLookupValue(object p)
        {
            // The default is a lookup with ID 0 and empty text, returned for null or unparsable
            // input.
            SPFieldLookupValue s = new SPFieldLookupValue(0, string.Empty);
            if (p == null) return s;

            try
            {
                s = new SPFieldLookupValue(p.ToString());
            }
            catch
            { }

            return s;
        }

        private SPFieldLookupValue safeSPFieldLookupValue(SPListItem item, string fieldName)
        {
            SPFieldLookupValue s = new SPFieldLookupValue(0, string.Empty);

            try
            {
                // Both a missing field and a parse failure leave the (0, empty) default.
                if (fieldsCol == null || fieldsCol.ContainsField(fieldName))
                    if (item[fieldName] != null) s = new SPFieldLookupValue(item[fieldName].ToString());
            }
            catch
            { }

            return s;
        }

        private DateTime safeDateTime(object p)
        {
            DateTime dt = DateTime.MinValue;
            if (p == null) return dt;

            try
            {
                // TryParse uses the current culture and sets dt to DateTime.MinValue when it
                // fails, so unparsable text also returns MinValue.
                if (DateTime.TryParse(p.ToString(), out dt)) return dt;
            }
            catch
            { }

            return dt;
        }

        private DateTime safeDateTime(SPListItem item, string fieldName)
        {
            DateTime dt = DateTime.MinValue;

            if (fieldsCol == null || fieldsCol.ContainsField(fieldName))
                try
                {
                    // The TryParse result is ignored because a failed parse already leaves dt at
                    // MinValue.
                    if (item[fieldName] != null) DateTime.TryParse(item[fieldName].ToString(), out dt);
                }
                catch
                { }

            return dt;
        }

        private bool safeBoolean(object p)
        {
            bool b = false;
            // bool.TryParse accepts only "True" or "False" in any letter case, so "1" or "yes"
            // give false.
            if (p != null) bool.TryParse(p.ToString(), out b);

            return b;
        }

        private bool safeBoolean(SPListItem item, string fieldName)
        {
            bool b = false;

            if (fieldsCol == null || fieldsCol.ContainsField(fieldName))
                try
                {
                    // As above, a missing field, null value or unparsable text all return false.
                    if (item[fieldName] != null) bool.TryParse(item[fieldName].ToString(), out b);
                }
                catch
                { }

            return b;
        }

        private string safeLinkOnly(SPListItem item, string fieldName)
        {
            string s = string.Empty;

            // Keeps the part before the first comma; a value "A, B" yields "A".
            if (fieldsCol == null || fieldsCol.ContainsField(fieldName))
                try
                {
                    if (item[fieldName] != null)
                    {
                        // An empty safeString result splits to one empty element, so index 0 is
                        // always present.
                        var tempStr = safeString(item, fieldName).Split(new char[] { ',' });
                        s = tempStr[0];
                    }
                }
                catch
                { }

            return s;
        }

        private int safeInt32(object p)
        {
            // Alias that forwards to safeInt.
            return safeInt(p);
        }

        private int safeInt(object p)
        {
            int n = 0;
            // Non-numeric, decimal or out-of-range text such as "12.5" or "3000000000" fails
            // TryParse and leaves n at 0.
            if (p != null) int.TryParse(p.ToString(), out n);

            return n;
        }

        private int safeInt32(SPListItem item, string fieldName)
        {
            // Alias that forwards to the item-reading safeInt.
            return safeInt(item, fieldName);
        }

        private int safeInt(SPListItem item, string fieldName)
        {
            int n = 0;

            if (fieldsCol == null || fieldsCol.ContainsField(fieldName))
                try
                {
                    // Missing field, null value, read error or failed parse all return 0.
                    if (item[fieldName] != null) int.TryParse(item[fieldName].ToString(), out n);
                }
                catch
                { }

            return n;
        }
    }
}
