// Does the hosts' part for trying the parts here, on an in-memory farm of the stand-in: runs the
// workflow action through the stand-in WF3 runtime, or the warm-up feature and its timer job.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Workflow.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WorkflowActions;
using Sydenor.SharePoint.WarmUp;
using Sydenor.SharePoint.WarmUp.Feature;
using Sydenor.Workflow.Activities;

namespace Sydenor.Example
{
    public static class Program
    {
        /// <summary>
        /// Returns exit code 2 after printing usage, otherwise 0. warm-up needs at least one more
        /// argument, so "warm-up" alone prints usage, while "update-item" alone runs with the
        /// defaults.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "update-item")
                UpdateItem(args.Skip(1));
            else if (args.Length > 1 && args[0] == "warm-up")
                WarmUp(args.Skip(1).ToList());
            else
            {
                Console.Error.WriteLine("usage: update-item [LIST-ID] FIELD=VALUE...\n"
                    + "       warm-up CENTRAL-ADMINISTRATION-WEB-URL [WEB-URL...] [-- EXTRA-ADDRESS...]");
                return 2;
            }
            return 0;
        }

        private static void UpdateItem(IEnumerable<string> args)
        {
            // Builds a fresh content web application, site collection and web in the in-memory
            // farm, holding the Tasks list that the action is pointed at.
            SPWeb web = SPWebService.ContentService.WebApplications.Add().Sites.Add().AllWebs.Add("http://localhost/");
            SPList list = web.Lists[web.Lists.Add("Tasks")];
            SPListItem item = list.AddItem();
            item["Title"] = "Review the budget";
            item["Status"] = "Not Started";
            // GetItemById below reads only saved items, so without Update it would throw
            // ArgumentException.
            item.Update();

            // An argument without '=' replaces the list id, and the last such argument wins. For
            // update-item Tasks Status=Done, listId becomes "Tasks" and Status maps to "Done".
            string listId = list.ID.ToString();
            Hashtable properties = new Hashtable();
            foreach (string arg in args)
            {
                // Splitting at most once keeps any later '=' in the value: "Note=a=b" gives key
                // Note and value "a=b". A repeated key keeps its last value.
                string[] pair = arg.Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                    properties[pair[0]] = pair[1];
                else
                    listId = arg;
            }
            // Union drops repeats, so Status=Done Score=7 prints Title, Status, Score.
            string[] fields = new[] { "Title", "Status" }.Union(properties.Keys.Cast<string>()).ToArray();

            Console.WriteLine($"List \"{list.Title}\" {list.ID}, item {item.ID}, before:");
            PrintItem(list.GetItemById(item.ID), fields);
            // The runtime used here sets each entry on the activity by reflection, so every key
            // must name a public property of UpdateListItem.
            WorkflowInstance instance = new WorkflowRuntime().CreateWorkflow(typeof(UpdateListItem), new Dictionary<string, object>
            {
                { "__Context", new WorkflowContext { Web = web } },
                { "ListId", listId },
                { "ListItem", item.ID },
                { "ItemProperties", properties },
            });
            // With this runtime, an exception from the activity comes out of Start. It is
            // reported, and the item is printed either way.
            try
            {
                instance.Start();
                Console.WriteLine($"UpdateListItem with ListId {listId} returned {instance.GetWorkflowDefinition().ExecutionStatus}; after:");
            }
            catch (Exception e)
            {
                Console.WriteLine($"UpdateListItem with ListId {listId} failed ({e.GetType().Name}: {e.Message}); after:");
            }
            PrintItem(list.GetItemById(item.ID), fields);
        }

        private static void PrintItem(SPListItem item, IEnumerable<string> fields)
        {
            foreach (string field in fields)
                Console.WriteLine($"  {field} = {item[field]}");
        }

        /// <summary>
        /// args[0] is the Central Administration web URL. Arguments up to "--" become content webs,
        /// and those after it become extra addresses. For ca a b -- x, dashes is 3, the webs are a
        /// and b, and the extra address is x.
        /// </summary>
        private static void WarmUp(List<string> args)
        {
            int dashes = args.IndexOf("--");
            SPWebApplication administration = SPWebService.AdministrationService.WebApplications.Add();
            administration.Sites.Add().AllWebs.Add(args[0]);
            SPWebApplication content = SPWebService.ContentService.WebApplications.Add();
            SPSite site = content.Sites.Add();
            foreach (string url in args.Take(dashes < 0 ? args.Count : dashes).Skip(1))
                site.AllWebs.Add(url);
            // The job tells each request on the debug output.
            Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));

            // One id is used on both web applications, so Features[featureId] finds the feature on
            // each.
            Guid featureId = Guid.NewGuid();
            WarmUpEventReceiver receiver = new WarmUpEventReceiver();
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = administration.Features.Add(featureId) });
            Console.WriteLine("Activated on Central Administration:");
            PrintWarmUp(administration);

            // The extra addresses are stored tab-separated; with no "--", or nothing after it, the
            // value is an empty string.
            administration.Properties[WarmUpInfo.AdditionalUrlPropertyName] = dashes < 0 ? string.Empty : string.Join("\t", args.Skip(dashes + 1));
            Console.WriteLine("Running the job with the extra addresses stored:");
            // Single throws InvalidOperationException unless Central Administration holds exactly
            // one job definition.
            administration.JobDefinitions.Single().Execute(Guid.NewGuid());
            Thread.Sleep(5000);

            // Only SPException is caught; if activation succeeds here, nothing is printed for this
            // step.
            try
            {
                receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = content.Features.Add(featureId) });
            }
            catch (SPException e)
            {
                Console.WriteLine($"Activation on a content web application: {e.Message} Still active there: {content.Features[featureId] != null}");
            }

            receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Feature = administration.Features[featureId] });
            Console.WriteLine("Deactivated:");
            PrintWarmUp(administration);
        }

        private static void PrintWarmUp(SPWebApplication administration)
        {
            Console.WriteLine($"  {administration.JobDefinitions.Count()} job definition(s)");
            foreach (SPJobDefinition job in administration.JobDefinitions)
            {
                // The cast throws InvalidCastException for a job whose schedule is another
                // SPSchedule type.
                SPMinuteSchedule schedule = (SPMinuteSchedule)job.Schedule;
                Console.WriteLine($"  \"{job.Name}\" ({job.GetType().Name}), lock type {job.LockType}, "
                    + $"every {schedule.Interval} minutes, seconds {schedule.BeginSecond}-{schedule.EndSecond}");
            }
            // A missing property prints "(none)"; an empty string prints as blank.
            Console.WriteLine($"  extra addresses property: {administration.Properties[WarmUpInfo.AdditionalUrlPropertyName] ?? "(none)"}");
        }
    }
}
