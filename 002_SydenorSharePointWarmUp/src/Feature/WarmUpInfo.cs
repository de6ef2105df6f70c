/*
 * Supplies the timer job name and the web application property key that the page, receiver and job
 * share.
 */
namespace Sydenor.SharePoint.WarmUp.Feature
{
    public class WarmUpInfo
    {
        public static string JobDefinitionName
        {
            get { return "SharePoint 2010 WarmUp"; }
        }

        public static string AdditionalUrlPropertyName
        {
            get { return "Sydenor.SharePoint.WarmUp.AdditionalURL"; }
        }
    }
}
