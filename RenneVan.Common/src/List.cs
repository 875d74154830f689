using System.Collections;
using Microsoft.SharePoint;

namespace RenneVan.Common {
  /// <summary>
  /// SharePoint List wrapper. Abstract class for typed lists to inherit from with a 'list' accessor.
  /// </summary>
  public abstract class List {
    /// <summary>
    /// The SharePoint List Instance. Publicly get-able, protected set-able.
    /// </summary>
    /// <value>The backing SharePoint list</value>
    public virtual SPList list { get; protected set; }

    /// <summary>
    /// Updates the specified item in SharePoint. This is a convenience method that allows the 
    /// inheriting class to just call <code>Update(i);</code>
    /// </summary>
    /// <param name="i">The typed item with modified properties</param>
    public void Update(Item i) {
      // Nothing is read or written unless the item reports changes, so an unchanged item costs no
      // round trip.
      if (i.PropertiesHaveChanged) {
        SPListItem li = this.list.GetItemById(i.ID);
        foreach (DictionaryEntry e in i.AfterProperties) {
          // Each key must be a field Guid; any other key type makes this cast throw.
          li[(System.Guid)e.Key] = e.Value;
        }
        // All changed fields are saved in a single Update call.
        li.Update();
      }
    }
  }
}
