using System;
using System.Linq;
using Microsoft.SharePoint;

namespace SharePoint.RenneVan
{
    internal partial class Field
    {
        /// <summary>
        /// The C# type the generated property is declared with. Built-in kinds give the names that
        /// safeCasting switches on; a calculated field is read as a String. A lookup to a list of
        /// classList gives that list's generated class (ListOf... for multiple values), as its
        /// getById/getByIds return; other lookups give SPFieldLookupValue(Collection). Taxonomy
        /// fields give the value types safeCasting reads them as. Any other kind passes its
        /// TypeAsString through.
        /// </summary>
        public string cSharpType()
        {
            if (f is SPFieldLookup)
            {
                SPFieldLookup lookup = (SPFieldLookup)f;
                // A person field's LookupList ("UserInfo") is no Guid and matches no class.
                Guid listGuid;
                Guid.TryParse(lookup.LookupList, out listGuid);
                ClassIngredients listClass = classList.FirstOrDefault(l => l.list.ID == listGuid);
                if (listClass != null)
                {
                    // listClassName is read first, since it may rename the class ("Tasks_0").
                    string listClassName = listClass.listClassName;
                    return (lookup.AllowMultipleValues ? "ListOf" : "") + listClass.contentTypeName;
                }
                return lookup.AllowMultipleValues ? "SPFieldLookupValueCollection" : "SPFieldLookupValue";
            }

            switch (f.Type)
            {
                case SPFieldType.Text:
                case SPFieldType.Note:
                case SPFieldType.Calculated:
                    return "String";
                case SPFieldType.Boolean:
                    return "Boolean";
                case SPFieldType.Integer:
                case SPFieldType.Counter:
                    return "Int32";
                case SPFieldType.DateTime:
                    return "DateTime";
                case SPFieldType.Choice:
                    return "String /* SPFieldChoice */ ";
                case SPFieldType.MultiChoice:
                    return "String /* SPFieldMultiChoice */ ";
            }
            if (f.TypeAsString == "TaxonomyFieldType")
                return "TaxonomyFieldValue";
            if (f.TypeAsString == "TaxonomyFieldTypeMulti")
                return "TaxonomyFieldValueCollection";
            return f.TypeAsString;
        }
    }
}
