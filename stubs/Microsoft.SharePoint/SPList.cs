// Stand-in for the SharePoint server object model (a host program that no registry serves):
// lists keep their items in memory; an item's values are stored by field internal name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPList
    {
        private readonly Dictionary<int, SPListItem> stored = new Dictionary<int, SPListItem>();
        private int lastId = 0;

        internal SPList(SPWeb web, string title, string url)
        {
            ID = Guid.NewGuid();
            ParentWeb = web;
            Title = title;
            RootFolder = new SPFolder(url);
            ContentTypes = new SPContentTypeCollection();
        }

        public Guid ID { get; private set; }
        public string Title { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public string ParentWebUrl { get { return ParentWeb.ServerRelativeUrl; } }
        public SPFolder RootFolder { get; private set; }
        public SPContentTypeCollection ContentTypes { get; private set; }

        /// <summary>The fields of all the list's content types, each once.</summary>
        public SPFieldCollection Fields
        {
            // Fields are built anew from the content types on each get, so a field belongs to the
            // list only through a content type. In SharePoint, a list keeps its own field
            // collection, and its content types use part of it.
            get
            {
                SPFieldCollection fields = new SPFieldCollection();
                foreach (SPField f in ContentTypes.SelectMany(c => c.Fields))
                    if (!fields.ContainsField(f.InternalName))
                        fields.Add(f);
                return fields;
            }
        }

        /// <summary>A new item with ID 0; Update stores it and gives it the next ID.</summary>
        public SPListItem AddItem()
        {
            return new SPListItem(this, 0, Guid.Empty, new Hashtable());
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem item;
            if (!stored.TryGetValue(id, out item))
                throw new ArgumentException("Item does not exist: " + id);
            return item.Copy();
        }

        internal void Store(SPListItem item)
        {
            if (item.ID == 0)
                item.Stored(++lastId, Guid.NewGuid());
            stored[item.ID] = item.Copy();
        }
    }

    public class SPListItemCollection
    {
        internal SPListItemCollection(SPList list) { Fields = list.Fields; }
        public SPFieldCollection Fields { get; private set; }
    }

    public class SPListItem
    {
        private readonly Hashtable values;

        internal SPListItem(SPList list, int id, Guid uniqueId, Hashtable _values)
        {
            ParentList = list;
            ID = id;
            UniqueId = uniqueId;
            values = _values;
        }

        public int ID { get; private set; }
        public Guid UniqueId { get; private set; }
        public SPList ParentList { get; private set; }
        public SPWeb Web { get { return ParentList.ParentWeb; } }
        public SPListItemCollection ListItems { get { return new SPListItemCollection(ParentList); } }

        public object this[string fieldName]
        {
            get { return values[Field(f => f.InternalName == fieldName || f.Title == fieldName, fieldName)]; }
            // This stub keeps and returns values as they are given, with no conversion by field
            // kind. SharePoint converts them, so a Boolean field, for one, reads back as a bool,
            // not as the string "True".
            set { values[Field(f => f.InternalName == fieldName || f.Title == fieldName, fieldName)] = value; }
        }

        public object this[Guid fieldId]
        {
            get { return values[Field(f => f.Id == fieldId, fieldId.ToString())]; }
            set { values[Field(f => f.Id == fieldId, fieldId.ToString())] = value; }
        }

        private string Field(Func<SPField, bool> match, string name)
        {
            SPField field = ParentList.Fields.FirstOrDefault(match);
            if (field == null)
                throw new ArgumentException("Field does not exist: " + name);
            return field.InternalName;
        }

        internal SPListItem Copy()
        {
            return new SPListItem(ParentList, ID, UniqueId, new Hashtable(values));
        }

        internal void Stored(int id, Guid uniqueId)
        {
            ID = id;
            UniqueId = uniqueId;
        }

        public void Update()
        {
            // This stub stores only the values that were set, while SharePoint's Update also sets
            // fields such as Modified and Editor itself.
            ParentList.Store(this);
        }
    }
}
