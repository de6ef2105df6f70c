// Stand-in of Workflow Foundation 3's runtime, for running this project's code here: activities keep
// their dependency property values, and a started workflow instance runs its activity's Execute at once
// (an exception from it comes out of Start, where WF3 would terminate the instance).
using System.Collections.Generic;

namespace System.Workflow.ComponentModel
{
    public sealed class DependencyProperty
    {
        private DependencyProperty(Type propertyType)
        {
            PropertyType = propertyType;
        }

        internal Type PropertyType { get; }

        /// <summary>
        /// Name and owner type are ignored here; WF3 records the property under them.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType) => new DependencyProperty(propertyType);
    }

    public enum ActivityExecutionStatus { Initialized, Executing, Canceling, Closed }

    public sealed class ActivityExecutionContext
    {
        internal ActivityExecutionContext() { }
    }

    public class Activity
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public string Name { get; set; }

        public ActivityExecutionStatus ExecutionStatus { get; internal set; }

        public object GetValue(DependencyProperty dependencyProperty)
        {
            if (values.TryGetValue(dependencyProperty, out object value))
                return value;
            // An unset value type reads as its default, as WF3 gives it.
            return dependencyProperty.PropertyType.IsValueType ? Activator.CreateInstance(dependencyProperty.PropertyType) : null;
        }

        public void SetValue(DependencyProperty dependencyProperty, object value) => values[dependencyProperty] = value;

        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) => ActivityExecutionStatus.Closed;
    }
}

namespace System.Workflow.ComponentModel.Compiler
{
    public enum ValidationOption { None, Optional, Required }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ValidationOptionAttribute : Attribute
    {
        public ValidationOptionAttribute(ValidationOption validationOption) { }
    }
}

namespace System.Workflow.Runtime
{
    using System.Workflow.ComponentModel;

    public class WorkflowRuntime
    {
        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues)
        {
            Activity activity = (Activity)Activator.CreateInstance(workflowType);
            foreach (KeyValuePair<string, object> argument in namedArgumentValues)
                workflowType.GetProperty(argument.Key).SetValue(activity, argument.Value);
            return new WorkflowInstance(activity);
        }
    }

    public sealed class WorkflowInstance
    {
        private readonly Activity activity;

        internal WorkflowInstance(Activity activity)
        {
            this.activity = activity;
        }

        public Activity GetWorkflowDefinition() => activity;

        public void Start() => activity.ExecutionStatus = activity.Execute(new ActivityExecutionContext());
    }
}
