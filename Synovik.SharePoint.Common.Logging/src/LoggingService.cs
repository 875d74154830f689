/*
 * Writes SharePoint trace entries under a diagnostics area named after a site label and a web part
 * name, with Info, Warning and Error categories. ProvideAreas builds that area name into Product
 * by indexing the sites array with the Site enum, then joining it to the web part name. The
 * instance loggers look the area up by Product, which only ProvideAreas assigns, so Product stays
 * unset until ProvideAreas has run. The obsolete static members share one lazily created instance
 * and look up a fixed area name.
 */
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Collections.Generic;

namespace Synovik.SharePoint.Common.Logging
{
    public class LoggingService : SPDiagnosticsServiceBase
    {
        #region Fields

        public const string INFO = "Info";

        public const string WARNING = "Warning";

        public const string ERROR = "Error";
     

        private static LoggingService _current;

        /// <summary>
        /// Order must match the ErrorLevel enum, since LogMessage indexes this array by the enum's
        /// integer value: ErrorLevel.Warning is 1, which gives "Warning".
        /// </summary>
        private string[] ErrorLevels = new string[] { INFO, WARNING, ERROR };

        /// <summary>
        /// Order must match the Site enum, since ProvideAreas indexes this array by (int)SiteName:
        /// Site.json is 4, which gives "json".
        /// </summary>
        private string[] sites = new string[] { "starGr", "starTv", "layout", "controltv", "json", "starNews", "controlTv", "other3", "unknown" };
         
        private Site _siteName;

        private string _webPartName;

        private string _product;

        #endregion

        #region Constructors

        /// <summary>
        /// Used by Current; defaults to Site.starGr with an empty web part name.
        /// </summary>
        LoggingService() : base("Synovik Logging Service", SPFarm.Local)
        {
            SiteName = Site.starGr;
            WebPartName = string.Empty;
        }

        LoggingService(string loggerName) : base(loggerName, SPFarm.Local)
        {
            SiteName = Site.starGr;
            WebPartName = string.Empty;
        }

        public LoggingService(Site siteName, string webPartTypeName) : base("Synovik Logging Service", SPFarm.Local)
        {
            SiteName = siteName;
            WebPartName = webPartTypeName;
        }


        public LoggingService(Site siteName, string webPartTypeName, string hostName) : base("Synovik Logging Service", SPFarm.Local)
        {
            SiteName = siteName;
            WebPartName = webPartTypeName;
        }

        #endregion

        #region Properties

        Site SiteName { get { return _siteName; } set { _siteName = value; } }

        string WebPartName { get { return _webPartName; } set { _webPartName = value; } }

        string Product { get { return _product; } set { _product = value; } }

        #endregion

        #region Methods
         
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            // For example, Site.starNews with "NewsPart" gives "starNews.NewsPart"; an empty web
            // part name leaves a trailing dot.
            Product = string.Format("{0}.{1}", sites[(int)SiteName], WebPartName);

            List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>();

            List<SPDiagnosticsCategory> categories = new List<SPDiagnosticsCategory>();

            categories.Add(new SPDiagnosticsCategory(INFO, TraceSeverity.Verbose, EventSeverity.Information));

            categories.Add(new SPDiagnosticsCategory(WARNING, TraceSeverity.Verbose, EventSeverity.Warning));

            // Error traces at Unexpected and raises Error events, while Info and Warning trace
            // only at Verbose.
            categories.Add(new SPDiagnosticsCategory(ERROR, TraceSeverity.Unexpected, EventSeverity.Error));


            areas.Add(new SPDiagnosticsArea(Product, categories));

            return areas;
        }
         
        /// <summary>
        /// Equals the Product that the parameterless constructor yields: "starGr", a dot, and an
        /// empty web part name.
        /// </summary>
        private static string PRODUCT_DIAGNOSTIC_NAME = "starGr.";

        #region obsoleted methods

        [System.ObsoleteAttribute("Please use the ctr() instead of using the static methods",false)]
        public static LoggingService Current
        {
            get
            {
                // Created on first access and reused by every later call to the static methods.
                if (_current == null)
                    _current = new LoggingService();
                return _current;
            }
        }

        [System.ObsoleteAttribute("Please use public static void LogMessage(Site siteName, string categoryName, string message) instead",false)]
        public static void LogMessage(string categoryName, string message)
        {
            SPDiagnosticsCategory category = Current.Areas[PRODUCT_DIAGNOSTIC_NAME].Categories[categoryName];

            Current.WriteTrace(0, category, TraceSeverity.Verbose, message);
        }

        [System.ObsoleteAttribute("Please use public static void LogError(Site siteName, string categoryName, string message) instead", false)]
        public static void LogError(string message)
        {
            SPDiagnosticsCategory category = Current.Areas[PRODUCT_DIAGNOSTIC_NAME].Categories[ERROR];

            Current.WriteTrace(0, category, TraceSeverity.Unexpected, message);
        }

        #endregion

        public enum Site { starGr, starTv, layout, controltv, json, starNews, controlTv, other3, unknown };

        public enum ErrorLevel { Info, Warning, Error };

        public void LogMessage(ErrorLevel errorLevel, string message)
        {
            // Converts the enum to its category name through ErrorLevels, then looks that name up
            // inside this instance's own area.
            SPDiagnosticsCategory category = Areas[Product].Categories[ErrorLevels[(int)errorLevel]];

            WriteTrace(0, category, TraceSeverity.Verbose, message);
        }

        public void LogErr(string message)
        {
            // Uses the same category and severity as the static LogError, but writes under this
            // instance's area.
            SPDiagnosticsCategory category = Areas[Product].Categories[ERROR];

            WriteTrace(0, category, TraceSeverity.Unexpected, message);
        }

        #endregion
    }
}
