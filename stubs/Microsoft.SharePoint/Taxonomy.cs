// Stand-in for the SharePoint server object model (a host program that no registry serves):
// the taxonomy field kind, and a type in Microsoft.SharePoint.Utilities so its using resolves.
namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyField : SPField
    {
        public TaxonomyField(string title, string internalName, bool allowMultipleValues)
            : base(title, internalName, SPFieldType.Invalid)
        {
            TypeAsString = allowMultipleValues ? "TaxonomyFieldTypeMulti" : "TaxonomyFieldType";
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility { }
}
