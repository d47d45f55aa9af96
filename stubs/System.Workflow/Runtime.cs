// Stand-in for the .NET Framework's Windows Workflow Foundation 3 (System.Workflow.Runtime),
// which no package registry serves. It holds only the members that this project calls and runs
// each workflow in process on the caller's thread, with no threads, timers or persistence.
namespace System.Workflow.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;

    public class WorkflowRuntime : IDisposable
    {
        private readonly Dictionary<Guid, WorkflowInstance> running = new Dictionary<Guid, WorkflowInstance>();

        public event EventHandler<WorkflowCompletedEventArgs> WorkflowCompleted;

        public event EventHandler<WorkflowTerminatedEventArgs> WorkflowTerminated;

        public void AddService(object service)
        {
            ExternalDataExchangeService exchange = service as ExternalDataExchangeService;
            if (exchange != null)
            {
                exchange.Runtime = this;
            }
        }

        /// <summary>Nothing to start: each instance runs on the thread that starts it or raises its event.</summary>
        public void StartRuntime()
        {
        }

        /// <summary>Creates the workflow and sets its public properties named by namedArgumentValues.</summary>
        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues, Guid instanceId)
        {
            Activity root = (Activity)Activator.CreateInstance(workflowType);
            foreach (KeyValuePair<string, object> argument in namedArgumentValues ?? new Dictionary<string, object>())
            {
                PropertyInfo property = workflowType.GetProperty(argument.Key);
                if (property == null || !property.CanWrite)
                {
                    throw new ArgumentException("The workflow " + workflowType.Name + " has no settable property " + argument.Key + ".", "namedArgumentValues");
                }
                property.SetValue(root, argument.Value);
            }
            return new WorkflowInstance(this, root, instanceId);
        }

        public void Dispose()
        {
            this.running.Clear();
        }

        internal void Started(WorkflowInstance instance)
        {
            this.running.Add(instance.InstanceId, instance);
        }

        internal bool Deliver(Type contract, string eventName, ExternalDataEventArgs e)
        {
            WorkflowInstance instance;
            return this.running.TryGetValue(e.InstanceId, out instance) && instance.Deliver(contract, eventName, e);
        }

        internal void Closed(WorkflowInstance instance, bool terminated)
        {
            this.running.Remove(instance.InstanceId);
            if (terminated)
            {
                // Both events run before Deliver returns, inside the caller's ApproveDocument or
                // RejectDocument call. With WF3's default scheduler, they run later on a
                // thread-pool thread.
                this.WorkflowTerminated?.Invoke(this, new WorkflowTerminatedEventArgs(instance));
            }
            else
            {
                this.WorkflowCompleted?.Invoke(this, new WorkflowCompletedEventArgs(instance, instance.ReadProperties()));
            }
        }
    }

    public class WorkflowEventArgs : EventArgs
    {
        internal WorkflowEventArgs(WorkflowInstance instance)
        {
            this.WorkflowInstance = instance;
        }

        public WorkflowInstance WorkflowInstance { get; private set; }
    }

    public class WorkflowCompletedEventArgs : WorkflowEventArgs
    {
        internal WorkflowCompletedEventArgs(WorkflowInstance instance, Dictionary<string, object> outputParameters)
            : base(instance)
        {
            this.OutputParameters = outputParameters;
        }

        /// <summary>The values of the workflow's own public properties when it completed.</summary>
        public Dictionary<string, object> OutputParameters { get; private set; }
    }

    /// <summary>
    /// This stub has no Exception property. In WF3, WorkflowTerminatedEventArgs carries the
    /// exception that terminated the workflow.
    /// </summary>
    public class WorkflowTerminatedEventArgs : WorkflowEventArgs
    {
        internal WorkflowTerminatedEventArgs(WorkflowInstance instance)
            : base(instance)
        {
        }
    }

    /// <summary>
    /// Runs the activity tree in order. It stops at a ListenActivity until an event of one of its
    /// EventDrivenActivity branches arrives, runs that branch, and goes on to the next wait or the end.
    /// </summary>
    public sealed class WorkflowInstance
    {
        private readonly WorkflowRuntime runtime;
        private readonly Activity root;
        private IEnumerator<Activity> run;
        private ListenActivity waiting;
        private EventDrivenActivity chosen;
        private EventArgs delivered;

        internal WorkflowInstance(WorkflowRuntime runtime, Activity root, Guid instanceId)
        {
            this.runtime = runtime;
            this.root = root;
            this.InstanceId = instanceId;
        }

        public Guid InstanceId { get; private set; }

        public void Start()
        {
            if (this.run != null)
            {
                throw new InvalidOperationException("The workflow instance " + this.InstanceId + " has already started.");
            }
            this.run = this.Run(this.root).GetEnumerator();
            this.runtime.Started(this);
            this.Continue();
        }

        internal bool Deliver(Type contract, string eventName, EventArgs e)
        {
            if (this.waiting == null)
            {
                return false;
            }
            this.chosen = this.waiting.Activities.OfType<EventDrivenActivity>().FirstOrDefault(branch => branch.Enabled
                && branch.Activities.Count > 0
                && branch.Activities[0] is HandleExternalEventActivity handler
                && handler.InterfaceType == contract
                && handler.EventName == eventName);
            if (this.chosen == null)
            {
                return false;
            }
            this.delivered = e;
            this.Continue();
            return true;
        }

        internal Dictionary<string, object> ReadProperties()
        {
            return this.root.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(property => property.CanRead && property.GetIndexParameters().Length == 0)
                .ToDictionary(property => property.Name, property => property.GetValue(this.root));
        }

        private void Continue()
        {
            this.waiting = null;
            if (!this.run.MoveNext())
            {
                this.runtime.Closed(this, false);
            }
            else if (this.run.Current is TerminateActivity)
            {
                this.run.Dispose();
                this.runtime.Closed(this, true);
            }
            else
            {
                this.waiting = (ListenActivity)this.run.Current;
            }
        }

        /// <summary>Runs an activity, yielding each ListenActivity it waits in and the TerminateActivity that ends it.</summary>
        private IEnumerable<Activity> Run(Activity activity)
        {
            if (!activity.Enabled)
            {
                yield break;
            }
            IEnumerable<Activity> children;
            if (activity is TerminateActivity)
            {
                yield return activity;
                yield break;
            }
            else if (activity is ListenActivity)
            {
                yield return activity;
                children = new Activity[] { this.chosen };
            }
            else if (activity is IfElseActivity ifElse)
            {
                children = ifElse.Activities.OfType<IfElseBranchActivity>()
                    .Where(branch => branch.Enabled && (branch.Condition == null || branch.Condition.Evaluate(branch, null)))
                    .Take(1);
            }
            else if (activity is CompositeActivity composite)
            {
                children = composite.Activities;
            }
            else if (activity is HandleExternalEventActivity handler)
            {
                // A HandleExternalEventActivity outside a ListenActivity does not wait in this
                // stub. It calls OnInvoked at once with the last delivered EventArgs, or null
                // before any, whereas in WF3 it blocks until its event arrives.
                handler.Invoke(this.delivered);
                yield break;
            }
            else
            {
                activity.Execute(new ActivityExecutionContext());
                yield break;
            }
            foreach (Activity child in children.ToList())
            {
                foreach (Activity wait in this.Run(child))
                {
                    yield return wait;
                }
            }
        }
    }
}
