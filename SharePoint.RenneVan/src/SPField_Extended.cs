/*
 * Wraps a SharePoint field so list boxes can show its title with its internal name in parentheses.
 */
using Microsoft.SharePoint;

public class SPField_Extended
{
    public SPField field { get; set; }

    public SPField_Extended(SPField field)
    {
        this.field = field;
    }

    public string Combined_DisplayName
    {
        // For example, title "Due Date" and internal name "DueDate" give "Due Date (DueDate)".
        get { return string.Format("{0} ({1})", field.Title, field.InternalName); }
    }
}
