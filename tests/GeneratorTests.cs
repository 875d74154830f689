using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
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
                bool isFirst = !alreadyPrinted.Contains(ci.listClassName);
                if (isFirst)
                    alreadyPrinted.Add(ci.listClassName);
                output.Add(ci.buildClassCode(classList, isReadOnly, isFirst));
            }
            return output;
        }

        private static ClassIngredients Collect(SPList list, string className, params string[] fieldTitles)
        {
            ContentType ct = new ContentType(list.ContentTypes[0]);
            List<SPField_Extended> fields = ct.Fields.Where(f => fieldTitles.Contains(f.Title)).Select(f => new SPField_Extended(f)).ToList();
            return new ClassIngredients(list, fields, className, ct, "Acme.Data");
        }

        private static SPList projects, tasks;

        /// <summary>Lists "Lists/Project" (class Project) and "Lists/Tasks" (class Tasks, with a lookup to Project).</summary>
        private static List<ClassIngredients> ProjectsAndTasks()
        {
            SPWeb web = Farm.NewWeb();
            projects = Farm.AddList(web, "Lists/Project", "Project", new SPField("Budget", "Budget", SPFieldType.Integer));
            tasks = Farm.AddList(web, "Lists/Tasks", "Tasks",
                new SPFieldLookup("Project", "Project", projects) { Indexed = true },
                new SPField("Due", "Due", SPFieldType.DateTime) { Indexed = true });
            return new List<ClassIngredients> { Collect(projects, "Project", "Title", "Budget"), Collect(tasks, "Tasks", "Title", "Project", "Due") };
        }

        [Fact]
        public void GenerateWritesListAndContentTypeClasses()
        {
            List<ClassIngredients> classList = ProjectsAndTasks();
            List<string> code = Generate(classList, false);

            Assert.Contains("public partial class Projects", code[0]);
            Assert.Contains("public static readonly String URL = \"/Lists/Project\";", code[0]);
            Assert.Contains("public Projects (SPWeb web)", code[0]);
            Assert.Contains("public partial class Project : RenneVan.Common.Item, INotifyPropertyChanged", code[0]);
            Assert.Contains("public Int32 Budget", code[0]);
            Assert.Contains("try{_Budget = safe<Int32>(i, Fields.Budget);}catch{}", code[0]);
            Assert.Contains("public Project Update(Project i)", code[0]);
            Assert.Contains("public partial class Tasks_0 : RenneVan.Common.Item", code[1]);
            Assert.Contains("public DateTime Due", code[1]);
            Assert.Contains("namespace Acme.Data", classList[1].buildOtherMembers());
        }
    }
}
