using Microsoft.SharePoint;

namespace SharePoint.RenneVan
{
    /// <summary>
    /// Wraps a list content type; the combo box shows it, and the .silver file saves it, by Name.
    /// </summary>
    public class ContentType
    {
        private SPContentType contentType = null;

        public ContentType(SPContentType _contentType)
        {
            contentType = _contentType;
        }

        public string Name { get { return contentType.Name; } }

        public SPFieldCollection Fields { get { return contentType.Fields; } }

        public override string ToString()
        { return Name; }
    }
}
