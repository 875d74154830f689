// Stand-in for the SharePoint server object model (a host program that no registry serves):
// an in-memory farm of sites, webs, lists and content types, with only the members this
// project calls. Tests put a farm together through the public constructors and Add methods.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        public string Url { get; private set; }
        public SPWebCollection AllWebs { get; private set; }

        internal SPSite(string url, SPWebCollection webs)
        {
            Url = url.TrimEnd('/');
            AllWebs = webs ?? new SPWebCollection(this);
        }

        /// <summary>Finds the site of the local farm with this URL.</summary>
        public SPSite(string requestUrl)
        {
            SPSite found = SPFarm.Local.Services.GetValue<SPWebService>("").WebApplications
                .SelectMany(a => a.Sites)
                .FirstOrDefault(s => SameUrl(s.Url, requestUrl));
            if (found == null)
                throw new FileNotFoundException("No site at " + requestUrl);
            Url = found.Url;
            AllWebs = found.AllWebs;
        }

        public SPWeb OpenWeb(string serverRelativeUrl)
        {
            // This stub returns the stored SPWeb itself, so every opening of a URL shares one
            // object. SharePoint's OpenWeb returns a new SPWeb on each call.
            SPWeb web = AllWebs.FirstOrDefault(w => SameUrl(w.ServerRelativeUrl, serverRelativeUrl));
            if (web == null)
                throw new FileNotFoundException("No web at " + serverRelativeUrl);
            return web;
        }

        internal static bool SameUrl(string a, string b)
        {
            return string.Equals((a ?? "").TrimEnd('/'), (b ?? "").TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Dispose does nothing in this stub, here and on SPWeb, while SharePoint's SPSite and
        /// SPWeb release the unmanaged resources they hold.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWebCollection : List<SPWeb>
    {
        private readonly SPSite site;
        internal SPWebCollection(SPSite _site) { site = _site; }

        public SPWeb Add(string serverRelativeUrl)
        {
            SPWeb web = new SPWeb(site, serverRelativeUrl);
            Add(web);
            return web;
        }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(SPSite site, string serverRelativeUrl)
        {
            Site = site;
            ServerRelativeUrl = serverRelativeUrl;
            Lists = new SPListCollection(this);
        }

        public SPSite Site { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        public string Url { get { return new Uri(Site.Url).GetLeftPart(UriPartial.Authority) + ServerRelativeUrl; } }
        public SPListCollection Lists { get; private set; }

        public SPList GetList(string serverRelativeListUrl)
        {
            SPList list = Lists.FirstOrDefault(l => SPSite.SameUrl(ServerRelativeUrl.TrimEnd('/') + "/" + l.RootFolder.Url, serverRelativeListUrl));
            if (list == null)
                throw new FileNotFoundException("No list at " + serverRelativeListUrl);
            return list;
        }

        public void Dispose() { }
    }

    public class SPListCollection : List<SPList>
    {
        private readonly SPWeb web;
        internal SPListCollection(SPWeb _web) { web = _web; }

        /// <summary>Adds a list whose root folder has this web-relative URL, e.g. "Lists/Tasks".</summary>
        public SPList Add(string title, string url)
        {
            SPList list = new SPList(web, title, url);
            Add(list);
            return list;
        }
    }

    public class SPFolder
    {
        public SPFolder(string url) { Url = url; }
        public string Url { get; private set; }
        public string Name { get { return Url.Substring(Url.LastIndexOf('/') + 1); } }
        public override string ToString() { return Url; }
    }

    public class SPContentType
    {
        public SPContentType(string name)
        {
            Name = name;
            Fields = new SPFieldCollection();
        }

        public string Name { get; private set; }
        public SPFieldCollection Fields { get; private set; }
    }

    public class SPContentTypeCollection : List<SPContentType>
    {
        public SPContentType this[string name] { get { return this.FirstOrDefault(c => c.Name == name); } }
    }
}
