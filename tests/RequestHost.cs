/*
 * Drives one MyWorkflow instance end to end for tests. The constructor wires a DocumentService
 * into a fresh WorkflowRuntime, starts an instance fed with the initiator and form, and records
 * how it ended. Approve and Reject raise decisions through that service, addressed by the same
 * instance id. Outputs or Terminated then show the result.
 */
namespace MIBERA.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Workflow.Activities;
    using System.Workflow.Runtime;
    using MIBERA.Workflow.DocumentBase;

    /// <summary>Joins MyWorkflow as its host does: a runtime whose ExternalDataExchangeService holds a DocumentService.</summary>
    internal sealed class RequestHost : IDisposable
    {
        private readonly WorkflowRuntime runtime = new WorkflowRuntime();
        private readonly DocumentService service = new DocumentService();
        /// <summary>
        /// One id serves as both the instance id and the WFInstanceID argument, so service calls
        /// reach this instance.
        /// </summary>
        private readonly Guid instanceId = Guid.NewGuid();

        public RequestHost(string initiator, Dictionary<string, string> form)
        {
            ExternalDataExchangeService exchange = new ExternalDataExchangeService();
            this.runtime.AddService(exchange);
            // The exchange must already be registered with the runtime before the DocumentService
            // is added to it.
            exchange.AddService(this.service);
            // Handlers attach before the runtime starts, so no completion or termination is
            // missed.
            this.runtime.WorkflowCompleted += (sender, e) => this.Outputs = e.OutputParameters;
            this.runtime.WorkflowTerminated += (sender, e) => this.Terminated = true;
            this.runtime.StartRuntime();
            this.Document = new Document(form);
            Dictionary<string, object> arguments = new Dictionary<string, object>
            {
                { "Initiator", initiator },
                { "Document", this.Document },
                { "WFInstanceID", this.instanceId },
            };
            this.runtime.CreateWorkflow(typeof(MyWorkflow), arguments, this.instanceId).Start();
        }

        public Document Document { get; private set; }

        /// <summary>The workflow's properties once it completed; null before.</summary>
        public Dictionary<string, object> Outputs { get; private set; }

        public bool Terminated { get; private set; }

        public static RequestHost Submit(string choice)
        {
            // Sets only a single form field, and the chosen value goes in unchanged.
            return new RequestHost("alice", new Dictionary<string, string> { { "wfRadioButtonList16411Value", choice } });
        }

        public void Approve()
        {
            this.service.ApproveDocument(this.instanceId);
        }

        public void Reject()
        {
            this.service.RejectDocument(this.instanceId);
        }

        public void Dispose()
        {
            this.runtime.Dispose();
        }
    }
}
