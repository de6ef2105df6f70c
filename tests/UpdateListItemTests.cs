/*
 * Runs the UpdateListItem action through WorkflowRuntime against a Tasks item saved with Title and
 * Status, then checks what the list holds afterwards. xUnit builds the item afresh for each test,
 * in a new content web application.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WorkflowActions;
using Sydenor.Workflow.Activities;
using Xunit;

namespace Sydenor.Tests
{
    public class UpdateListItemTests
    {
        private readonly SPWeb web = SPWebService.ContentService.WebApplications.Add().Sites.Add().AllWebs.Add("http://localhost/");
        private readonly SPList list;
        private readonly int itemId;

        public UpdateListItemTests()
        {
            list = web.Lists[web.Lists.Add("Tasks")];
            SPListItem item = list.AddItem();
            item["Title"] = "Review";
            item["Status"] = "Not Started";
            item.Update();
            itemId = item.ID;
        }

        // Runs the action as the workflow host does.
        private ActivityExecutionStatus Run(string listId, Hashtable itemProperties)
        {
            // With the runtime used here, Start returns after the activity's Execute, and an
            // exception from Execute propagates out of Run.
            WorkflowInstance instance = new WorkflowRuntime().CreateWorkflow(typeof(UpdateListItem), new Dictionary<string, object>
            {
                { "__Context", new WorkflowContext { Web = web } },
                { "ListId", listId },
                { "ListItem", itemId },
                { "ItemProperties", itemProperties },
            });
            instance.Start();
            return instance.GetWorkflowDefinition().ExecutionStatus;
        }

        [Fact]
        public void SavesTheGivenFieldsAsTextAndKeepsTheOthers()
        {
            // Score is given as the integer 7 and is expected back as the string "7"; Title, which
            // is not given, keeps its value.
            Assert.Equal(ActivityExecutionStatus.Closed, Run(list.ID.ToString(), new Hashtable { { "Status", "Approved" }, { "Score", 7 } }));

            SPListItem saved = list.GetItemById(itemId);
            Assert.Equal("Review", saved["Title"]);
            Assert.Equal("Approved", saved["Status"]);
            Assert.Equal("7", saved["Score"]);
        }

        [Fact]
        public void ListIdThatIsNotAGuidFailsTheActionAndChangesNothing()
        {
            // "Tasks" is a list title, not a Guid, so the test expects a FormatException and the
            // item's saved Status left unchanged.
            Assert.Throws<FormatException>(() => Run("Tasks", new Hashtable { { "Status", "Approved" } }));

            Assert.Equal("Not Started", list.GetItemById(itemId)["Status"]);
        }
    }
}
