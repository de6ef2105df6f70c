/*
 * Feature receiver that ties the warm-up job to the central administration web application.
 * Activating it there deletes any existing warm-up job, registers a new one that runs every 15
 * minutes and makes sure the address property exists. Activating it on any other web application
 * removes the feature again and fails with an error. Deactivating it deletes the job and the
 * property. Jobs are matched by both the shared name and the WarmUpJobDefinition type.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using System.Globalization;
using Sydenor.SharePoint.WarmUp.Feature;

namespace Sydenor.SharePoint.WarmUp
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("933c1c36-6b35-439f-bd02-cee40860962a")]
    public class WarmUpEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApplication = properties.Feature.Parent as SPWebApplication;
            if (webApplication.IsAdministrationWebApplication)
            {
                // Removing before installing keeps a reactivation from adding a second job with
                // the same name.
                RemoveJobDefinition(webApplication);
                InstallJobDefinition(webApplication);
                AddProperty(webApplication);
            }
            else
            {
                Guid featureId = properties.Feature.DefinitionId;
                // The feature is force-removed and the change saved before throwing, so the
                // feature is not left active on this web application.
                webApplication.Features.Remove(featureId, true);
                webApplication.Update();
                throw new SPException(String.Format(CultureInfo.InvariantCulture, "You can activate the feature with ID {0} on the Central Administration Web Application only!", featureId));
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApplication = properties.Feature.Parent as SPWebApplication;
            RemoveJobDefinition(webApplication);
            RemoveProperty(webApplication);
        }

        private void InstallJobDefinition(SPWebApplication webApplication)
        {
            WarmUpJobDefinition job = new WarmUpJobDefinition(WarmUpInfo.JobDefinitionName, webApplication, SPJobLockType.None);
            SPMinuteSchedule schedule = new SPMinuteSchedule();
            // Interval 15 with a 0 to 59 second window: the job runs every 15 minutes and may
            // start at any second within its minute.
            schedule.Interval = 15;
            schedule.BeginSecond = 0;
            schedule.EndSecond = 59;
            job.Schedule = schedule;
            webApplication.JobDefinitions.Add(job);
        }

        private void RemoveJobDefinition(SPWebApplication webApplication)
        {
            foreach (SPJobDefinition job in webApplication.JobDefinitions)
            {
                // Name and type must both match, so another job that happens to share the name is
                // left in place.
                if (job.Name == WarmUpInfo.JobDefinitionName &&
                    job is WarmUpJobDefinition)
                {
                    job.Delete();
                }
            }
        }

        private void AddProperty(SPWebApplication webApplication)
        {
            // An existing value is kept, so addresses already saved are not cleared.
            if (!webApplication.Properties.ContainsKey(WarmUpInfo.AdditionalUrlPropertyName))
            {
                webApplication.Properties.Add(WarmUpInfo.AdditionalUrlPropertyName, string.Empty);
                webApplication.Update();
            }
        }

        private void RemoveProperty(SPWebApplication webApplication)
        {
            // Update is called only when a key was actually removed.
            if (webApplication.Properties.ContainsKey(WarmUpInfo.AdditionalUrlPropertyName))
            {
                webApplication.Properties.Remove(WarmUpInfo.AdditionalUrlPropertyName);
                webApplication.Update();
            }
        }
    }
}
