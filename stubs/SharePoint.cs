// Stand-in of SharePoint 2010's server object model: an in-memory farm, for running this project's
// code here. It holds what the project, its example and its tests call, and the few members that lay
// out a farm (web applications, site collections, webs, lists and items).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public abstract class SPBaseCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();

        // Enumerates a copy, so an item may be deleted while its collection is walked.
        public IEnumerator<T> GetEnumerator() => new List<T>(Items).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal T Added(T item)
        {
            Items.Add(item);
            return item;
        }
    }

    public static class SPSecurity
    {
        /// <summary>
        /// Runs the delegate as it is, under the caller's identity; SharePoint runs it with the
        /// application pool account's rights.
        /// </summary>
        public static void RunWithElevatedPrivileges(Action secureCode) => secureCode();
    }

    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    public class SPContext
    {
        /// <summary>
        /// Always an instance here, while SharePoint's SPContext.Current is null outside a request.
        /// </summary>
        public static SPContext Current { get; } = new SPContext();

        // Central Administration's site, laid out on first use when the farm has none.
        public SPSite Site
        {
            get
            {
                SPWebApplicationCollection applications = SPWebService.AdministrationService.WebApplications;
                SPWebApplication administration = applications.FirstOrDefault() ?? applications.Add();
                return administration.Sites.FirstOrDefault() ?? administration.Sites.Add();
            }
        }
    }

    public class SPSite : IDisposable
    {
        internal SPSite(SPWebApplication webApplication)
        {
            ID = Guid.NewGuid();
            WebApplication = webApplication;
            AllWebs = new SPWebCollection(this);
        }

        // Opens a site collection of the farm by its id.
        public SPSite(Guid id)
            : this(SPWebService.ContentService.WebApplications.Concat(SPWebService.AdministrationService.WebApplications)
                .SelectMany(application => application.Sites).First(site => site.ID == id)) { }

        private SPSite(SPSite site)
        {
            ID = site.ID;
            WebApplication = site.WebApplication;
            AllWebs = site.AllWebs;
        }

        public Guid ID { get; }

        public SPWebApplication WebApplication { get; }

        public SPWebCollection AllWebs { get; }

        /// <summary>
        /// Does nothing here; SharePoint's Dispose releases the site's unmanaged resources.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWebCollection : SPBaseCollection<SPWeb>
    {
        private readonly SPSite site;

        internal SPWebCollection(SPSite site)
        {
            this.site = site;
        }

        public SPWeb this[Guid id] => Items.Find(web => web.ID == id);

        public SPWeb Add(string url) => Added(new SPWeb(site, url));
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(SPSite site, string url)
        {
            Site = site;
            Url = url;
        }

        public Guid ID { get; } = Guid.NewGuid();

        public string Url { get; }

        public SPSite Site { get; }

        public SPListCollection Lists { get; } = new SPListCollection();

        /// <summary>
        /// Does nothing here; SharePoint's Dispose releases the web's unmanaged resources.
        /// </summary>
        public void Dispose() { }
    }

    public class SPListCollection : SPBaseCollection<SPList>
    {
        public SPList this[Guid id] => Items.Find(list => list.ID == id);

        public Guid Add(string title) => Added(new SPList(title)).ID;
    }

    public class SPList
    {
        // Each item's fields as last saved, by item id.
        internal readonly Dictionary<int, Hashtable> Saved = new Dictionary<int, Hashtable>();
        private int lastId;

        internal SPList(string title)
        {
            Title = title;
        }

        public Guid ID { get; } = Guid.NewGuid();

        public string Title { get; }

        public SPListItem AddItem() => new SPListItem(this, ++lastId, new Hashtable());

        public SPListItem GetItemById(int id)
        {
            if (!Saved.ContainsKey(id))
                throw new ArgumentException("Item does not exist.");
            return new SPListItem(this, id, new Hashtable(Saved[id]));
        }
    }

    public class SPListItem
    {
        private readonly SPList list;
        private readonly Hashtable fields;

        internal SPListItem(SPList list, int id, Hashtable fields)
        {
            this.list = list;
            ID = id;
            this.fields = fields;
        }

        public int ID { get; }

        /// <summary>
        /// Any field name is read and written here; SharePoint throws ArgumentException for a name
        /// the list has no field for.
        /// </summary>
        public object this[string fieldName]
        {
            get => fields[fieldName];
            set => fields[fieldName] = value;
        }

        public void Update() => list.Saved[ID] = new Hashtable(fields);
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    public class SPFeature
    {
        internal SPFeature(object parent, Guid definitionId)
        {
            Parent = parent;
            DefinitionId = definitionId;
        }

        public object Parent { get; }

        public Guid DefinitionId { get; }
    }

    public class SPFeatureCollection : SPBaseCollection<SPFeature>
    {
        private readonly object parent;

        internal SPFeatureCollection(object parent)
        {
            this.parent = parent;
        }

        public SPFeature this[Guid featureId] => Items.Find(feature => feature.DefinitionId == featureId);

        public SPFeature Add(Guid featureId) => Added(new SPFeature(parent, featureId));

        /// <summary>
        /// The force argument is ignored here; in SharePoint, true forces the deactivation through
        /// errors.
        /// </summary>
        public void Remove(Guid featureId, bool force) => Items.Remove(this[featureId]);
    }

    public class SPLongOperation : IDisposable
    {
        public SPLongOperation(Page page) { }

        public void Begin() { }

        // The stand-in shows no progress page: it only redirects the response.
        public void End(string url, SPRedirectFlags flags, HttpContext context, string queryString) => context.Response.Redirect(url, false);

        public void Dispose() { }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPWebService
    {
        private SPWebService()
        {
            WebApplications = new SPWebApplicationCollection(this);
        }

        public static SPWebService ContentService { get; } = new SPWebService();

        public static SPWebService AdministrationService { get; } = new SPWebService();

        public SPWebApplicationCollection WebApplications { get; }
    }

    public class SPWebApplicationCollection : SPBaseCollection<SPWebApplication>
    {
        private readonly SPWebService service;

        internal SPWebApplicationCollection(SPWebService service)
        {
            this.service = service;
        }

        // Null for an id it lacks.
        public SPWebApplication this[Guid id] => Items.Find(application => application.Id == id);

        public SPWebApplication Add() => Added(new SPWebApplication(service == SPWebService.AdministrationService));
    }

    public class SPWebApplication
    {
        internal SPWebApplication(bool isAdministrationWebApplication)
        {
            IsAdministrationWebApplication = isAdministrationWebApplication;
            Features = new SPFeatureCollection(this);
            Sites = new SPSiteCollection(this);
        }

        public Guid Id { get; } = Guid.NewGuid();

        public bool IsAdministrationWebApplication { get; }

        public Hashtable Properties { get; } = new Hashtable();

        public SPJobDefinitionCollection JobDefinitions { get; } = new SPJobDefinitionCollection();

        public SPFeatureCollection Features { get; }

        public SPSiteCollection Sites { get; }

        // The farm lives in memory, so there is nothing more to save.
        public void Update() { }
    }

    public class SPSiteCollection : SPBaseCollection<SPSite>
    {
        private readonly SPWebApplication webApplication;

        internal SPSiteCollection(SPWebApplication webApplication)
        {
            this.webApplication = webApplication;
        }

        public SPSite Add() => Added(new SPSite(webApplication));
    }

    public class SPJobDefinitionCollection : SPBaseCollection<SPJobDefinition>
    {
        public void Add(SPJobDefinition job) => Items.Add(job);
    }

    public enum SPJobLockType { None, ContentDatabase, Job }

    public class SPServer { }

    public abstract class SPSchedule { }

    public class SPMinuteSchedule : SPSchedule
    {
        public int Interval { get; set; }

        public int BeginSecond { get; set; }

        public int EndSecond { get; set; }
    }

    public class SPJobDefinition
    {
        public SPJobDefinition() { }

        /// <summary>
        /// The server argument is ignored and the job gets no server; SharePoint ties the job to
        /// the given server.
        /// </summary>
        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            WebApplication = webApplication;
            LockType = lockType;
        }

        public string Name { get; }

        public SPWebApplication WebApplication { get; }

        public SPJobLockType LockType { get; }

        public SPSchedule Schedule { get; set; }

        public virtual string DisplayName => Name;

        public virtual string Description => string.Empty;

        public virtual void Execute(Guid targetInstanceId) { }

        public void Delete() => WebApplication.JobDefinitions.Items.Remove(this);
    }
}

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags { Static = 1, DoNotEncodeUrl = 2 }
}

namespace Microsoft.SharePoint.WebControls
{
    public class InputFormTextBox : System.Web.UI.WebControls.TextBox { }
}

namespace Microsoft.SharePoint.ApplicationPages
{
    // Central Administration's pages check the user's rights; the stand-in lets every user in.
    public class OperationsPage : System.Web.UI.Page { }
}

namespace Microsoft.SharePoint.WorkflowActions
{
    public class WorkflowContext
    {
        public SPWeb Web { get; set; }
    }
}
