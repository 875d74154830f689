/*
 * Generates C# source text for typed wrappers over SharePoint lists and their content types, and
 * starts a WPF window as the program's entry point. A ClassIngredients holds one list, its chosen
 * fields, a content type name and a target namespace. buildClassCode turns it into a file with a
 * list factory class, an item class deriving from RenneVan.Common.Item, and a ListOf collection,
 * while buildOtherMembers emits the matching empty partial classes for hand-written code. Field
 * adapts each SPField into the names, types and read expressions the templates need, and resolves
 * lookups against the other ClassIngredients generated in the same batch. JsonClassIngredients
 * exposes a ClassIngredients as settable strings and can rebuild one from those strings by opening
 * the site again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;  
using System.Web; 
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Taxonomy;
using RenneVan.Common;
using RenneVan;

namespace SharePoint.RenneVan
{
    public class App : Application
    {
        public App() 
        { 
        }

        /// <summary>
        /// WPF needs its UI thread to run in a single-threaded apartment, so Main carries
        /// STAThread; Run blocks until the application shuts down.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            new App().Run(new MainWindow());
        }
    }

    /// <summary>
    /// One list/content type pair to generate code for; buildClassCode receives the whole batch as
    /// classList so lookups can point at sibling generated classes.
    /// </summary>
    public class ClassIngredients {
        public string Title
        { get { return contentTypeName; } }
        public override string ToString()
        { return Title; }
        public SPList list { get; private set; }
        /// <summary>
        /// Class name for the list factory: the root folder name with spaces removed, kept distinct
        /// from the content type class name. For folder "Task List" and content type "TaskList" it
        /// returns "TaskLists"; for folder "News" and content type "News" it returns "News" and
        /// renames the content type to "News_0". Because the getter changes contentTypeName, read
        /// this property before contentTypeName whenever both are used together.
        /// </summary>
        public string listClassName
        {
            get
            {
                string response = list.RootFolder.Name.Replace(" ", "");
                if (response == contentTypeName)
                {
                    if (response.Substring(response.Length - 1).ToLower() == "s")
                    {
                        contentTypeName = contentTypeName + "_0";
                    }
                    else
                        response = response + "s";
                }
                return response;
            }
        }
        /// <summary>
        /// Elements are expected to be SPField or SPField_Extended; every loop below unwraps both
        /// cases the same way.
        /// </summary>
        public System.Collections.IList selectedFields { get; private set; }
        public string contentTypeName { get; private set; }
        public string namespaceName { get; private set; }
        public ContentType originalContentType { get; set; }

        public ClassIngredients(SPList _list, System.Collections.IList _selectedFields, string _contentTypeName, ContentType _originalContentType, string _namespaceName)
        {
            list = _list;
            selectedFields = _selectedFields;
            contentTypeName = _contentTypeName;
            namespaceName = _namespaceName;
            originalContentType = _originalContentType;
        }

        /// <summary>
        /// The stub's partial classes carry the same names buildClassCode emits, so hand-written
        /// members merge into the generated classes. Format arguments are evaluated left to right,
        /// so listClassName is read before contentTypeName and any renaming it does shows up in the
        /// third name.
        /// </summary>
        public string buildOtherMembers()
        {
            System.Text.StringBuilder o = new StringBuilder();
            o.AppendFormat(@"
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Taxonomy;
using System.Web;
using RenneVan.Common;
// using Synovik.SharePoint.CustomFields;
// using Synovik.SharePoint.Common.Logging;

namespace {0}
{{
    public partial class {1}
    {{
        // your methods & properties go here
    }}
    public partial class {2}
    {{
        // your methods & properties go here
    }}
}}", namespaceName, listClassName, contentTypeName);
            return o.ToString();
        }

        /// <summary>
        /// Builds one complete source file in a fixed order: header and usings, the list partial
        /// class (static Name and URL, list property and constructor only with
        /// includeListDefinition), getById, getByIds, one query method per indexed field, convert,
        /// then Update, Delete and Create unless isReadOnly. After that come the item class with
        /// its nested Fields constants, properties, SPListItem constructor and optional overrides,
        /// and finally the ListOf collection.
        /// </summary>
        public string buildClassCode(List<ClassIngredients> classList, bool isReadOnly, bool includeListDefinition)
        {            
            System.Text.StringBuilder o = new StringBuilder();

            System.Collections.IList selectedFields = this.selectedFields;
            // Must be read before contentTypeName below, because the listClassName getter may
            // rename the content type when the two names collide.
            string listClassName = this.listClassName;
            string listName = this.list.Title;
            string listUrl = this.list.RootFolder.Url;
            string webUrl = this.list.ParentWebUrl;
            if (webUrl[webUrl.Length - 1] != '/') webUrl += '/';
            string contentTypeName = this.contentTypeName;
            string namespaceName = this.namespaceName;
            bool hasLookups = false;
            bool needTaxonomy = false;
            // The list ID in braced form; both sides are upper-cased when compared with each
            // lookup's LookupList.
            string nativeListGuid = string.Format("{{{0}}}", this.list.ID.ToString().ToUpper());

            bool containsThisList = false;
            // Searches the fields of every class generated together for a lookup to this list, which
            // enables the "ID;#Title" ToString below, and for a taxonomy field. Both loops end once
            // both have been found.
            foreach (ClassIngredients c in classList) {
                foreach (object f in c.selectedFields)
                {
                    Microsoft.SharePoint.SPField field = null;
                    if (f is Microsoft.SharePoint.SPField) field = (Microsoft.SharePoint.SPField)f;
                    else if (f is SPField_Extended) field = (f as SPField_Extended).field;

                    // Taxonomy is detected by runtime type name, so any field class whose name
                    // contains "taxonomy" switches on the Taxonomy using in the output.
                    if (field.GetType().Name.ToLower().Contains("taxonomy")) 
                        needTaxonomy = true;

                    if (field is Microsoft.SharePoint.SPFieldLookup)
                        if ((field as Microsoft.SharePoint.SPFieldLookup).LookupList.ToUpper()== nativeListGuid.ToUpper())
                        {
                            hasLookups = true;
                            containsThisList = true;
                            if (needTaxonomy) break;
                        }
                }
                if (containsThisList && needTaxonomy) break;
            }

            o.AppendFormat(@"
    /* This file has been automatically generated on {1}
       You should Avoid making manual changes
       Please use {0}.otherMembers.cs instead
    */", listClassName, System.DateTime.Now.ToString());

             // {0} is either empty or "// ", so the Taxonomy using stays commented out when no
             // selected field in the batch needs it.
             o.AppendFormat(@"
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.ComponentModel;
using System.Collections;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
{0}using Microsoft.SharePoint.Taxonomy;", needTaxonomy ? "" : "// ");
        o.AppendFormat(@"
using RenneVan.Common;
// using Synovik.SharePoint.CustomFields;
// using Synovik.SharePoint.Common.Logging;

namespace {1}
{{
    /* This file has been automatically generated. You should Avoid making manual changes
       Please use {0}.otherMembers.cs instead
    */
    public partial class {0}
    {{", listClassName, namespaceName);

            // This block, closed by the brace after the constructor template, adds the static Name
            // and URL, the list property and the SPWeb constructor. Without it the generated class
            // relies on a list defined elsewhere. Method names then gain the content type name,
            // e.g. getTaskById rather than getById.
            if (includeListDefinition){ o.AppendFormat(@"
        // LoggingService log = new LoggingService(LoggingService.Site.unknown, ""{0}"");

        /// <summary>
        /// The List display Name
        /// </summary>
        public static readonly String Name = ""{1}"";
        /// <summary>
        /// The list internal name in a url format
        /// </summary>
        public static readonly String URL = ""/{3}"";", listClassName, listName, webUrl, listUrl, namespaceName);

      
            o.Append(@"
        public SPList list { get; private set; }");
            // The generated constructor resolves the list as web.Url plus the static URL, or URL
            // alone when web.Url is "/". A null web raises an HttpException with status 500.
            o.AppendFormat(@"
        /// <summary> 
        /// Default constructor of the ContentType factory
        /// </summary> 
        public {0} (SPWeb web)
        {{
            if (web != null)
            {{
                if (web.Url == ""/"")
                    list = web.GetList(URL);
                else
                    list = web.GetList(web.Url + URL);
            }}
            else
                throw new HttpException(500, this.GetType().Name + ""(ctor) the provided web object was null"");
        }}", listClassName, contentTypeName);
}

            // The generated getById returns null for ids of zero or less and whenever GetItemById
            // or the item constructor throws.
            o.AppendFormat(@"
        public {1} get{2}ById(int id)
        {{
            {1} f = null;
            if (id > 0)
            {{
                try{{
                SPListItem i = this.list.GetItemById(id);
                f = new {1}(i);
                }}catch{{}}// Item was not found, return null ? or raise exception?
            }}
            return f;
        }}", listClassName, contentTypeName, includeListDefinition ? "" : contentTypeName);

            string baseQueryFields = string.Empty;
            // Builds a complete C# statement as text, assigning a CAML ViewFields string that
            // starts with six standard fields and closes with the quote and semicolon appended
            // after the loop. With selected fields Status and DueDate it ends ...<FieldRef
            // Name='Status' /><FieldRef Name='DueDate' />";. It is pasted into every query method
            // as {6}.
            System.Text.StringBuilder baseQueryFieldsBuilder = new System.Text.StringBuilder(@"qry.ViewFields = ""<FieldRef Name='Editor' /><FieldRef Name='Author' /><FieldRef Name='Created' /><FieldRef Name='Modified' /><FieldRef Name='Title' /><FieldRef Name='UniqueId' />");
            foreach (object fx in selectedFields)
            {
                Microsoft.SharePoint.SPField f = null;
                if (fx is Microsoft.SharePoint.SPField) f = (Microsoft.SharePoint.SPField)fx;
                else if (fx is SPField_Extended) f = (fx as SPField_Extended).field;

                // The skip compares the display name, while the FieldRef uses the internal name.
                if (f.Title != "Title")
                {
                    Field o1 = new Field(f, classList);
                    baseQueryFieldsBuilder.AppendFormat("<FieldRef Name='{0}' />", o1.newPropertyName);
                }
            }
            baseQueryFieldsBuilder.Append(@""";
                        ");
            baseQueryFields = baseQueryFieldsBuilder.ToString();


            // Unlike getById, the generated getByIds has no try block, so a lookup value whose
            // item cannot be loaded throws to the caller.
            o.AppendFormat(@" 
        public ListOf{0} get{1}ByIds(SPFieldLookupValueCollection lookups)
        {{
            ListOf{0} objects = new ListOf{0}();
            foreach (SPFieldLookupValue lookupValue in lookups)
            {{
                objects.Add(new {0}(this.list.GetItemById(lookupValue.LookupId)));
            }}
            return objects;
        }}
            ", contentTypeName, includeListDefinition ? "" : contentTypeName);


            foreach (object fx in selectedFields)
            {
                Microsoft.SharePoint.SPField f = null;
                if (fx is Microsoft.SharePoint.SPField) f = (Microsoft.SharePoint.SPField)fx;
                else if (fx is SPField_Extended) f = (fx as SPField_Extended).field;

                // Only indexed fields get a getXByY filter method, with one method per indexed
                // field.
                if (f.Indexed)
                {
                    Field o1 = new Field(f, classList);
                    // {{0}} becomes {0} in the generated code, so String.Format fills the value at
                    // run time. For a DateTime field DueDate this yields getByDueDate(DateTime
                    // filterValue), comparing with Value Type='DateTime' against
                    // filterValue.ToString("yyyy-MM-ddTHH:mm:ssZ"). For a lookup it adds
                    // LookupId='True' and passes .LookupId when the property type is
                    // SPFieldLookupValue, or .ID when it is a generated class.
                    o.AppendFormat(@"
        ///<summary> WARNING! this is non-optimized code! Use with caution.</summary>
        public ListOf{0} get{7}By{1}({2} filterValue)
        {{
            ListOf{0} oList = new ListOf{0}();
            if (filterValue != null)
            {{
                try
                {{
                    if (list != null) 
                    {{ 
                        SPQuery qry = new SPQuery(); 
                        // qry.ViewAttributes = ""Scope='Recursive'"";
                        qry.ViewFieldsOnly = true;
                        {6}qry.Query = 
                        String.Format(""<Where><Eq><FieldRef Name='{1}'{4} /><Value Type='{3}'>{{0}}</Value></Eq></Where>"", 
                                        filterValue{5}); 
                        SPListItemCollection listItems = list.GetItems(qry);
                        oList = convert{7}(listItems, oList);  
                    }} 
                }}catch{{}}// Item was not found, return null ? or raise exception?
            }}
            return oList;
        }}", contentTypeName,
                o1.newPropertyName,     // dataprop
                o1.cSharpType(),     // SPProps
                o1.TypeAsString,     // dataprop
                o1.Type == SPFieldType.Lookup? " LookupId='True'":string.Empty, //lookupid
                o1.Type == SPFieldType.Lookup? o1.newPropertyType == "SPFieldLookupValue" ? ".LookupId" : ".ID" : o1.Type == SPFieldType.DateTime ? ".ToString(\"yyyy-MM-ddTHH:mm:ssZ\")" : string.Empty, //unwind lookup id, or convert datetime to proper format
                baseQueryFields,
                includeListDefinition ? "" : contentTypeName);
                }
            }


            // The generated convert reuses the list passed in, creating one when it is null. An
            // item whose constructor throws is left out, and the rest are still added.
            o.AppendFormat(@"
        public ListOf{0} convert{1}(SPListItemCollection listItems, ListOf{0} oList)
        {{
            if (oList == null) oList = new ListOf{0}();
            foreach(SPListItem i in listItems)
            {{
                try
                {{
                    oList.Add(new {0}(i));
                }}
                catch{{}}// SPlistItem was not valid for conversion, maybe log and continue with the rest of the items
            }}
            return oList;
        }}", contentTypeName, includeListDefinition ? "" : contentTypeName);

            // The generated Update writes only when PropertiesHaveChanged. It loads the item by
            // ID, or adds a new one when ID is zero or less. It copies each AfterProperties entry
            // by casting its key to Guid and skips any assignment that throws. It then reloads
            // through getById, so the returned object holds the stored state, including a new
            // item's ID.
            if (!isReadOnly) o.AppendFormat(@"
            
        public {0} Update({0} i)
        {{
            if (i.PropertiesHaveChanged)
            {{   
                SPListItem item = ((i.ID>0)?list.GetItemById(i.ID):list.AddItem());
                foreach(DictionaryEntry property in i.AfterProperties)
                {{
                    try{{
                        // option 1
                        item[(Guid)property.Key] = property.Value;
                        // option 2 is not as fast, but more flexible
                        /* if (property.Key.GetType().Name == ""Guid"")
                            item[(Guid)property.Key] = property.Value;
                        else
                            item[(String)property.Key] = property.Value;*/
                    }}catch(Exception e){{/* this filed does not exist?, is readonly? */}}
                }}
                item.Update();
                i = get{1}ById(item.ID);
            }}
            return i;
        }}
        ", contentTypeName, includeListDefinition ? "" : contentTypeName);


            // The generated Delete removes the item and returns null rather than the deleted
            // object.
            if (!isReadOnly) o.AppendFormat(@"
            
        public {0} Delete({0} i)
        {{
            SPListItem item = list.GetItemById(i.ID);
            item.Delete();
            list.Update();
            return null;
        }}
        ", contentTypeName);


            // The generated Create wraps an item from list.AddItem, which SharePoint stores only
            // once Update is called on it.
            if (!isReadOnly) o.AppendFormat(@"
        
        public {0} Create{1}()
        {{
            {0} a = null;
            SPListItem i = list.AddItem();
            a = new {0}(i);
            return a;
        }}", contentTypeName, includeListDefinition ? "" : contentTypeName);


            
            o.Append(@"
    }");

            // Start of class
            o.AppendFormat(@"
    public partial class {0} : RenneVan.Common.Item{1}
    {{
        public new class Fields : RenneVan.Common.Item.Fields
        {{
                " ,contentTypeName, isReadOnly ? string.Empty : ", INotifyPropertyChanged");

            foreach (object fx in selectedFields)
            {
                Microsoft.SharePoint.SPField f = null;
                if (fx is Microsoft.SharePoint.SPField) f = (Microsoft.SharePoint.SPField)fx;
                else if (fx is SPField_Extended) f = (fx as SPField_Extended).field;

                // A null classList is enough here, because the Fields constants only use name, id
                // and description members and never call safeCasting.
                Field o1 = new Field(f, null);
                o.AppendFormat(@"
            /// <summary>
            /// InternalName: {5}
            /// Descr: {0} 
            /// TypeAsString: {1}
            /// GUID: {2}
            /// Is Indexed: {3}
            /// Display name: {4}
            /// </summary>", o1.Description, o1.TypeAsString, o1.Id, o1.Indexed, o1.DisplayName, o1.InternalName);
                // For the five standard names in isNew, the constant is emitted as "public  new
                // static readonly", hiding the same-named member inherited from
                // RenneVan.Common.Item.Fields.
                o.AppendFormat(@"
            public {1} static readonly String {0} = ""{0}"";", o1.InternalName, o1.isNew);
                o.AppendFormat(@"
            public static readonly Guid {0}_Guid = new Guid(""{1}"");", o1.InternalName, o1.Id.ToString());
                o.AppendFormat(@"
            public static readonly string {0}_DisplayName = ""{1}"";", o1.InternalName, o1.DisplayName);
            }

            o.Append(@"
        }");
        

            // One property per selected field; read-only mode gives private setters, read-write
            // mode gives a backing field plus change notification.
            foreach (object fx in selectedFields)
            {
                Microsoft.SharePoint.SPField f = null;
                if (fx is Microsoft.SharePoint.SPField) f = (Microsoft.SharePoint.SPField)fx;
                else if (fx is SPField_Extended) f = (fx as SPField_Extended).field;

                Field o1 = new Field(f, classList);
                if (isReadOnly)
                {
                    o.Append(this.PropertyReadOnly(o1));
                }
                else
                {
                    o.Append(this.PropertyReadWrite(o1));
                }
            }

            // Add constructor from SPListItem
            o.AppendFormat(@"
        /// <summary>
        /// constructor with SPFieldCollection
        /// </summary>
        public {0}(SPListItem i)// , SPFieldCollection _fieldsCol )
        : base(i)
        {{
            // fieldsCol = _fieldsCol;", contentTypeName);
            // read each field if it isn't null
            foreach (object fx in selectedFields)
            {
                Microsoft.SharePoint.SPField f = null;
                if (fx is Microsoft.SharePoint.SPField) f = (Microsoft.SharePoint.SPField)fx;
                else if (fx is SPField_Extended) f = (fx as SPField_Extended).field;

                Field o1 = new Field(f, classList);
                // Each field is read in its own try block, so one failing field leaves its
                // property at the default and the rest still load. In read-write mode the "_"
                // prefix writes the backing field directly, so loading raises no
                // OnPropertyChanged. A property whose name equals its type, e.g. HTML of type
                // HTML, becomes HTML_, matching the property emitters.
                o.AppendFormat(@"
            try{{{2}{0} = {1};}}catch{{}}", o1.newPropertyName+(o1.newPropertyName==o1.newPropertyType ? "_":""), o1.safeCasting(), isReadOnly ? string.Empty : "_");
            }
            
            o.Append(@"
        }");
        // now this on happens if the constructors have not be restricted to readonly
            if (!isReadOnly) o.Append(@"
        // you may want to override and change the behaviour
        protected override void OnPropertyChanged(String propertyName, Guid propertyGuid, Object propertyValue)
        {
            base.OnPropertyChanged(propertyName, propertyGuid, propertyValue);
        }
        ");

            // The "ID;#Title" ToString is emitted only when some class in the batch has a lookup
            // pointing at this list.
            if (hasLookups)
            {
                o.Append(@"
        /// <summary>
        /// ToString of lookups should return the lookup vlaue
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            String response = String.Empty;
            response = String.Format(""{0};#{1}"",this.ID,this.Title);
            return response;
        }");
            }

            // end of class
            o.Append(@"
    }");

            // start of Collection implementation
            o.AppendFormat(@"
    
    public class ListOf{0}:List<{0}>
    {{
        public override String ToString()
        {{
            StringBuilder response = new StringBuilder();
            foreach ({0} p in this)
            {{
                response.Append(p.ToString());
            }}
            return response.ToString();
        }}
    }}", contentTypeName);

            // end of Collection implementation
            o.Append(@"
}"); 
            return o.ToString();
        }

        /// <summary>
        /// Emits an auto-property with a private setter, filled only by the generated SPListItem
        /// constructor. It applies the same "_" suffix rule as the constructor, so the two stay in
        /// step.
        /// </summary>
        private string PropertyReadOnly(Field field)
        {
            return string.Format(@"
        /// <summary>
        /// Description: {2} 
        /// TypeAsString: {3}
        /// Type: {4}
        /// </summary>
        public {0} {1} {{ get; private set; }}", field.newPropertyType, field.newPropertyName + (field.newPropertyName == field.newPropertyType ? "_" : ""), field.Description, field.TypeAsString, field.Type.ToString());
            
        }

        /// <summary>
        /// Emits a backing field named "_" plus the property name, and a setter that raises
        /// OnPropertyChanged only when the value differs. Notification passes the
        /// Fields.&lt;InternalName&gt;_Guid constant, which is why {6} uses the name without the
        /// "_" suffix. Only a property named Title gets "new", hiding the base item's Title.
        /// </summary>
        private string PropertyReadWrite(Field f)
        {
            string isnew = f.newPropertyName == "Title" ? " new" : "";
            return string.Format(@"
        {0} _{1};
        /// <summary>
        /// Description: {2} 
        /// TypeAsString: {3}
        /// Type: {4}
        /// </summary>
        public{5} {0} {1} 
        {{ 
            get {{ return _{1}; }} 
            set {{ if (value != _{1}) {{ _{1} = value; OnPropertyChanged(""{1}"", Fields.{6}_Guid, value); }} }}
        }}", f.newPropertyType,
                           f.newPropertyName + (f.newPropertyName == f.newPropertyType ? "_" : ""),
                           f.Description, f.TypeAsString, 
                           f.Type.ToString(), isnew,
                           f.newPropertyName);
        }


    }

    /// <summary>
    /// Serializable view of a ClassIngredients: each public getter returns the value set on it when
    /// non-empty, otherwise reads through the wrapped instance. An instance filled only from
    /// strings can rebuild its wrapped instance with getInner.
    /// </summary>
    public class JsonClassIngredients
    {
        private ClassIngredients inner = null;
        public JsonClassIngredients() { }
        public JsonClassIngredients(ClassIngredients _inner) { inner = _inner; }

        public JsonClassIngredients(SPList _list, System.Collections.IList _selectedFields, string _contentTypeName, ContentType _originalContentType, string _namespaceName)
        {
            inner = new ClassIngredients(_list, _selectedFields, _contentTypeName, _originalContentType, _namespaceName);
        }

        public string site { get { return (!string.IsNullOrEmpty(_site)) ? _site : inner.list.ParentWeb.Site.Url; } set { _site = value; } }
        public string web { get { return (!string.IsNullOrEmpty(_web)) ? _web : inner.list.ParentWebUrl; } set { _web = value; } }
        public string Title { get { return (!string.IsNullOrEmpty(_Title)) ? _Title : inner.contentTypeName; } set { _Title = value; } }

        public override string ToString()
        { return inner.Title; }
        private SPList list { get; set; }
        public string listURL { get { return (!string.IsNullOrEmpty(_listURL)) ? _listURL : inner.list.RootFolder.ToString(); } set { _listURL = value; } }
        /// <summary>
        /// Unlike ClassIngredients.listClassName, this fallback only strips spaces and does not
        /// apply the collision rule.
        /// </summary>
        public string listClassName { get { return (!string.IsNullOrEmpty(_listClassName)) ? _listClassName : inner.list.RootFolder.Name.Replace(" ", ""); } set { _listClassName = value; } }
        private System.Collections.IList selectedFields { get; set; }
        /// <summary>
        /// A non-empty assigned list wins; otherwise the names come from the wrapped fields, and
        /// getInner later matches them against field titles.
        /// </summary>
        public List<string> selectedFields_ { get { return (_selectedFields_.Count>0) ? _selectedFields_ : getSelectedFields(); } set { _selectedFields_ = value; } }
        private List<string> getSelectedFields()
        {
            List<string> response = new List<string>();
            foreach (object f in inner.selectedFields)
            {
                Microsoft.SharePoint.SPField field = null;
                if (f is Microsoft.SharePoint.SPField) field = (Microsoft.SharePoint.SPField)f;
                else if (f is SPField_Extended) field = (f as SPField_Extended).field;
                response.Add(field.ToString());
            }
            return response;
        }
        public string contentTypeName { get { return (!string.IsNullOrEmpty(_contentTypeName))?  _contentTypeName : inner.contentTypeName; } set { _contentTypeName = value; } }
        public string namespaceName { get { return (!string.IsNullOrEmpty(_namespaceName))? _namespaceName : inner.namespaceName; } set { _namespaceName = value; } }
        public string originalContentTypeName { get { return (!string.IsNullOrEmpty(_originalContentTypeName)) ? _originalContentTypeName : inner.originalContentType.ToString(); } set { _originalContentTypeName = value; } }
    
        private string _site = string.Empty;
        private string _web = string.Empty;
        private string _Title = string.Empty;
        private string _listURL = string.Empty;
        private string _listClassName = string.Empty;
        private List<string> _selectedFields_ = new List<string>();
        private string _contentTypeName = string.Empty;
        private string _namespaceName = string.Empty;
        private string _originalContentTypeName = string.Empty;

    
        /// <summary>
        /// Returns the cached wrapped instance, or rebuilds it from the string properties and
        /// caches it. The list path is _web plus "/" with "//" collapsed, then listURL: "/sites/a"
        /// and "Lists/Tasks" give "/sites/a/Lists/Tasks". Each selected name picks the first
        /// content type field with that title. Names with no match are dropped, and the order of
        /// selectedFields_ is kept.
        /// </summary>
        public ClassIngredients getInner()
        {
            if (inner!=null) return inner;

            SPSite s = new SPSite(_site);
            SPWeb w = s.OpenWeb(_web);
            SPList l = w.GetList( (_web + "/").Replace("//","/") + this.listURL);
            // The content type is found by name through the list's ContentTypes indexer using
            // originalContentTypeName.
            ContentType contentType = new ContentType(l.ContentTypes[originalContentTypeName]);
            List<SPField> fields = new List<SPField>();
            foreach (string field in selectedFields_)
            {
                foreach (Microsoft.SharePoint.SPField sf in contentType.Fields)
                    if ( sf.Title == field )
                    {
                        fields.Add(sf);
                        break;
                    }
            }

            w.Dispose();
            s.Dispose();
            // return the inner class
            return (inner = new ClassIngredients(l, fields, this.contentTypeName, contentType, this.namespaceName));
        }

    }



    // internal class used for building templates
    internal partial class Field
    {

        /// <summary>
        /// Template helper around one SPField. classList is consulted only by safeCasting for
        /// lookups, so it may be null when only names and ids are needed.
        /// </summary>
        private Microsoft.SharePoint.SPField f = null;
        private List<ClassIngredients> classList = null;
        public Field(Microsoft.SharePoint.SPField _f, List<ClassIngredients> _classList) 
        { 
            f = _f;
            classList = _classList;
        }

        // passing through SPField native properties
        public string Description { get { return f.Description; } }
        public string TypeAsString { get { return f.TypeAsString; } }
        public Guid Id { get { return f.Id; } }
        public Boolean Indexed { get { return f.Indexed; } }
        public String InternalName { get { return f.InternalName; } }
        
        public String DisplayName { get { return f.Title; } }
        public SPFieldType Type { get { return f.Type; } }

        /// <summary>
        /// Returns the C# expression that the generated SPListItem constructor assigns to this
        /// field's property, chosen by the type name from cSharpType. Listed special types get
        /// wrappers or explicit generic arguments. Other types fall through: a lookup to a list in
        /// classList becomes a call on that list's generated factory, and anything else becomes
        /// safe&lt;type&gt;(i, Fields.X).
        /// </summary>
        public string safeCasting()
        {
            string type = cSharpType();
            string fieldName = f.InternalName;
            
            // Switch for better performance
            switch (type)
            {            
                case "MultimediaUpload":
                    return string.Format( "safe<String>(i, Fields.{0})", fieldName);

                // Taxonomy
                case "TaxonomyFieldType":
                    return string.Format( " safe<TaxonomyFieldValue>(i, Fields.{0})", fieldName);
                case "TaxonomyFieldTypeMulti":
                    return string.Format( " safe<TaxonomyFieldValueCollection>(i, Fields.{0})", fieldName);


                // HTML
                case "HTML":
                    return string.Format( "new HTML(safe<String>(i, Fields.{0}))", fieldName);

                //VideoIDs
                case "videoIDs":
                    return string.Format( "new videoIDs(safe<String>(i, Fields.{0}))", fieldName);

                // this is only for retrieving calculated fields safely as strings
                case "Calculated":
                    return string.Format("new Object(safe<String>(i, Fields.{0}))", fieldName);
                
                case "String":
                case "Boolean":
                case "Int32":
                case "DateTime":
                case "String /* SPFieldChoice */ ":
                case "String /* SPFieldMultiChoice */ ":
                    return string.Format("safe<{1}>(i, Fields.{0})", fieldName, type);
            }
                string response = string.Empty;
                if (f is Microsoft.SharePoint.SPFieldLookup)
                {
                    // A person field's LookupList ("UserInfo") is no Guid: listGuid stays empty and
                    // matches no class.
                    Guid listGuid;
                    Guid.TryParse(((Microsoft.SharePoint.SPFieldLookup)f).LookupList, out listGuid);
                    // A single-valued lookup Project pointing at a list whose class is Projects
                    // yields "(new
                    // Projects(i.Web)).getById(safe<SPFieldLookupValue>(i,Fields.Project).LookupId);",
                    // while a multi-valued one calls getByIds with the whole value collection.
                    if (classList.Exists(l => l.list.ID == listGuid))
                    {
                        ClassIngredients listClass = classList.First(p => p.list.ID == listGuid);
                        response = listClass.listClassName;
                        response = response.Replace(" ", "");
                        if ((f as Microsoft.SharePoint.SPFieldLookup).AllowMultipleValues)
                        {
                            return string.Format("(new {1}(i.Web)).getByIds(safe<SPFieldLookupValueCollection>(i,Fields.{0}));", f.InternalName, response);
                        }
                        return string.Format("(new {1}(i.Web)).getById(safe<SPFieldLookupValue>(i,Fields.{0}).LookupId);", f.InternalName, response);
                    }
                }
                return string.Format("safe<{1}>(i, Fields.{0})", fieldName, type);
        }

        /// <summary>
        /// Property names are the field's internal name, and the same name is used for the Fields
        /// constants and query FieldRefs.
        /// </summary>
        public string newPropertyName { get { return InternalName; } }
        public string newPropertyType { get { return cSharpType(); } }

        /// <summary>
        /// Only Title, Modified, Created, Author and Editor get " new", used on the generated
        /// Fields constants.
        /// </summary>
        public string isNew
        {
            get
            {
                return (InternalName == @"Title" || InternalName == @"Modified" || InternalName == @"Created" || InternalName == @"Author" || InternalName == @"Editor") ? " new" : string.Empty;
            }
        }
    }


}
