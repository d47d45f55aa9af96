// Stand-in for the .NET Framework's Windows Workflow Foundation 3 (System.Workflow.Activities),
// which no package registry serves. It holds only the members that this project calls; the
// activities are run by System.Workflow.Runtime.WorkflowInstance.
namespace System.Workflow.Activities
{
    using System;
    using System.Reflection;
    using System.Workflow.ComponentModel;
    using System.Workflow.Runtime;

    public class SequentialWorkflowActivity : CompositeActivity
    {
    }

    /// <summary>Waits until one of its EventDrivenActivity branches takes an event, then runs that branch alone.</summary>
    public sealed class ListenActivity : CompositeActivity
    {
    }

    public sealed class EventDrivenActivity : CompositeActivity
    {
    }

    /// <summary>Runs the first branch whose Condition holds; a branch without a Condition holds.</summary>
    public sealed class IfElseActivity : CompositeActivity
    {
    }

    public sealed class IfElseBranchActivity : CompositeActivity
    {
        public ActivityCondition Condition { get; set; }
    }

    public class HandleExternalEventActivity : Activity
    {
        public string EventName { get; set; }

        public Type InterfaceType { get; set; }

        protected virtual void OnInvoked(EventArgs e)
        {
        }

        internal void Invoke(EventArgs e)
        {
            this.OnInvoked(e);
        }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExternalDataExchangeAttribute : Attribute
    {
    }

    public class ExternalDataEventArgs : EventArgs
    {
        public ExternalDataEventArgs(Guid instanceId)
        {
            this.InstanceId = instanceId;
        }

        public Guid InstanceId { get; set; }
    }

    public class EventDeliveryFailedException : SystemException
    {
        public EventDeliveryFailedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Hands the events of a service's [ExternalDataExchange] interfaces to the workflow instance
    /// that ExternalDataEventArgs.InstanceId names, on the raising thread.
    /// </summary>
    public class ExternalDataExchangeService
    {
        internal WorkflowRuntime Runtime { get; set; }

        public virtual void AddService(object service)
        {
            foreach (Type contract in service.GetType().GetInterfaces())
            {
                if (!contract.IsDefined(typeof(ExternalDataExchangeAttribute), false))
                {
                    continue;
                }
                foreach (EventInfo eventInfo in contract.GetEvents())
                {
                    string eventName = eventInfo.Name;
                    EventHandler<ExternalDataEventArgs> handler = (sender, e) => this.Deliver(contract, eventName, e);
                    eventInfo.AddEventHandler(service, Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method));
                }
            }
        }

        private void Deliver(Type contract, string eventName, ExternalDataEventArgs e)
        {
            if (this.Runtime == null || !this.Runtime.Deliver(contract, eventName, e))
            {
                throw new EventDeliveryFailedException("No workflow instance " + e.InstanceId + " waits for the event " + contract.Name + "." + eventName + ".");
            }
        }
    }
}
