/*
 * Tests the runtime base classes that generated code derives from, using the in-memory SharePoint
 * classes. TaskItem and Tasks are written the way the generator writes a content type class and a
 * list class, and OlderTask and OlderTasks derive from the Item and List reached through the Older
 * alias. Each test builds a new web and task list through Farm, stores an item with Store and
 * wraps the re-read copy. It then checks field reads, form URLs and anchors, change tracking, the
 * write-back done by List.Update, and the HTML helpers. The tests share the farm's static state,
 * which Farm.cs handles by turning off test parallelization.
 */
extern alias Older;
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint;
using RenneVan.Common;
using Xunit;

namespace RenneVan.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// The Done field is created with this fixed Guid, so the Guid passed to OnPropertyChanged
        /// and the key found in AfterProperties can both be compared with it.
        /// </summary>
        private static readonly Guid DoneGuid = new Guid("6d1f2b55-6c47-4a1e-9a52-0c1ad2f3e001");

        /// <summary>A content type class as the generator writes one.</summary>
        private class TaskItem : Item, INotifyPropertyChanged
        {
            public TaskItem(SPListItem i) : base(i)
            {
                // The stored value is the string "True" or "False", not a bool, so this shows that
                // safe<Boolean> turns such a string into the property's bool.
                _Done = safe<Boolean>(i, "Done");
            }

            private bool _Done;
            public bool Done
            {
                get { return _Done; }
                // The event is raised only when the value really differs, with the field's Guid
                // and the new value. ListUpdateWritesTheChangedPropertiesBack shows this puts
                // (DoneGuid, "True") into AfterProperties.
                set { if (value != _Done) { _Done = value; OnPropertyChanged("Done", DoneGuid, value); } }
            }

            /// <summary>
            /// Exposes the protected safe so the tests can read any field as any type.
            /// </summary>
            public T Read<T>(SPListItem i, string fieldName) { return safe<T>(i, fieldName); }
        }

        /// <summary>A typed list as the generator writes one.</summary>
        private class Tasks : List
        {
            /// <summary>
            /// Sets the protected list field that the base class's Update writes through.
            /// </summary>
            public Tasks(SPList l) { list = l; }
        }

        /// <summary>RenneVan.Common.Older's copy of the content type and list classes.</summary>
        private class OlderTask : Older::RenneVan.Common.Item
        {
            public OlderTask(SPListItem i) : base(i) { }
            /// <summary>
            /// Unlike TaskItem.Done, this has no equality check, so each call records a change even
            /// when the value does not differ.
            /// </summary>
            public void ChangeDone(bool done) { OnPropertyChanged("Done", DoneGuid, done); }
        }

        private class OlderTasks : Older::RenneVan.Common.List
        {
            public OlderTasks(SPList l) { list = l; }
        }

        private static SPList NewTaskList(SPWeb web)
        {
            // Owner and Helpers are plain SPFields of kind Lookup, not SPFieldLookup, so their
            // values are kept exactly as the "id;#value" strings the tests set.
            return Farm.AddList(web, "Lists/Tasks", "Task",
                new SPField("Author", "Author", SPFieldType.Text),
                new SPField("Editor", "Editor", SPFieldType.Text),
                new SPField("Created", "Created", SPFieldType.DateTime),
                new SPField("Modified", "Modified", SPFieldType.DateTime),
                new SPField("Done", "Done", SPFieldType.Boolean) { Id = DoneGuid },
                new SPField("Size", "Size", SPFieldType.Integer),
                new SPField("Owner", "Owner", SPFieldType.Lookup),
                new SPField("Helpers", "Helpers", SPFieldType.Lookup));
        }

        /// <summary>
        /// Takes names and values in alternating pairs; an odd count fails at namesAndValues[n +
        /// 1]. It returns the copy read back by ID rather than the added item, so the result
        /// carries the ID and UniqueId that Update assigned; the first item of a list gets ID 1.
        /// </summary>
        private static SPListItem Store(SPList list, params object[] namesAndValues)
        {
            SPListItem item = list.AddItem();
            for (int n = 0; n < namesAndValues.Length; n += 2)
                item[(string)namesAndValues[n]] = namesAndValues[n + 1];
            item.Update();
            return list.GetItemById(item.ID);
        }

        /// <summary>
        /// The value is fixed so that the tests can compare dates read back for equality.
        /// </summary>
        private static readonly DateTime created = new DateTime(2024, 3, 3, 14, 5, 0);

        [Fact]
        public void ItemReadsAStoredListItem()
        {
            SPList list = NewTaskList(Farm.NewWeb());
            // Author and Editor are stored as "id;#value" lookup strings, and the asserts below
            // expect Item to give only the text after ";#", for example "3;#Jane" gives "Jane".
            SPListItem stored = Store(list, "Title", "Plan", "Author", "3;#Jane", "Editor", "4;#Joe",
                "Created", created, "Modified", created.AddDays(1), "Done", "True");

            TaskItem task = new TaskItem(stored);

            Assert.Equal(stored.ID, task.ID);
            Assert.Equal(stored.UniqueId, task.UniqueId);
            // Update gave the item a new Guid, so a stored item never has the empty UniqueId that
            // a new, unsaved one has.
            Assert.NotEqual(Guid.Empty, task.UniqueId);
            Assert.Equal("Plan", task.Title);
            Assert.Equal("Jane", task.Author);
            Assert.Equal("Joe", task.Editor);
            Assert.Equal(created, task.Created);
            Assert.Equal(created.AddDays(1), task.Modified);
            Assert.True(task.Done);
        }

        [Fact]
        public void ItemOfANewListItemOrWithoutTheBaseFieldsKeepsDefaults()
        {
            SPWeb web = Farm.NewWeb();
            // fresh wraps an item that was never updated, so its ID is 0 and none of its fields
            // has a value. bare comes from a list whose content type holds only Title.
            TaskItem fresh = new TaskItem(NewTaskList(web).AddItem());
            TaskItem bare = new TaskItem(Store(Farm.AddList(web, "Lists/Bare", "Bare"), "Title", "Only"));

            Assert.Equal(0, fresh.ID);
            Assert.Null(fresh.Title);
            // Author is a field of this list but has no value, and reads as null; in the bare
            // list, which has no Author field at all, it reads as string.Empty instead.
            Assert.Null(fresh.Author);
            Assert.Equal(DateTime.MinValue, fresh.Created);
            // An item without a culture value falls back to the LCID of the thread's current
            // culture.
            Assert.Equal(CultureInfo.CurrentCulture.LCID, fresh.Culture);
            Assert.True(fresh.fieldsCol.ContainsField("Done"));

            Assert.Equal("Only", bare.Title);
            Assert.Equal(string.Empty, bare.Author);
            Assert.Equal(DateTime.MinValue, bare.Modified);
            // The bare list has no Done field, so Done keeps false.
            Assert.False(bare.Done);
        }

        [Fact]
        public void UrlAndAnchorsOpenTheListForm()
        {
            SPWeb sub = Farm.NewWeb();
            // Builds a site whose root web is at "/", so the web's Url ends in a slash. The web
            // application is never added to the farm, which Url does not need.
            SPWeb root = new Microsoft.SharePoint.Administration.SPWebApplication().Sites.Add("http://sp").AllWebs.Add("/");
            SPList subList = NewTaskList(sub), rootList = NewTaskList(root);
            TaskItem inSub = new TaskItem(Store(subList, "Title", "R&D <1>"));
            TaskItem inRoot = new TaskItem(Store(rootList, "Title", "x"));

            // ID=1 because the item is the first one stored in its list.
            string url = sub.Url + "/_layouts/15/listform.aspx?PageType=4&ListId=" + subList.ID + "&ID=1&RootFolder=*";
            Assert.Equal(url, inSub.Url);
            // The root web's Url already ends in "/", yet the form URL has a single slash before
            // _layouts.
            Assert.Equal("http://sp/_layouts/15/listform.aspx?PageType=4&ListId=" + rootList.ID + "&ID=1&RootFolder=*", inRoot.Url);
            // With no argument the anchor text is the Title, HTML-encoded: "R&D <1>" becomes
            // "R&amp;D &lt;1&gt;". The URL inside href and onclick is not encoded.
            Assert.EndsWith("'" + url + "');return (false);\">R&amp;D &lt;1&gt;</a>", inSub.anchorHtml());
            // Given markup is placed inside the anchor as it is, without encoding, and the dialog
            // opens at 900 by 600.
            Assert.Equal("<a href=\"" + url + "\" onclick=\"javascript:openInDialog(900, 600, true, true, false, '" + url + "');return (false);\"><b>Open</b></a>", inSub.anchorHtml("<b>Open</b>"));
        }

        [Fact]
        public void SafeReadsEachTypeAndDefaultsTheRest()
        {
            // Every value except Created is stored as a string, so each read below also tests
            // converting text to the requested type.
            SPListItem stored = Store(NewTaskList(Farm.NewWeb()), "Title", "Plan", "Done", "False", "Size", "42",
                "Created", created, "Owner", "3;#Jane", "Helpers", "1;#a;#2;#b");
            TaskItem task = new TaskItem(stored);

            Assert.Equal("Plan", task.Read<String>(stored, "Title"));
            Assert.False(task.Read<Boolean>(stored, "Done"));
            Assert.Equal(42, task.Read<Int32>(stored, "Size"));
            Assert.Equal(created, task.Read<DateTime>(stored, "Created"));
            SPFieldLookupValue owner = task.Read<SPFieldLookupValue>(stored, "Owner");
            Assert.Equal(3, owner.LookupId);
            Assert.Equal("Jane", owner.LookupValue);
            SPFieldLookupValueCollection helpers = task.Read<SPFieldLookupValueCollection>(stored, "Helpers");
            Assert.Equal(new[] { 1, 2 }, helpers.ConvertAll(h => h.LookupId));
            Assert.Equal("b", helpers[1].LookupValue);

            // Size holds "42", but it reads as a Double as 0.0, so a type that safe does not
            // convert gets its default value.
            Assert.Equal(0.0, task.Read<Double>(stored, "Size"));
            // A field missing from the list throws nothing: safe gives string.Empty for String and
            // 0 for Int32.
            Assert.Equal(string.Empty, task.Read<String>(stored, "Missing"));
            Assert.Equal(0, task.Read<Int32>(stored, "Missing"));
        }

        [Fact]
        public void ListUpdateWritesTheChangedPropertiesBack()
        {
            SPList list = NewTaskList(Farm.NewWeb());
            TaskItem task = new TaskItem(Store(list, "Title", "Plan", "Done", "False"));
            List<string> raised = new List<string>();
            task.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            task.Done = true;
            // Update can only write what the Done setter recorded through OnPropertyChanged before
            // this call.
            new Tasks(list).Update(task);

            Assert.True(task.PropertiesHaveChanged);
            Assert.Equal(new[] { "Done" }, raised);
            // The change is kept keyed by the field's Guid, with the bool turned into the string
            // "True".
            Assert.Equal(new DictionaryEntry(DoneGuid, "True"), task.AfterProperties[0]);
            // The stored value is the string "True" itself, because the in-memory list item keeps
            // values as they are given.
            Assert.Equal("True", list.GetItemById(task.ID)["Done"]);
            Assert.True(new TaskItem(list.GetItemById(task.ID)).Done);
        }

        [Fact]
        public void OlderListUpdateSavesTheLastChangeOfEachField()
        {
            SPList list = NewTaskList(Farm.NewWeb());
            OlderTask task = new OlderTask(Store(list, "Done", "False"));

            // Two changes to one field are recorded, and the stored value after Update is the
            // later one.
            task.ChangeDone(false);
            task.ChangeDone(true);
            new OlderTasks(list).Update(task);
            Assert.Equal("True", list.GetItemById(task.ID)["Done"]);

            // A change made after an earlier Update still replaces the value written by that
            // Update.
            task.ChangeDone(false);
            new OlderTasks(list).Update(task);
            Assert.Equal("False", list.GetItemById(task.ID)["Done"]);
        }

        [Fact]
        public void ListUpdateOfAnUnchangedItemWritesNothing()
        {
            SPList list = NewTaskList(Farm.NewWeb());
            TaskItem task = new TaskItem(Store(list, "Done", "False"));
            // Adds an entry to AfterProperties directly, without OnPropertyChanged. Update still
            // writes nothing, so a write needs a change that was raised, not just an entry in
            // AfterProperties.
            task.AfterProperties.Add(new DictionaryEntry(DoneGuid, "True"));

            new Tasks(list).Update(task);

            Assert.Equal("False", list.GetItemById(task.ID)["Done"]);
        }

        [Fact]
        public void HtmlStripsShortensAndEncodes()
        {
            string text = "<p>Alpha beta</p>\r\ngamma delta epsilon zeta eta theta";

            // Each tag becomes a space, which gives the leading space before Alpha. The closing
            // tag and the CR LF pair together leave two spaces between beta and gamma.
            Assert.Equal(" Alpha beta  gamma delta epsilon zeta eta theta", new HTML(text).stripTags());
            // With a limit of 40 the text is cut after "gamma" and ends in "...". With 100 it is
            // returned whole, with no ellipsis.
            Assert.Equal(" Alpha beta  gamma...", new HTML(text).stripTags(40));
            Assert.Equal(" Alpha beta  gamma delta epsilon zeta eta theta", new HTML(text).stripTags(100));
            // Null text with a limit gives just the ellipsis rather than failing.
            Assert.Equal("...", new HTML(null).stripTags(40));
            // HtmlEncode escapes <, > and &.
            Assert.Equal("&lt;b&gt;R&amp;D&lt;/b&gt;", new HTML("<b>R&D</b>").HtmlEncode());
        }
    }
}
