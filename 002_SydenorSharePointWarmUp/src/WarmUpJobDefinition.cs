/*
 * Timer job that warms sites by sending requests in the background. Each run visits the job's own
 * web application through the administration service and then every content web application. For
 * each one it starts a thread that walks all site collections and webs and requests every web URL.
 * It then requests each tab-separated address stored in the job's web application property. Every
 * request runs on its own thread with the process's default credentials, exceptions are caught and
 * ignored, and Execute returns before the requests finish.
 */
using System;
using System.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Security.Principal;
using System.Threading;
using System.Security;
using System.Net;
using Sydenor.SharePoint.WarmUp.Feature;

namespace Sydenor.SharePoint.WarmUp
{
    public class WarmUpJobDefinition : SPJobDefinition
    {
        #region Job Definition
        /// <summary>
        /// SharePoint needs a parameterless constructor to rebuild persisted job definitions.
        /// </summary>
        public WarmUpJobDefinition()
            : base()
        {
        }

        /// <summary>
        /// The null server argument binds the job to the web application rather than to one server.
        /// </summary>
        public WarmUpJobDefinition(string jobName, SPWebApplication webApplication, SPJobLockType targetType)
            : base(jobName, webApplication, null, targetType)
        {
        }

        public override string DisplayName
        {
            get { return WarmUpInfo.JobDefinitionName; }
        }

        public override string Description
        {
            get { return "Keep SharePoint sites and additionals URL awake."; }
        }

        public override void Execute(Guid targetInstanceId)
        {
            SPWebService webService = SPWebService.ContentService;
            // The job is attached to the central administration application, which the content
            // service does not hold, so it is looked up in the administration service first.
            AwakeWebApplication(SPWebService.AdministrationService, this.WebApplication.Id);
            foreach (SPWebApplication webApplication in webService.WebApplications)
            {
                AwakeWebApplication(webService, webApplication.Id);
            }
            if (this.WebApplication.Properties.ContainsKey(WarmUpInfo.AdditionalUrlPropertyName))
            {
                string URLList = this.WebApplication.Properties[WarmUpInfo.AdditionalUrlPropertyName] as string;
                // A list that holds only whitespace, including the empty value set by the page and
                // the receiver, skips the split.
                if (URLList.Trim().Length > 0)
                {
                    // Example: "a\t\tb" splits into "a", "" and "b"; the empty middle part fails
                    // the trim check and is skipped.
                    foreach (string URL in URLList.Split('\t'))
                    {
                        if (URL.Trim().Length > 0)
                            AwakeURL(URL);
                    }
                }
            }
        }

        private void AwakeWebApplication(SPWebService webService, Guid webApplicationId)
        {
            // The web application id is passed as the thread parameter and looked up inside the
            // thread; each SPWeb and SPSite is disposed once its URL has been handed to AwakeURL.
            Thread awakeThread = new Thread(delegate(object param)
            {
                foreach (SPSite site in webService.WebApplications[(Guid)param].Sites)
                {
                    foreach (SPWeb web in site.AllWebs)
                    {
                        AwakeURL(web.Url);
                        web.Dispose();
                    }
                    site.Dispose();
                }
            });
            awakeThread.Start(webApplicationId);
        }

        private void AwakeURL(string url)
        {
            try
            {
                Thread awakeURLThread = new Thread(delegate(object param)
                {
                    try
                    {
                        // A string that is not a valid absolute URI throws here, and the catch
                        // below ignores it.
                        Uri uri = new Uri((string)param);
                        Debug.WriteLine(string.Format("Request on {0}", uri));
                        WebClient client = new WebClient();
                        client.Credentials = CredentialCache.DefaultCredentials;
                        // The download is started asynchronously and its response is never read.
                        client.DownloadStringAsync(uri);
                    }
                    catch (Exception) { }
                });
                awakeURLThread.Start(url);
            }
            catch (Exception) { }
        }
        #endregion
    }
}
