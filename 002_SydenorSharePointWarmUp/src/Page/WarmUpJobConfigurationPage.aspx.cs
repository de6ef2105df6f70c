/*
 * Page that edits the extra warm-up addresses, which are kept as one property of the current
 * site's web application. On first load it shows the stored tab-separated list with one address
 * per line, or creates the property empty when it is missing. The button turns the lines back into
 * tabs, saves the property and redirects to the monitoring page, all inside a long-operation
 * wrapper.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.ApplicationPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Sydenor.SharePoint.WarmUp.Feature;

namespace Sydenor.SharePoint.WarmUp.Page
{
    public class WarmUpJobConfigurationPage : OperationsPage
    {
        protected InputFormTextBox AdditionalUrl;
        protected System.Web.UI.WebControls.Button BtnSetAdditionalUrl;

        protected override void OnLoad(EventArgs e)
        {
            // Runs only on the first request, so a postback does not overwrite the user's edits
            // with the stored value before the click handler reads them.
            if (!Page.IsPostBack)
            {
                if (SPContext.Current.Site.WebApplication.Properties.ContainsKey(WarmUpInfo.AdditionalUrlPropertyName))
                {
                    // Stored tabs become newlines, so "a\tb" shows as the two lines a and b.
                    AdditionalUrl.Text = (SPContext.Current.Site.WebApplication.Properties[WarmUpInfo.AdditionalUrlPropertyName] as string).Replace('\t', '\n');
                }
                else
                {
                    SPContext.Current.Site.WebApplication.Properties.Add(WarmUpInfo.AdditionalUrlPropertyName, string.Empty);
                    // Update persists the new key; without it the added entry exists only in this
                    // in-memory object.
                    SPContext.Current.Site.WebApplication.Update();
                }
            }
        }

        protected void BtnSetAdditionalUrl_Click(object sender, EventArgs e)
        {
            using (SPLongOperation operation = new SPLongOperation(this))
            {
                operation.Begin();
                // The text box holds an address a line; the job expects addresses separated by tabs.
                SPContext.Current.Site.WebApplication.Properties[WarmUpInfo.AdditionalUrlPropertyName] = AdditionalUrl.Text.Replace("\r", string.Empty).Replace('\n', '\t');
                SPContext.Current.Site.WebApplication.Update();
                // Ends the long operation by redirecting to the monitoring page, with the flags
                // leaving that URL as written.
                operation.End("/monitoring.aspx", SPRedirectFlags.Static | SPRedirectFlags.DoNotEncodeUrl, Context, null);
            }
        }
    }
}
