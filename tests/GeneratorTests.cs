/*
 * Tests the class generator on lists built in the in-memory farm. Collect and CollectOf pick
 * fields of a content type into a ClassIngredients, and Generate runs buildClassCode over a whole
 * class list, passing that list so that lookups can find the other collected classes. The tests
 * then check fragments of the generated C# text. ProjectsAndTasks refills the static projects and
 * tasks fields that later steps of the same test read, so a test calls it first. Further tests
 * cover read-only output, a second content type on one list, field kinds, taxonomy usings, and
 * saving to and reopening from JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using SharePoint.RenneVan;
using Xunit;

namespace RenneVan.Tests
{
    public class GeneratorTests
    {
        /// <summary>Generate_Click's calls over the selected classes, one text per class.</summary>
        private static List<string> Generate(List<ClassIngredients> classList, bool isReadOnly)
        {
            List<string> alreadyPrinted = new List<string>();
            List<string> output = new List<string>();
            foreach (ClassIngredients ci in classList)
            {
                // isFirst is true only for the first class of each list class name. A later
                // content type of the same list gets false, and its output leaves out the list
                // definition. Reading listClassName here also settles the content type class's
                // name, which may then get a suffix such as Tasks_0.
                bool isFirst = !alreadyPrinted.Contains(ci.listClassName);
                if (isFirst)
                    alreadyPrinted.Add(ci.listClassName);
                // The whole classList goes to every call, so a lookup can find the generated class
                // of any collected list, whatever its position.
                output.Add(ci.buildClassCode(classList, isReadOnly, isFirst));
            }
            return output;
        }

        /// <summary>buttonAddToList_Click's class: the chosen fields of a content type, as SPField_Extended.</summary>
        private static ClassIngredients Collect(SPList list, string className, params string[] fieldTitles)
        {
            // Uses the list's first content type, which in lists built by Farm.AddList is its only
            // one.
            return CollectOf(list, list.ContentTypes[0].Name, className, fieldTitles);
        }

        private static ClassIngredients CollectOf(SPList list, string contentTypeName, string className, params string[] fieldTitles)
        {
            ContentType ct = new ContentType(list.ContentTypes[contentTypeName]);
            // Fields are kept in the content type's order, not the order of fieldTitles, and a
            // title that matches no field is skipped without error.
            List<SPField_Extended> fields = ct.Fields.Where(f => fieldTitles.Contains(f.Title)).Select(f => new SPField_Extended(f)).ToList();
            return new ClassIngredients(list, fields, className, ct, "Acme.Data");
        }

        /// <summary>
        /// Shared between steps of one test. Farm.cs turns off parallel test runs, so no two tests
        /// overwrite these at the same time.
        /// </summary>
        private static SPList projects, tasks;

        /// <summary>Lists "Lists/Project" (class Project) and "Lists/Tasks" (class Tasks, with a lookup to Project).</summary>
        private static List<ClassIngredients> ProjectsAndTasks()
        {
            SPWeb web = Farm.NewWeb();
            projects = Farm.AddList(web, "Lists/Project", "Project", new SPField("Budget", "Budget", SPFieldType.Integer));
            // Both Project and Due are indexed, so each gets a getBy query method. Budget is not
            // indexed, and gets none.
            tasks = Farm.AddList(web, "Lists/Tasks", "Tasks",
                new SPFieldLookup("Project", "Project", projects) { Indexed = true },
                new SPField("Due", "Due", SPFieldType.DateTime) { Indexed = true });
            // Project comes first, so code[0] is Project's output and code[1] is Tasks'.
            return new List<ClassIngredients> { Collect(projects, "Project", "Title", "Budget"), Collect(tasks, "Tasks", "Title", "Project", "Due") };
        }

        [Fact]
        public void GenerateWritesListAndContentTypeClasses()
        {
            List<ClassIngredients> classList = ProjectsAndTasks();
            List<string> code = Generate(classList, false);

            // The list Project gets the class name Projects, so it does not clash with its content
            // type class Project. The URL gets a leading slash.
            Assert.Contains("public partial class Projects", code[0]);
            Assert.Contains("public static readonly String URL = \"/Lists/Project\";", code[0]);
            Assert.Contains("public Projects (SPWeb web)", code[0]);
            Assert.Contains("public Project getById(int id)", code[0]);
            Assert.Contains("public ListOfProject getByIds(SPFieldLookupValueCollection lookups)", code[0]);
            Assert.Contains("public partial class Project : RenneVan.Common.Item, INotifyPropertyChanged", code[0]);
            // Title is declared with "new", since the base Item already has a Title; the double
            // space is part of the generated text.
            Assert.Contains("public  new static readonly String Title = \"Title\";", code[0]);
            // Fields[1] is Budget, because Farm.AddList puts Title first.
            Assert.Contains("public static readonly Guid Budget_Guid = new Guid(\"" + projects.ContentTypes[0].Fields[1].Id + "\");", code[0]);
            Assert.Contains("public Int32 Budget", code[0]);
            // Each field read is wrapped in its own empty try/catch, so a failed read leaves the
            // default value.
            Assert.Contains("try{_Budget = safe<Int32>(i, Fields.Budget);}catch{}", code[0]);
            Assert.Contains("public class ListOfProject:List<Project>", code[0]);
            // The list and the content type are both named Tasks. The list keeps Tasks and the
            // content type class becomes Tasks_0.
            Assert.Contains("public partial class Tasks_0 : RenneVan.Common.Item", code[1]);
            // buildOtherMembers uses the same renamed class.
            Assert.Contains("public partial class Tasks_0", classList[1].buildOtherMembers());
        }

        [Fact]
        public void ListClassNameNeverClashesWithTheContentTypeClass()
        {
            SPWeb web = Farm.NewWeb();
            ClassIngredients project = Collect(Farm.AddList(web, "Lists/Project", "Project"), "Project");
            ClassIngredients tasks = Collect(Farm.AddList(web, "Lists/Tasks", "Tasks"), "Tasks");
            ClassIngredients issue = Collect(Farm.AddList(web, "Lists/Open Issues", "Issue"), "Issue");

            Assert.Equal("Projects", project.listClassName);
            Assert.Equal("Project", project.contentTypeName);
            Assert.Equal("Tasks", tasks.listClassName);
            Assert.Equal("Tasks_0", tasks.contentTypeName);
            Assert.Equal("OpenIssues", issue.listClassName);
            Assert.Equal("Issue", issue.contentTypeName);
        }

        [Fact]
        public void LookupsToCollectedListsUseTheirGeneratedClasses()
        {
            List<ClassIngredients> classList = ProjectsAndTasks();
            // Owners is not in classList, so lookups to it cannot use a generated class.
            SPList owners = Farm.AddList(projects.ParentWeb, "Lists/Owners", "Owner");
            tasks.ContentTypes[0].Fields.Add(new SPFieldLookup("Related", "Related", projects) { AllowMultipleValues = true });
            tasks.ContentTypes[0].Fields.Add(new SPFieldLookup("Owner", "Owner", owners) { Indexed = true });
            // For Manager, "UserInfo" is no Guid: TryParse gives Guid.Empty, which matches no
            // collected list, so cSharpType gives SPFieldLookupValue.
            tasks.ContentTypes[0].Fields.Add(new SPFieldLookup("Manager", "Manager", owners) { LookupList = "UserInfo" });
            // Related is a multi-value lookup to projects, which is collected, so it becomes
            // ListOfProject, read with getByIds.
            classList[1] = Collect(tasks, "Tasks", "Title", "Project", "Due", "Related", "Owner", "Manager");
            List<string> code = Generate(classList, false);

            // Project is looked up by Tasks, Tasks by nobody.
            Assert.Contains("response = String.Format(\"{0};#{1}\",this.ID,this.Title);", code[0]);
            Assert.DoesNotContain("this.ID,this.Title", code[1]);

            // A lookup to a collected list becomes a Project_ property of the generated class,
            // read by getById on the lookup's LookupId.
            Assert.Contains("public Project Project_", code[1]);
            Assert.Contains("try{_Project_ = (new Projects(i.Web)).getById(safe<SPFieldLookupValue>(i,Fields.Project).LookupId);", code[1]);
            Assert.Contains("public ListOfProject Related", code[1]);
            Assert.Contains("try{_Related = (new Projects(i.Web)).getByIds(safe<SPFieldLookupValueCollection>(i,Fields.Related));", code[1]);
            // Owner's list is not collected, so Owner keeps the raw lookup value.
            Assert.Contains("public SPFieldLookupValue Owner", code[1]);
            Assert.Contains("try{_Owner = safe<SPFieldLookupValue>(i, Fields.Owner);}catch{}", code[1]);
            Assert.Contains("public SPFieldLookupValue Manager", code[1]);
            Assert.Contains("try{_Manager = safe<SPFieldLookupValue>(i, Fields.Manager);}catch{}", code[1]);

            // One query method per indexed field.
            Assert.Contains("public ListOfTasks_0 getByProject(Project filterValue)", code[1]);
            // A lookup to a collected class filters by the looked-up item's ID with
            // LookupId='True', as filterValue.ID shows below.
            Assert.Contains("<FieldRef Name='Project' LookupId='True' /><Value Type='Lookup'>{0}</Value>", code[1]);
            Assert.Contains("filterValue.ID);", code[1]);
            Assert.Contains("public ListOfTasks_0 getByOwner(SPFieldLookupValue filterValue)", code[1]);
            Assert.Contains("filterValue.LookupId);", code[1]);
            Assert.Contains("public ListOfTasks_0 getByDue(DateTime filterValue)", code[1]);
            // A DateTime filter value is formatted as a UTC-style ISO string for the query.
            Assert.Contains("filterValue.ToString(\"yyyy-MM-ddTHH:mm:ssZ\"));", code[1]);
            Assert.DoesNotContain("getByBudget", code[0]);
        }

        [Fact]
        public void SecondContentTypeOfAListHasSuffixedMethodsAndNoListDefinition()
        {
            List<ClassIngredients> classList = ProjectsAndTasks();
            // The Milestone content type reuses Title and Due from the Tasks content type, and
            // goes onto the same list, so both give the list class name Tasks.
            SPContentType milestone = new SPContentType("Milestone");
            milestone.Fields.Add(tasks.ContentTypes[0].Fields[0]);
            milestone.Fields.Add(tasks.ContentTypes[0].Fields.First(f => f.Title == "Due"));
            tasks.ContentTypes.Add(milestone);
            // As the third class, Milestone gets isFirst false in Generate, because Tasks was
            // already printed.
            classList.Add(CollectOf(tasks, "Milestone", "Milestone", "Title", "Due"));
            List<string> code = Generate(classList, false);

            Assert.Contains("public partial class Tasks", code[2]);
            // The repeat of the partial Tasks class leaves out the URL and the constructor, which
            // the first Tasks class already declares.
            Assert.DoesNotContain("public static readonly String URL", code[2]);
            Assert.DoesNotContain("public Tasks (SPWeb web)", code[2]);
            // Every per-type member gets the content type's name, so it does not clash with the
            // methods of the first content type.
            Assert.Contains("public Milestone getMilestoneById(int id)", code[2]);
            Assert.Contains("public ListOfMilestone getMilestoneByIds(", code[2]);
            Assert.Contains("public ListOfMilestone convertMilestone(", code[2]);
            Assert.Contains("i = getMilestoneById(item.ID);", code[2]);
            Assert.Contains("public Milestone CreateMilestone()", code[2]);
            Assert.Contains("public ListOfMilestone getMilestoneByDue(DateTime filterValue)", code[2]);
            Assert.Contains("oList = convertMilestone(listItems, oList);", code[2]);
        }

        [Fact]
        public void ReadOnlyClassesHaveNoSettersAndNoWrites()
        {
            List<ClassIngredients> classList = ProjectsAndTasks();
            string writable = Generate(classList, false)[0];
            // The same class list is built twice, once writable and once read-only, for
            // comparison.
            string readOnly = Generate(classList, true)[0];

            Assert.Contains("public partial class Project : RenneVan.Common.Item", readOnly);
            Assert.DoesNotContain("INotifyPropertyChanged", readOnly);
            // Read-only properties are auto-properties with a private setter, assigned directly,
            // with no backing field.
            Assert.Contains("public Int32 Budget { get; private set; }", readOnly);
            Assert.Contains("try{Budget = safe<Int32>(i, Fields.Budget);}catch{}", readOnly);
            string readOnlyTask = Generate(classList, true)[1];
            Assert.Contains("public Project Project_ { get; private set; }", readOnlyTask);
            // A lookup to a collected class is also set directly in read-only code.
            Assert.Contains("try{Project_ = (new Projects(i.Web)).getById(", readOnlyTask);
            Assert.DoesNotContain("Update(", readOnly);
            Assert.DoesNotContain("Delete(", readOnly);
            Assert.DoesNotContain("Create(", readOnly);
            Assert.DoesNotContain("OnPropertyChanged", readOnly);

            // A writable setter raises OnPropertyChanged only when the value differs, passing the
            // field's Guid constant.
            Assert.Contains("set { if (value != _Budget) { _Budget = value; OnPropertyChanged(\"Budget\", Fields.Budget_Guid, value); } }", writable);
            Assert.Contains("protected override void OnPropertyChanged(", writable);
        }

        [Fact]
        public void TaxonomyUsingOnlyWhenATaxonomyFieldIsSelected()
        {
            // A multi-value taxonomy field has TypeAsString "TaxonomyFieldTypeMulti", which
            // cSharpType turns into TaxonomyFieldValueCollection.
            SPList news = Farm.AddList(Farm.NewWeb(), "Lists/News", "Article", new TaxonomyField("Topics", "Topics", true));
            // With Topics left out, the taxonomy using is written commented out.
            string without = Collect(news, "Article", "Title").buildClassCode(new List<ClassIngredients>(), false, true);
            ClassIngredients with = Collect(news, "Article", "Title", "Topics");
            string code = with.buildClassCode(new List<ClassIngredients> { with }, false, true);

            Assert.Contains("// using Microsoft.SharePoint.Taxonomy;", without);
            Assert.DoesNotContain("// using Microsoft.SharePoint.Taxonomy;", code);
            Assert.Contains("using Microsoft.SharePoint.Taxonomy;", code);
            Assert.Contains("public TaxonomyFieldValueCollection Topics", code);
            Assert.Contains("_Topics = safe<TaxonomyFieldValueCollection>(i, Fields.Topics);", code);

            // A lookup to News found in an earlier class still lets Topics be seen.
            ClassIngredients comments = Collect(Farm.AddList(news.ParentWeb, "Lists/Comments", "Comment",
                new SPFieldLookup("Article", "Article", news)), "Comment", "Article");
            // Comments comes before with and has a lookup to News. Topics is still seen, and
            // News's class gets the ID and Title text because a collected class looks it up.
            string looked = with.buildClassCode(new List<ClassIngredients> { comments, with }, false, true);
            Assert.Contains("this.ID,this.Title", looked);
            Assert.DoesNotContain("// using Microsoft.SharePoint.Taxonomy;", looked);
        }

        [Fact]
        public void PropertiesAreTypedAndReadByTheirFieldKind()
        {
            SPList list = Farm.AddList(Farm.NewWeb(), "Lists/Kinds", "Kinds",
                new SPField("Notes", "Notes", SPFieldType.Note),
                new SPField("Done", "Done", SPFieldType.Boolean),
                new SPField("Count", "Count", SPFieldType.Counter),
                new SPField("Status", "Status", SPFieldType.Choice),
                new SPField("Tags", "Tags", SPFieldType.MultiChoice),
                new SPField("Total", "Total", SPFieldType.Calculated),
                new SPField("Body", "Body", SPFieldType.Invalid) { TypeAsString = "HTML" });
            ClassIngredients kinds = Collect(list, "Kind", "Notes", "Done", "Count", "Status", "Tags", "Total", "Body");
            // Read-only output, so the asserts below look for assignments to the properties, not
            // to backing fields.
            string code = kinds.buildClassCode(new List<ClassIngredients> { kinds }, true, true);

            Assert.Contains("public String Notes {", code);
            Assert.Contains("Notes = safe<String>(i, Fields.Notes);", code);
            Assert.Contains("Done = safe<Boolean>(i, Fields.Done);", code);
            Assert.Contains("Count = safe<Int32>(i, Fields.Count);", code);
            // The Choice type text already ends in a space, so a second space comes before the
            // property name.
            Assert.Contains("public String /* SPFieldChoice */  Status {", code);
            Assert.Contains("Status = safe<String /* SPFieldChoice */ >(i, Fields.Status);", code);
            Assert.Contains("Tags = safe<String /* SPFieldMultiChoice */ >(i, Fields.Tags);", code);
            Assert.Contains("public String Total {", code);
            Assert.Contains("Total = safe<String>(i, Fields.Total);", code);
            Assert.Contains("public HTML Body {", code);
            // An HTML property is built from the field read as a String.
            Assert.Contains("Body = new HTML(safe<String>(i, Fields.Body));", code);
        }

        private static string WithoutTimestamp(string code)
        {
            // Each output has a time of generation that differs between runs. Since '.' stops at a
            // line break, this removes only that line's rest, and the outputs can then be
            // compared.
            return Regex.Replace(code, "generated on .*", "");
        }

        [Fact]
        public void SaveAndOpenRebuildTheSameClasses()
        {
            List<ClassIngredients> classList = ProjectsAndTasks();
            List<string> before = Generate(classList, false);

            // Save_Click, then Open_Click on the saved text.
            string saved = new JavaScriptSerializer().Serialize(classList.Select(c => new JsonClassIngredients(c)).ToList());
            List<ClassIngredients> opened = new JavaScriptSerializer().Deserialize<List<JsonClassIngredients>>(saved).Select(j => j.getInner()).ToList();

            Assert.Contains("\"site\":\"" + projects.ParentWeb.Site.Url + "\"", saved);
            Assert.Contains("\"web\":\"" + projects.ParentWebUrl + "\"", saved);
            Assert.Contains("\"listURL\":\"Lists/Tasks\"", saved);
            // The selected fields are saved by Title, in the content type's order.
            Assert.Contains("\"selectedFields_\":[\"Title\",\"Project\",\"Due\"]", saved);
            // The name saved is the content type's own, Tasks, not the class name Tasks_0.
            Assert.Contains("\"originalContentTypeName\":\"Tasks\"", saved);
            Assert.Equal(tasks.ID, opened[1].list.ID);
            // The reopened classes must produce the same code, line for line, except for the time
            // of generation.
            Assert.Equal(before.Select(WithoutTimestamp), Generate(opened, false).Select(WithoutTimestamp));
        }

        [Fact]
        public void OpenFailsForAnEntryWhoseListIsGone()
        {
            List<ClassIngredients> classList = ProjectsAndTasks();
            string saved = new JavaScriptSerializer().Serialize(classList.Select(c => new JsonClassIngredients(c)).ToList());
            // The tasks list is removed after saving, so only its entry has no list left to open.
            projects.ParentWeb.Lists.Remove(tasks);
            List<JsonClassIngredients> entries = new JavaScriptSerializer().Deserialize<List<JsonClassIngredients>>(saved);

            Assert.Equal(projects.ID, entries[0].getInner().list.ID);
            // Any exception type is accepted from the entry whose list is gone, and the other
            // entry still opens.
            Assert.ThrowsAny<Exception>(() => entries[1].getInner());
        }
    }
}
