// Stand-in for the SharePoint server object model (a host program that no registry serves):
// the local farm with its web applications and site collections, and the diagnostics
// service base, whose traces go to System.Diagnostics.Trace.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        private static readonly SPFarm local = new SPFarm();

        private SPFarm()
        {
            Services = new SPServiceCollection();
            Services.Add(new SPWebService(""));
        }

        public static SPFarm Local { get { return local; } }
        public SPServiceCollection Services { get; private set; }
    }

    public class SPService
    {
        public SPService(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class SPServiceCollection : List<SPService>
    {
        public T GetValue<T>(string name) where T : SPService
        {
            return this.OfType<T>().FirstOrDefault(s => s.Name == name);
        }
    }

    public class SPWebService : SPService
    {
        public SPWebService(string name) : base(name) { WebApplications = new List<SPWebApplication>(); }
        public List<SPWebApplication> WebApplications { get; private set; }
    }

    public class SPWebApplication
    {
        public SPWebApplication() { Sites = new SPSiteCollection(); }
        public SPSiteCollection Sites { get; private set; }
    }

    public class SPSiteCollection : List<SPSite>
    {
        /// <summary>Creates a site collection at this URL.</summary>
        public SPSite Add(string siteUrl)
        {
            SPSite site = new SPSite(siteUrl, null);
            Add(site);
            return site;
        }
    }

    public enum TraceSeverity { Unexpected, Verbose }

    public enum EventSeverity { Error, Warning, Information }

    public class SPDiagnosticsCategory
    {
        /// <summary>
        /// This stub ignores traceDefault and eventDefault, while SharePoint's
        /// SPDiagnosticsCategory keeps them as the category's default trace and event severities.
        /// </summary>
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public SPDiagnosticsArea Area { get; internal set; }
    }

    public class SPDiagnosticsArea
    {
        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
        {
            Name = name;
            Categories = new SPDiagnosticsCollection<SPDiagnosticsCategory>(categories, c => c.Name);
            foreach (SPDiagnosticsCategory c in Categories)
                c.Area = this;
        }

        public string Name { get; private set; }
        public SPDiagnosticsCollection<SPDiagnosticsCategory> Categories { get; private set; }
    }

    /// <summary>Areas or categories, found by name.</summary>
    public class SPDiagnosticsCollection<T> : List<T>
    {
        private readonly System.Func<T, string> name;

        internal SPDiagnosticsCollection(IEnumerable<T> items, System.Func<T, string> _name) : base(items)
        {
            name = _name;
        }

        public T this[string key] { get { return this.FirstOrDefault(i => name(i) == key); } }
    }

    public class SPDiagnosticsServiceBase
    {
        private SPDiagnosticsCollection<SPDiagnosticsArea> areas;

        public SPDiagnosticsServiceBase(string name, SPFarm farm) { }

        /// <summary>Asked of ProvideAreas on first use, after the subclass is constructed.</summary>
        public SPDiagnosticsCollection<SPDiagnosticsArea> Areas
        {
            get { return areas ?? (areas = new SPDiagnosticsCollection<SPDiagnosticsArea>(ProvideAreas(), a => a.Name)); }
        }

        protected virtual IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            return new SPDiagnosticsArea[0];
        }

        /// <summary>
        /// This stub writes a tab-separated line to System.Diagnostics.Trace, while SharePoint's
        /// WriteTrace writes to the ULS trace log.
        /// </summary>
        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output)
        {
            string area = category.Area == null ? string.Empty : category.Area.Name;
            Trace.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}", area, category.Name, severity, output));
        }
    }
}
