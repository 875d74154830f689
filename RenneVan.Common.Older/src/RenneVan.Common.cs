/*
 * Wraps SharePoint list items in objects that read field values without throwing, and writes
 * changed values back. The Item constructor reads the common fields through safe<T>, which sends
 * each read to a typed helper that returns a fallback when a field is absent, null or fails.
 * OnPropertyChanged marks the item as changed, raises PropertyChanged and stores the new value as
 * a string in AfterProperties under the field's Guid. List.Update then loads the stored item by ID
 * and copies those entries into it before one save. HTML wraps a markup string for tag stripping,
 * truncation and encoding.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Globalization;
using Microsoft.SharePoint;
using System.Text.RegularExpressions;
using System.Web;
namespace RenneVan.Common
{
    /// <summary>
    /// Holds the SharePoint list that Update writes into; the property is protected, so a derived
    /// class has to set it before Update is called.
    /// </summary>
    public abstract class List
    {
        protected SPList list { get; set; }

        /// <summary>
        /// Does nothing unless OnPropertyChanged has run on i. Otherwise it looks up the item by
        /// i.ID, overwrites each field whose Guid key is in AfterProperties, and saves once with
        /// item.Update. An Item built from an item whose ID is 0 or below keeps ID 0 here. Every
        /// key must be a Guid, or the cast throws.
        /// </summary>
        public void Update(Item i)
        {
            if(i.PropertiesHaveChanged)
            {
                var item = list.GetItemById(i.ID);
                foreach (DictionaryEntry de in i.AfterProperties)
                {
                    item[(Guid)de.Key] = de.Value;
                }
                item.Update();
            }
        }
    }
}
namespace RenneVan.Common
{
    public class Item
    {
        public enum CultureEnum
        {
            /// <summary>
            /// Windows locale identifiers for Greek and US English.
            /// </summary>
            el = 1032,
            en=1033
        }

        private bool _propertiesHaveChanged = false;
        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Null when the source item has no parent collection; the helpers then skip the
        /// ContainsField check and read any field name directly.
        /// </summary>
        public SPFieldCollection fieldsCol { get; private set; }
        public int ID { get; private set; }
        public System.Guid UniqueId { get; private set; }
        public string Title { get; set; }
        public string Editor { get; private set; }
        public string Author { get; private set; }
        public DateTime Created { get; private set; }
        public DateTime Modified { get; private set; }
        public int Culture { get; set; }

        /// <summary>
        /// Maps field Guid to the new value's string; List.Update reads it.
        /// </summary>
        public Hashtable AfterProperties = new Hashtable();
        public Item(SPListItem i)
        {
            // Defaults to the current thread culture's LCID; callers may overwrite it.
            Culture = CultureInfo.CurrentCulture.LCID;
            if (i.ListItems != null)
            {
                fieldsCol = i.ListItems.Fields;
            }
            else
            {
                fieldsCol = null;
            }
            // For an ID of 0 or below, ID and UniqueId keep their defaults, 0 and Guid.Empty.
            if (i.ID > 0)
            {
                ID = i.ID;
                UniqueId = i.UniqueId;
            }
            //set common base properties
            Title = safe<string>(i,Item.Fields.Title);
            // The lookup helper falls back to a lookup with ID 0 and empty text, so LookupValue is
            // never read on a null.
            Editor = safe<SPFieldLookupValue>(i,Item.Fields.Editor).LookupValue;
            Author = safe<SPFieldLookupValue>(i, Item.Fields.Author).LookupValue;
            // A missing or null date becomes DateTime.Now; see safeDateTime for unparsable text.
            Created = safe<DateTime>(i, Item.Fields.Created);
            Modified = safe<DateTime>(i, Item.Fields.Modified);
        }
        public bool PropertiesHaveChanged
        {
            get
            {
                return _propertiesHaveChanged;
            }
            private set
            {
                _propertiesHaveChanged = value;
            }
        }

        /// <summary>
        /// Lock-free subscription: each pass combines or removes the handler on a snapshot and
        /// publishes it with CompareExchange. If another thread changed the field in the meantime,
        /// the returned value differs from the snapshot and the loop retries on that newer value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = _propertyChanged;
                PropertyChangedEventHandler last;

                do
                {
                    last = handler;
                    PropertyChangedEventHandler current =
                        (PropertyChangedEventHandler)Delegate.Combine(last, value);

                    handler = Interlocked.CompareExchange(ref _propertyChanged, current, last);
                }
                while (handler != last);
            }
            remove
            {
                PropertyChangedEventHandler handler = _propertyChanged;
                PropertyChangedEventHandler last;

                do
                {
                    last = handler;
                    PropertyChangedEventHandler current =
                        (PropertyChangedEventHandler)Delegate.Remove(last, value);

                    handler = Interlocked.CompareExchange(ref _propertyChanged, current, last);
                }
                while (handler != last);
            }
        }        
        
        /// <summary>
        /// Sets the flag before handlers run, so they already see PropertiesHaveChanged as true.
        /// The handler is copied to a local so that a concurrent remove cannot null it between the
        /// check and the call. AfterProperties is written only after all handlers return.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName, System.Guid propertyGuid,object propertyValue)
        {
            _propertiesHaveChanged = true;
            PropertyChangedEventHandler handler = _propertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
            // A later change of the same field Guid replaces its value. A null propertyValue throws
            // on ToString.
            AfterProperties[propertyGuid] = propertyValue.ToString();
        }
        /// <summary>
        /// Dispatches on the type's simple name. Any other T, such as int or bool, returns
        /// default(T) without reading the field, so the int and boolean helpers are not reached
        /// through this method.
        /// </summary>
        protected T safe<T>(SPListItem item, string fieldName)
        {
            switch (typeof(T).Name)
            {
                case "String":
                    return (T)Convert.ChangeType(safeString(item, fieldName), typeof(T));
                case "SPFieldLookupValue":
                    return (T)Convert.ChangeType(safeSPFieldLookupValue(item, fieldName), typeof(T));
                case "DateTime":
                    return (T)Convert.ChangeType(safeDateTime(item, fieldName), typeof(T));
              
                default:
                    // Default is any value that should get zero'd out.
                    return default(T);
            }
        }
        private string safeString(object p)
        {
            if (p == null)
                return string.Empty;
                  return p.ToString();
        }
        private string safeString(SPListItem item, string fieldName)
        {
            string tmp = string.Empty;
            try
            {
                // When a collection is known, a field it lacks yields the empty string; any
                // exception while reading is swallowed with the same result.
                if ((fieldsCol == null) || (fieldsCol.ContainsField(fieldName)))
                {
                    if (item[fieldName] != null)
                        tmp = item[fieldName].ToString();
                }
            }
            catch { }
            return tmp;
        }
        private SPFieldLookupValueCollection safeSPFieldLookupValueCollection(object p)
        {
            SPFieldLookupValueCollection lookups = new SPFieldLookupValueCollection();
            if (p == null)
                return lookups;
            try
            {
                // Text that does not parse as a lookup collection leaves the empty collection.
                lookups.AddRange(new SPFieldLookupValueCollection(p.ToString()));
            }
            catch { }
            return lookups;
        }
        private SPFieldLookupValueCollection safeSPFieldLookupValueCollection(SPListItem item, string fieldName)
        {
            SPFieldLookupValueCollection lookups = new SPFieldLookupValueCollection();
            if ((fieldsCol == null) || (fieldsCol.ContainsField(fieldName)))
            {
                try 
	            {
		            if (item[fieldName] != null)
                        lookups.AddRange(new SPFieldLookupValueCollection(item[fieldName].ToString()));
	            }
	            catch { }
	        }
            return lookups;
        }
        private SPFieldLookupValue safeSPFieldLookupValue(object p)
        {
            // The fallback for null or unparsable text is a lookup with ID 0 and empty text.
            SPFieldLookupValue lookup = new SPFieldLookupValue(0, string.Empty);
            if (p == null)
                return lookup;

            try
            {
                lookup = new SPFieldLookupValue(p.ToString());
            }
            catch { }
            return lookup;
        }
        private SPFieldLookupValue safeSPFieldLookupValue(SPListItem item, string fieldName)
        {
            SPFieldLookupValue lookup = new SPFieldLookupValue(0, string.Empty);
            try
            {
                if ((fieldsCol == null) || (fieldsCol.ContainsField(fieldName)))
                {
                    if(item[fieldName] != null)
                        lookup = new SPFieldLookupValue(item[fieldName].ToString());
                }
            }
            catch { }
            return lookup;
        }
        private DateTime safeDateTime(object p)
        {
            // Only a null input returns DateTime.Now. A failed TryParse writes DateTime.MinValue
            // into tmp, so unparsable text such as "abc" returns MinValue. Parsing follows the
            // current culture.
            DateTime tmp = DateTime.Now;
            if(p == null)
                return tmp;
            try
            {
                if (DateTime.TryParse(p.ToString(), out tmp))
                    return tmp;
            }
            catch{}
            return tmp;
        }
        private DateTime safeDateTime(SPListItem item, string fieldName)
        {
            DateTime tmp = DateTime.Now;
            // A missing field or a null value keeps DateTime.Now, but a value that fails TryParse
            // leaves DateTime.MinValue, as in the object overload.
            if ((fieldsCol == null) || (fieldsCol.ContainsField(fieldName)))
            {
                try
                {
                    if (item[fieldName] != null)
                        DateTime.TryParse(item[fieldName].ToString(), out tmp);
                }
                catch { }
            }
            return tmp;
        }
        private bool safeBoolean(object p)
        {
            // Text must be "True" or "False", in any case, to parse; anything else, including "1",
            // gives false.
            bool tmp = false;
            if(p != null)
                bool.TryParse(p.ToString(), out tmp);
            return tmp;
        }
        private bool safeBoolean(SPListItem item, string fieldName)
        {
            bool tmp = false;
            if((fieldsCol == null) || (fieldsCol.ContainsField(fieldName)))
            {                
                try
                {
                    if(item[fieldName] != null)
                        bool.TryParse(item[fieldName].ToString(), out tmp);
                }catch{}
            }
            return tmp;
        }
        private string safeLinkOnly(SPListItem item, string fieldName)
        {
            string tmp = string.Empty;
            // Starts as two empty strings so that a null field still gives an empty result at
            // u[0].
            string[] u = { string.Empty, string.Empty };
            if((fieldsCol == null) || (fieldsCol.ContainsField(fieldName)))
            {                
                try
                {
                    if(item[fieldName] != null)
                        u = safeString(item, fieldName).Split(',');
                    tmp = u[0];
                }catch{}
            }
            return tmp;
        }
        /// <summary>
        /// Alias that forwards to safeInt.
        /// </summary>
        private int safeInt32(object p) 
            {
                return safeInt(p);
            }
        private int safeInt(object p)
        {
            // Null, non-numeric or out-of-range text gives 0, since a failed TryParse writes 0.
            int tmp = 0;
            if(p != null)
                int.TryParse(p.ToString(), out tmp);
            return tmp;
        }
        private int safeInt32(SPListItem item, string fieldName)
            {
                return safeInt(item, fieldName);
            }
        private int safeInt(SPListItem item, string fieldName)
        {
            int tmp = 0;
            if ((fieldsCol == null) || (fieldsCol.ContainsField(fieldName)))
            {
                try
                {
                    if (item[fieldName] != null)
                        int.TryParse(item[fieldName].ToString(), out tmp);
                }
                catch { }
            }
            return tmp;
        }
        /// <summary>
        /// Internal field names passed to safe&lt;T&gt; in the constructor.
        /// </summary>
        public class Fields
        {
            public static readonly string Editor = "Editor";
            public static readonly string Author = "Author";
            public static readonly string Created = "Created";
            public static readonly string Modified = "Modified";
            public static readonly string Title = "Title";
        }
    }

    /// <summary>
    /// Wraps a markup string; a null input is stored as the empty string, so Html is never null.
    /// </summary>
    public class HTML
    {
        public string Html { get; private set; }
        public override string ToString()
        {
            return Html;
        }
        public HTML(string html)
        {
            if (html != null)
                Html = html;
            else
                Html = string.Empty;
        }
        public string stripTags(int length)
        {
            string tmp = stripTags();
            // Text of 0 or 1 characters after stripping, including an empty Html, is replaced by
            // "..." alone, whatever the length argument.
            if(tmp.Length > 1)
            {
                if(tmp.Length > length)
                {
                    tmp = tmp.Substring(0, length);
                    // Example: length 100 on a 250-char text cuts to 100 chars, then looks back
                    // from index 80 for a space; a space at 74 gives 74 chars plus "...". With no
                    // space, the 100 chars are returned without "...", as they are for a length
                    // below 20, which looks back from index 0.
                    int chars = tmp.LastIndexOf(' ', Math.Max(0, length - 20));
                    if(chars > 0)
                    {
                        tmp = tmp.Substring(0, chars) + "...";
                    }
                }
            }
            else
            {
                tmp = "...";
            }
            return tmp;
        }
        public string stripTags()
        {
            string tmp = Html;
            if(!string.IsNullOrEmpty(tmp))
            {
                // Replaces each tag, matched lazily up to the first '>', with one space, so
                // adjacent words stay apart. Entities are not decoded, and a bare \n outside a tag
                // is kept.
                tmp = Regex.Replace(tmp, @"<([^>]|\n)*?>", " ");
                tmp = Regex.Replace(tmp, @"\r\n", " ");
            }
            return tmp;
        }
        public string HtmlEncode()
        {
            // Encodes the raw markup, not the stripped text.
            return HttpUtility.HtmlEncode(Html);
        }

    }

}
