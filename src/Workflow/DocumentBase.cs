namespace MIBERA.Workflow.DocumentBase
{
    using System;
    using System.Collections.Generic;
    using System.Workflow.Activities;

    public enum Category
    {
        General
    }

    /// <summary>The base of the generated workflows.</summary>
    public class SquentialWF : SequentialWorkflowActivity
    {
        public Category Category { get; set; }
    }

    /// <summary>A submitted form on its way through the approvers.</summary>
    public interface IDocument
    {
        /// <summary>The posted form's field values by field name.</summary>
        IDictionary<string, string> Fields { get; }

        /// <summary>The user name of whoever holds the document now.</summary>
        string Holder { get; set; }

        /// <summary>The hand-overs and actions, oldest first.</summary>
        IList<string> Trail { get; }
    }

    public class Document : IDocument
    {
        public Document(IDictionary<string, string> fields)
        {
            this.Fields = new Dictionary<string, string>(fields);
            this.Trail = new List<string>();
        }

        public IDictionary<string, string> Fields { get; private set; }

        public string Holder { get; set; }

        public IList<string> Trail { get; private set; }
    }

    /// <summary>The approvers' decisions, raised for the workflow instance named in the event arguments.</summary>
    [ExternalDataExchange]
    public interface IDocumentService
    {
        event EventHandler<ExternalDataEventArgs> RaiseApproveDocumentWorkflowEvent;

        event EventHandler<ExternalDataEventArgs> RaiseRejectDocumentWorkflowEvent;
    }

    public class DocumentService : IDocumentService
    {
        public event EventHandler<ExternalDataEventArgs> RaiseApproveDocumentWorkflowEvent;

        public event EventHandler<ExternalDataEventArgs> RaiseRejectDocumentWorkflowEvent;

        public void ApproveDocument(Guid instanceId)
        {
            this.RaiseApproveDocumentWorkflowEvent?.Invoke(null, new ExternalDataEventArgs(instanceId));
        }

        public void RejectDocument(Guid instanceId)
        {
            this.RaiseRejectDocumentWorkflowEvent?.Invoke(null, new ExternalDataEventArgs(instanceId));
        }
    }
}
