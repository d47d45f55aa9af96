namespace MIBERA.Workflow.Activities
{
    using System;
    using System.Collections.Generic;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;
    using MIBERA.Workflow.DocumentBase;

    public enum ParameterType
    {
        String
    }

    /// <summary>A form field that ImportPageActivity copies into the workflow property of the same name.</summary>
    public class Parameter
    {
        public string Name { get; set; }

        public ParameterType Type { get; set; }

        /// <summary>The value taken when the submitted form lacks the field.</summary>
        public string Value { get; set; }
    }

    /// <summary>Copies the submitted form's fields into the workflow properties named by DynamicProperties.</summary>
    public class ImportPageActivity : Activity
    {
        public string ActionButton { get; set; }

        public string FilePath { get; set; }

        public List<Parameter> DynamicProperties { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            IDocument document = (IDocument)WorkflowProperty.Get(this, "Document");
            foreach (Parameter parameter in this.DynamicProperties)
            {
                string value;
                WorkflowProperty.Set(this, parameter.Name, document.Fields.TryGetValue(parameter.Name, out value) ? value : parameter.Value);
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>Hands the workflow's document to the workflow's initiator.</summary>
    public class InitiatorActivity : Activity
    {
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            string initiator = (string)WorkflowProperty.Get(this, "Initiator");
            WorkflowProperty.HandTo(this, initiator, initiator);
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>Hands the workflow's document to one approver.</summary>
    public class EmployeeActivity : Activity
    {
        public string EmployeeName { get; set; }

        public string UserName { get; set; }

        public string UserEmail { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            WorkflowProperty.HandTo(this, this.UserName, this.UserName + ", " + this.EmployeeName + " <" + this.UserEmail + ">");
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>
    /// Waits for an approver's decision and records ActionTitle, by the document's holder, on
    /// Document, or on the workflow's Document while Document is null.
    /// </summary>
    public abstract class DocumentActionActivity : HandleExternalEventActivity
    {
        public string ActionTitle { get; set; }

        public IDocument Document { get; set; }

        protected override void OnInvoked(EventArgs e)
        {
            IDocument document = this.Document ?? (IDocument)WorkflowProperty.Get(this, "Document");
            document.Trail.Add(this.ActionTitle + " by " + document.Holder);
        }
    }

    public class ApproveDocumentActivity : DocumentActionActivity
    {
    }

    public class RejectDocumentActivity : DocumentActionActivity
    {
    }

    /// <summary>Reaches the root workflow's properties through their registered names.</summary>
    internal static class WorkflowProperty
    {
        public static object Get(Activity activity, string name)
        {
            Activity root = Root(activity);
            return root.GetValue(DependencyProperty.FromName(name, root.GetType()));
        }

        public static void Set(Activity activity, string name, object value)
        {
            Activity root = Root(activity);
            root.SetValue(DependencyProperty.FromName(name, root.GetType()), value);
        }

        /// <summary>Makes userName the holder of the workflow's document, noting who in its trail.</summary>
        public static void HandTo(Activity activity, string userName, string who)
        {
            IDocument document = (IDocument)Get(activity, "Document");
            document.Holder = userName;
            document.Trail.Add("handed to " + who);
        }

        private static Activity Root(Activity activity)
        {
            while (activity.Parent != null)
            {
                activity = activity.Parent;
            }
            return activity;
        }
    }
}
