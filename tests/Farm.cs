using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

// The stand-in's local farm is shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenneVan.Tests
{
    /// <summary>Puts webs and lists together in the SharePoint stand-in's local farm.</summary>
    internal static class Farm
    {
        /// <summary>The root web of a new site collection "http://sp/sites/&lt;name&gt;".</summary>
        public static SPWeb NewWeb()
        {
            SPWebApplication app = new SPWebApplication();
            SPFarm.Local.Services.GetValue<SPWebService>("").WebApplications.Add(app);
            string name = Guid.NewGuid().ToString("N");
            return app.Sites.Add("http://sp/sites/" + name).AllWebs.Add("/sites/" + name);
        }

        /// <summary>A list with one content type holding Title and the given fields.</summary>
        public static SPList AddList(SPWeb web, string url, string contentType, params SPField[] fields)
        {
            SPList list = web.Lists.Add(url.Substring(url.LastIndexOf('/') + 1), url);
            SPContentType ct = new SPContentType(contentType);
            ct.Fields.Add(new SPField("Title", "Title", SPFieldType.Text));
            ct.Fields.AddRange(fields);
            list.ContentTypes.Add(ct);
            return list;
        }
    }
}
