/*
 * A SharePoint workflow activity that writes a set of field values into one existing list item and
 * then finishes at once. The workflow binds four dependency properties: the workflow context, the
 * list's GUID as text, the item's integer ID and a Hashtable of field names to values. Execute
 * reopens the context's site and web under elevated privileges, finds the list and item, copies
 * every Hashtable entry as text, saves the item and returns Closed.
 */
namespace Sydenor.Workflow.Activities
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Compiler;
    using System.Workflow.Runtime;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WorkflowActions;

    public partial class UpdateListItem : Activity
    {
        /// <summary>
        /// Each public property below reads and writes its value through one of these registrations
        /// via GetValue and SetValue, so the workflow runtime can bind and persist it.
        /// </summary>
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(Microsoft.SharePoint.WorkflowActions.WorkflowContext), typeof(Sydenor.Workflow.Activities.UpdateListItem));
        /// <summary>
        /// Stored as text but parsed with new Guid in Execute, so it must be in a GUID format or
        /// execution throws.
        /// </summary>
        public static DependencyProperty ListIdProperty = DependencyProperty.Register("ListId", typeof(System.String), typeof(Sydenor.Workflow.Activities.UpdateListItem));
        public static DependencyProperty ListItemProperty = DependencyProperty.Register("ListItem", typeof(System.Int32), typeof(Sydenor.Workflow.Activities.UpdateListItem));
        /// <summary>
        /// Keys are used as item field names and must all be strings, because the loop in Execute
        /// casts each key to string.
        /// </summary>
        public static DependencyProperty ItemPropertiesProperty = DependencyProperty.Register("ItemProperties", typeof(System.Collections.Hashtable), typeof(Sydenor.Workflow.Activities.UpdateListItem));

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Context")]
        [Browsable(true)]
        [ValidationOption(ValidationOption.Required)]
        public WorkflowContext __Context
        {
            get
            {
                return ((WorkflowContext)(base.GetValue(Sydenor.Workflow.Activities.UpdateListItem.__ContextProperty)));
            }
            set
            {
                base.SetValue(Sydenor.Workflow.Activities.UpdateListItem.__ContextProperty, value);
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("ListId")]
        [ValidationOption(ValidationOption.Required)]
        public string ListId
        {
            get
            {
                return ((string)(base.GetValue(Sydenor.Workflow.Activities.UpdateListItem.ListIdProperty)));
            }
            set
            {
                base.SetValue(Sydenor.Workflow.Activities.UpdateListItem.ListIdProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("ListItem")]
        [Browsable(true)]
        public int ListItem
        {
            get
            {
                return ((int)(base.GetValue(Sydenor.Workflow.Activities.UpdateListItem.ListItemProperty)));
            }
            set
            {
                base.SetValue(Sydenor.Workflow.Activities.UpdateListItem.ListItemProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Description("Item Properties")]
        public Hashtable ItemProperties
        {
            get
            {
                return ((Hashtable)(base.GetValue(Sydenor.Workflow.Activities.UpdateListItem.ItemPropertiesProperty)));
            }
            set
            {
                base.SetValue(Sydenor.Workflow.Activities.UpdateListItem.ItemPropertiesProperty, value);
            }
        }

        public UpdateListItem()
        {
            this.InitializeComponent();
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Objects reached through __Context belong to the calling user's context, so the site
            // and web are reopened from their IDs inside the elevated delegate.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The using blocks dispose the site and web opened here, even when a lookup below
                // throws.
                using (SPSite theSite = new SPSite(this.__Context.Web.Site.ID))
                {
                    using (SPWeb theWeb = theSite.AllWebs[this.__Context.Web.ID])
                    {
                        SPList theList = theWeb.Lists[new Guid(ListId)];

                        // Throws if no item with this ID exists in the list.
                        SPListItem item = theList.GetItemById(ListItem);

                        foreach (string key in ItemProperties.Keys)
                        {
                            // Each value is stored in its string form, so an int 5 becomes "5"; a
                            // null value makes ToString throw and no fields are saved.
                            item[key] = ItemProperties[key].ToString();
                        }
                        
                        // Without this call the field changes are never written to the list.
                        item.Update();
                    }
                }

            });

            // Exceptions from the delegate escape Execute, so the activity never reaches Closed in
            // that case.
            return ActivityExecutionStatus.Closed;
        }
    }
}
