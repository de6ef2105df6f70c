// Does the hosts' part for trying the parts here: lays out an in-memory farm on the stand-in and runs
// the workflow action through the stand-in WF3 runtime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Workflow.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WorkflowActions;
using Sydenor.Workflow.Activities;

namespace Sydenor.Example
{
    public static class Program
    {
        private const string Usage = "usage: update-item [--list-id ID] FIELD=VALUE...";

        public static int Main(string[] args)
        {
            try
            {
                switch (args.FirstOrDefault())
                {
                    case "update-item":
                        UpdateItem(args.Skip(1).ToList());
                        return 0;
                }
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
            }
            Console.Error.WriteLine(Usage);
            return 2;
        }

        private static void UpdateItem(List<string> args)
        {
            SPWeb web = SPWebService.ContentService.WebApplications.Add().Sites.Add().AllWebs.Add("http://localhost/");
            SPList list = web.Lists[web.Lists.Add("Tasks")];
            SPListItem item = list.AddItem();
            item["Title"] = "Review the budget";
            item["Status"] = "Not Started";
            item["Priority"] = "(2) Normal";
            item.Update();

            string listId = list.ID.ToString();
            int at = args.IndexOf("--list-id");
            if (at >= 0 && at + 1 < args.Count)
            {
                listId = args[at + 1];
                args.RemoveRange(at, 2);
            }
            Hashtable properties = new Hashtable();
            foreach (string pair in args)
            {
                int equals = pair.IndexOf('=');
                if (equals < 1)
                    throw new ArgumentException("not FIELD=VALUE: " + pair);
                properties[pair.Substring(0, equals)] = pair.Substring(equals + 1);
            }
            string[] fields = new[] { "Title", "Status", "Priority" }.Union(properties.Keys.Cast<string>()).ToArray();

            Console.WriteLine($"List \"{list.Title}\" {list.ID}, item {item.ID}, before:");
            PrintItem(list.GetItemById(item.ID), fields);
            WorkflowInstance instance = new WorkflowRuntime().CreateWorkflow(typeof(UpdateListItem), new Dictionary<string, object>
            {
                { "__Context", new WorkflowContext { Web = web } },
                { "ListId", listId },
                { "ListItem", item.ID },
                { "ItemProperties", properties },
            });
            instance.Start();
            Console.WriteLine($"UpdateListItem with ListId {listId} returned {instance.GetWorkflowDefinition().ExecutionStatus}; after:");
            PrintItem(list.GetItemById(item.ID), fields);
        }

        private static void PrintItem(SPListItem item, IEnumerable<string> fields)
        {
            foreach (string field in fields)
                Console.WriteLine($"  {field} = {item[field] ?? "(empty)"}");
        }
    }
}
