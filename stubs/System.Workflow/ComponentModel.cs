// Stand-in for the .NET Framework's Windows Workflow Foundation 3 (System.Workflow.ComponentModel),
// which no package registry serves. It holds only the members that this project calls.
namespace System.Workflow.ComponentModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;

    public sealed class DependencyProperty
    {
        private static readonly List<DependencyProperty> registered = new List<DependencyProperty>();

        private DependencyProperty(string name, Type propertyType, Type ownerType)
        {
            this.Name = name;
            this.PropertyType = propertyType;
            this.OwnerType = ownerType;
        }

        public string Name { get; private set; }

        public Type PropertyType { get; private set; }

        public Type OwnerType { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            DependencyProperty property = new DependencyProperty(name, propertyType, ownerType);
            lock (registered)
            {
                registered.Add(property);
            }
            return property;
        }

        public static DependencyProperty FromName(string propertyName, Type ownerType)
        {
            for (Type type = ownerType; type != null; type = type.BaseType)
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                lock (registered)
                {
                    DependencyProperty property = registered.Find(p => p.OwnerType == type && p.Name == propertyName);
                    if (property != null)
                    {
                        return property;
                    }
                }
            }
            return null;
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dependencyProperty)
        {
            object value;
            if (this.values.TryGetValue(dependencyProperty, out value))
            {
                return value;
            }
            return dependencyProperty.PropertyType.IsValueType ? Activator.CreateInstance(dependencyProperty.PropertyType) : null;
        }

        public void SetValue(DependencyProperty dependencyProperty, object value)
        {
            this.values[dependencyProperty] = value;
        }
    }

    /// <summary>
    /// Only Closed exists in this stub. The WF3 enum also has Initialized, Executing, Canceling,
    /// Closing and Faulting.
    /// </summary>
    public enum ActivityExecutionStatus
    {
        Closed
    }

    /// <summary>Handed to Activity.Execute; this stand-in runs every activity on the caller's thread.</summary>
    public sealed class ActivityExecutionContext
    {
        internal ActivityExecutionContext()
        {
        }
    }

    public class Activity : DependencyObject
    {
        public Activity()
        {
            this.Enabled = true;
        }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public CompositeActivity Parent { get; internal set; }

        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return ActivityExecutionStatus.Closed;
        }
    }

    public class CompositeActivity : Activity
    {
        public CompositeActivity()
        {
            this.Activities = new ActivityCollection(this);
        }

        public ActivityCollection Activities { get; private set; }

        /// <summary>
        /// This stub never checks CanModifyActivities when Activities changes. In WF3, adding to or
        /// removing from a CompositeActivity's Activities while it is false throws
        /// InvalidOperationException.
        /// </summary>
        protected internal bool CanModifyActivities { get; set; }
    }

    public sealed class ActivityCollection : Collection<Activity>
    {
        private readonly CompositeActivity owner;

        internal ActivityCollection(CompositeActivity owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Activity item)
        {
            item.Parent = this.owner;
            base.InsertItem(index, item);
        }
    }

    public sealed class TerminateActivity : Activity
    {
    }

    public abstract class ActivityCondition
    {
        public abstract bool Evaluate(Activity activity, IServiceProvider provider);
    }
}

namespace System.Workflow.ComponentModel.Compiler
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WorkflowMarkupSourceAttribute : Attribute
    {
        public WorkflowMarkupSourceAttribute(string fileName, string md5Digest)
        {
            this.FileName = fileName;
            this.MD5Digest = md5Digest;
        }

        public string FileName { get; private set; }

        public string MD5Digest { get; private set; }
    }
}

namespace System.Workflow.ComponentModel.Serialization
{
    /// <summary>Keeps the namespace, which the workflow file imports and does not use.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace System.Workflow.ComponentModel.Design
{
    /// <summary>Keeps the namespace, which the workflow file imports and does not use.</summary>
    internal static class NamespacePlaceholder
    {
    }
}
