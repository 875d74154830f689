/*
 * Reads a SharePoint list item field as a generic T by picking a typed safe helper from T's simple
 * name. The helper's concrete result is passed through Convert.ChangeType so it can be cast back
 * to T.
 */
using System;
using Microsoft.SharePoint;

namespace RenneVan.Common
{
    public partial class Item
    {
        /// <summary>
        /// Reads a field through the safe helper of the type T names; any other T gives
        /// default(T) without touching the item.
        /// </summary>
        protected T safe<T>(SPListItem item, string fieldName)
        {
            // The match uses the type's short name without its namespace. For example,
            // typeof(int?).Name is "Nullable`1", so Int32? gets no match and falls to default.
            switch (typeof(T).Name)
            {
                case "String":
                    return (T)Convert.ChangeType(safeString(item, fieldName), typeof(T));
                case "Boolean":
                    return (T)Convert.ChangeType(safeBoolean(item, fieldName), typeof(T));
                case "Int32":
                    return (T)Convert.ChangeType(safeInt32(item, fieldName), typeof(T));
                case "DateTime":
                    return (T)Convert.ChangeType(safeDateTime(item, fieldName), typeof(T));
                case "SPFieldLookupValue":
                    return (T)Convert.ChangeType(safeSPFieldLookupValue(item, fieldName), typeof(T));
                case "SPFieldLookupValueCollection":
                    return (T)Convert.ChangeType(safeSPFieldLookupValueCollection(item, fieldName), typeof(T));
                // Any unlisted T, such as Double, gives 0.0 here, and reference types give null.
                default:
                    return default(T);
            }
        }
    }
}
