// Stand-in for the Composite UI Application Block (CAB) and its ObjectBuilder, which the host shell
// is built on and which cannot be had here. It holds only what the module calls: work items with
// their services, items, smart parts, workspaces, UI extension sites, commands and event topics,
// and the building of objects with [ServiceDependency], [CommandHandler] and [EventSubscription].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.UIElements;

namespace Microsoft.Practices.ObjectBuilder
{
    /// <summary>Marks the constructor the builder calls.</summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class InjectionConstructorAttribute : Attribute
    {
    }
}

namespace Microsoft.Practices.CompositeUI
{
    /// <summary>A constructor parameter or property that the builder fills from the work item.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
    public class ServiceDependencyAttribute : Attribute
    {
    }

    /// <summary>Base of a module's entry point.</summary>
    public class ModuleInit
    {
        public virtual void Load()
        {
        }
    }

    /// <summary>A container of the parts of one use case, in a tree under the root work item.</summary>
    public class WorkItem
    {
        private readonly EventTopicCollection _ownTopics = new EventTopicCollection();

        public WorkItem()
        {
            Services = new ServiceCollection(this);
            Items = new ManagedObjectCollection<object>(this);
            SmartParts = new ManagedObjectCollection<object>(this);
            Workspaces = new WorkspaceCollection(this);
            UIExtensionSites = new UIExtensionSiteCollection(this);
            Commands = new CommandCollection();
            WorkItems = new WorkItemCollection(this);
        }

        public WorkItem Parent { get; private set; }

        public WorkItem RootWorkItem
        {
            get { return Parent == null ? this : Parent.RootWorkItem; }
        }

        public ServiceCollection Services { get; private set; }
        public ManagedObjectCollection<object> Items { get; private set; }
        public ManagedObjectCollection<object> SmartParts { get; private set; }
        public WorkspaceCollection Workspaces { get; private set; }
        public UIExtensionSiteCollection UIExtensionSites { get; private set; }
        public CommandCollection Commands { get; private set; }
        public WorkItemCollection WorkItems { get; private set; }

        /// <summary>Topics are shared by the whole tree, so they live on the root.</summary>
        public EventTopicCollection EventTopics
        {
            get { return RootWorkItem._ownTopics; }
        }

        internal void SetParent(WorkItem parent)
        {
            Parent = parent;
        }

        /// <summary>Called once the work item is in the tree.</summary>
        protected internal virtual void OnBuiltUp()
        {
        }

        /// <summary>
        /// Builds an object in this work item: the [InjectionConstructor] constructor (else the
        /// parameterless one), [ServiceDependency] properties, then command handlers and event
        /// subscriptions.
        /// </summary>
        internal object BuildNew(Type type)
        {
            ConstructorInfo ctor = type.GetConstructors().FirstOrDefault(c => c.IsDefined(typeof(Microsoft.Practices.ObjectBuilder.InjectionConstructorAttribute), false))
                                   ?? type.GetConstructor(Type.EmptyTypes);
            if (ctor == null)
                throw new InvalidOperationException("No constructor to build " + type.FullName);
            object[] args = ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            object built = ctor.Invoke(args);
            BuildUp(built);
            return built;
        }

        internal void BuildUp(object target)
        {
            Type type = target.GetType();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanWrite && property.IsDefined(typeof(ServiceDependencyAttribute), true))
                    property.SetValue(target, Resolve(property.PropertyType), null);
            }
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                foreach (CommandHandlerAttribute handler in method.GetCustomAttributes(typeof(CommandHandlerAttribute), true))
                    Commands[handler.CommandName].AddHandler(target, method);
                foreach (EventSubscriptionAttribute subscription in method.GetCustomAttributes(typeof(EventSubscriptionAttribute), true))
                    EventTopics[subscription.Topic].AddSubscription(target, method);
            }
        }

        private object Resolve(Type type)
        {
            if (typeof(WorkItem).IsAssignableFrom(type))
                return this;
            return Services.Get(type, true);
        }
    }

    /// <summary>Objects of a work item under names; Get answers null for an unknown name.</summary>
    public class ManagedObjectCollection<TItem> : IEnumerable<KeyValuePair<string, TItem>>
    {
        private readonly WorkItem _owner;
        private readonly List<KeyValuePair<string, TItem>> _items = new List<KeyValuePair<string, TItem>>();

        internal ManagedObjectCollection(WorkItem owner)
        {
            _owner = owner;
        }

        public TItem this[string name]
        {
            get { return Get(name); }
        }

        public TItem Get(string name)
        {
            return _items.Where(i => i.Key == name).Select(i => i.Value).FirstOrDefault();
        }

        public bool Contains(string name)
        {
            return _items.Any(i => i.Key == name);
        }

        public T AddNew<T>() where T : TItem
        {
            return AddNew<T>(Guid.NewGuid().ToString());
        }

        public T AddNew<T>(string name) where T : TItem
        {
            T built = (T)_owner.BuildNew(typeof(T));
            Add(built, name);
            return built;
        }

        public void Add(TItem item, string name)
        {
            if (Contains(name))
                throw new ArgumentException("An object is already registered under " + name);
            _items.Add(new KeyValuePair<string, TItem>(name, item));
        }

        public IEnumerator<KeyValuePair<string, TItem>> GetEnumerator()
        {
            return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Services by the type they are registered as; look-ups walk up to the parent.</summary>
    public class ServiceCollection
    {
        private readonly WorkItem _owner;
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        internal ServiceCollection(WorkItem owner)
        {
            _owner = owner;
        }

        public TService AddNew<TService, TRegisterAs>() where TService : TRegisterAs
        {
            var service = (TService)_owner.BuildNew(typeof(TService));
            Add(typeof(TRegisterAs), service);
            return service;
        }

        public void Add<TService>(TService service)
        {
            Add(typeof(TService), service);
        }

        public void Add(Type registerAs, object service)
        {
            // Adding a second service under a type that is already registered replaces the first
            // one here, whereas CAB throws an ArgumentException for a duplicate service type.
            _services[registerAs] = service;
        }

        public T Get<T>()
        {
            return (T)Get(typeof(T), false);
        }

        public T Get<T>(bool ensureExists)
        {
            return (T)Get(typeof(T), ensureExists);
        }

        public object Get(Type type, bool ensureExists)
        {
            for (WorkItem item = _owner; item != null; item = item.Parent)
            {
                object service;
                if (item.Services._services.TryGetValue(type, out service))
                    return service;
            }
            if (ensureExists)
                throw new InvalidOperationException("Service not found: " + type.FullName);
            return null;
        }
    }

    public class WorkItemCollection : IEnumerable<WorkItem>
    {
        private readonly WorkItem _owner;
        private readonly List<WorkItem> _items = new List<WorkItem>();

        internal WorkItemCollection(WorkItem owner)
        {
            _owner = owner;
        }

        public T AddNew<T>() where T : WorkItem, new()
        {
            var child = new T();
            child.SetParent(_owner);
            _owner.BuildUp(child);
            _items.Add(child);
            child.OnBuiltUp();
            return child;
        }

        public IEnumerator<WorkItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class WorkspaceCollection
    {
        private readonly WorkItem _owner;
        private readonly Dictionary<string, IWorkspace> _workspaces = new Dictionary<string, IWorkspace>();

        internal WorkspaceCollection(WorkItem owner)
        {
            _owner = owner;
        }

        public void Add(IWorkspace workspace, string name)
        {
            _workspaces[name] = workspace;
        }

        public IWorkspace this[string name]
        {
            get
            {
                for (WorkItem item = _owner; item != null; item = item.Parent)
                {
                    IWorkspace workspace;
                    if (item.Workspaces._workspaces.TryGetValue(name, out workspace))
                        return workspace;
                }
                throw new KeyNotFoundException("Workspace not found: " + name);
            }
        }
    }

    /// <summary>A place in the shell that takes UI elements; the adapter knows how to add them.</summary>
    public class UIExtensionSite
    {
        private readonly IUIElementAdapter _adapter;

        internal UIExtensionSite(IUIElementAdapter adapter)
        {
            _adapter = adapter;
        }

        public object Add(object element)
        {
            return _adapter.Add(element);
        }
    }

    public class UIExtensionSiteCollection
    {
        private readonly WorkItem _owner;
        private readonly Dictionary<string, UIExtensionSite> _sites = new Dictionary<string, UIExtensionSite>();

        internal UIExtensionSiteCollection(WorkItem owner)
        {
            _owner = owner;
        }

        public void RegisterSite(string name, object uiElement)
        {
            // This stub needs the element itself to implement IUIElementAdapter and throws
            // otherwise. CAB instead looks up an adapter factory for the element's type, so a
            // plain ToolStrip or menu can be registered there.
            var adapter = uiElement as IUIElementAdapter;
            if (adapter == null)
                throw new ArgumentException("No adapter for a site of type " + uiElement.GetType().FullName);
            _sites[name] = new UIExtensionSite(adapter);
        }

        public bool Contains(string name)
        {
            return Find(name) != null;
        }

        public UIExtensionSite this[string name]
        {
            get
            {
                UIExtensionSite site = Find(name);
                if (site == null)
                    throw new KeyNotFoundException("UI extension site not found: " + name);
                return site;
            }
        }

        private UIExtensionSite Find(string name)
        {
            for (WorkItem item = _owner; item != null; item = item.Parent)
            {
                UIExtensionSite site;
                if (item.UIExtensionSites._sites.TryGetValue(name, out site))
                    return site;
            }
            return null;
        }
    }
}

namespace Microsoft.Practices.CompositeUI.UIElements
{
    /// <summary>A UI element that takes children when registered as a site.</summary>
    public interface IUIElementAdapter
    {
        object Add(object uiElement);
    }
}

namespace Microsoft.Practices.CompositeUI.SmartParts
{
    /// <summary>Where smart parts (views) are shown.</summary>
    public interface IWorkspace
    {
        void Show(object smartPart);
    }
}

namespace Microsoft.Practices.CompositeUI.Commands
{
    public enum CommandStatus
    {
        Enabled,
        Disabled,
        Unavailable
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandHandlerAttribute : Attribute
    {
        public CommandHandlerAttribute(string commandName)
        {
            CommandName = commandName;
        }

        public string CommandName { get; private set; }
    }

    /// <summary>A named command: invokers execute it, its status enables or hides them.</summary>
    public class Command
    {
        private readonly List<object> _invokers = new List<object>();
        private readonly List<KeyValuePair<object, MethodInfo>> _handlers = new List<KeyValuePair<object, MethodInfo>>();
        private CommandStatus _status = CommandStatus.Enabled;

        internal Command(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public CommandStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                foreach (object invoker in _invokers)
                {
                    SetFlag(invoker, "Enabled", value == CommandStatus.Enabled);
                    SetFlag(invoker, "Visible", value != CommandStatus.Unavailable);
                }
            }
        }

        public IEnumerable<object> Invokers
        {
            get { return _invokers; }
        }

        /// <summary>Hooks the named event of the invoker so that raising it executes the command.</summary>
        public void AddInvoker(object invoker, string eventName)
        {
            EventInfo eventInfo = invoker.GetType().GetEvent(eventName);
            if (eventInfo == null)
                throw new ArgumentException(invoker.GetType().Name + " has no event " + eventName);
            MethodInfo fire = typeof(Command).GetMethod("OnInvokerEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            eventInfo.AddEventHandler(invoker, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, fire));
            _invokers.Add(invoker);
        }

        public void Execute()
        {
            foreach (var handler in _handlers.ToList())
                Invoker.Call(handler.Value, handler.Key, this, EventArgs.Empty);
        }

        internal void AddHandler(object target, MethodInfo method)
        {
            _handlers.Add(new KeyValuePair<object, MethodInfo>(target, method));
        }

        private void OnInvokerEvent(object sender, EventArgs e)
        {
            Execute();
        }

        private static void SetFlag(object invoker, string name, bool value)
        {
            PropertyInfo property = invoker.GetType().GetProperty(name);
            if (property != null && property.CanWrite)
                property.SetValue(invoker, value, null);
        }
    }

    public class CommandCollection : IEnumerable<KeyValuePair<string, Command>>
    {
        private readonly List<KeyValuePair<string, Command>> _commands = new List<KeyValuePair<string, Command>>();

        public Command this[string name]
        {
            get
            {
                Command command = _commands.Where(c => c.Key == name).Select(c => c.Value).FirstOrDefault();
                if (command == null)
                {
                    command = new Command(name);
                    _commands.Add(new KeyValuePair<string, Command>(name, command));
                }
                return command;
            }
        }

        public IEnumerator<KeyValuePair<string, Command>> GetEnumerator()
        {
            return _commands.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal static class Invoker
    {
        /// <summary>Calls a handler and lets its own exception through, not the reflection wrapper.</summary>
        internal static void Call(MethodInfo method, object target, object sender, EventArgs e)
        {
            try
            {
                method.Invoke(target, new[] { sender, e });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}

namespace Microsoft.Practices.CompositeUI.EventBroker
{
    public enum ThreadOption
    {
        Publisher,
        Background,
        UserInterface
    }

    public enum PublicationScope
    {
        Global,
        WorkItem,
        Descendants
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class EventSubscriptionAttribute : Attribute
    {
        public EventSubscriptionAttribute(string topic, ThreadOption threadOption)
        {
            Topic = topic;
            Thread = threadOption;
        }

        public string Topic { get; private set; }
        public ThreadOption Thread { get; private set; }
    }

    /// <summary>A named event; subscribers are called on the thread that fires it.</summary>
    public class EventTopic
    {
        private readonly List<KeyValuePair<object, MethodInfo>> _subscribers = new List<KeyValuePair<object, MethodInfo>>();

        /// <summary>
        /// Subscribers run one after another on the calling thread, whatever ThreadOption their
        /// attribute names. CAB moves UserInterface subscribers to the UI thread and Background
        /// ones to a background thread.
        /// </summary>
        public void Fire(object sender, EventArgs e)
        {
            foreach (var subscriber in _subscribers.ToList())
                Invoker.Call(subscriber.Value, subscriber.Key, sender, e);
        }

        /// <summary>
        /// The work item and scope are ignored and every subscriber is called, unlike CAB, which
        /// uses the PublicationScope to limit delivery to the given work item or its descendants.
        /// </summary>
        public void Fire(object sender, EventArgs e, WorkItem workItem, PublicationScope scope)
        {
            Fire(sender, e);
        }

        internal void AddSubscription(object target, MethodInfo method)
        {
            _subscribers.Add(new KeyValuePair<object, MethodInfo>(target, method));
        }
    }

    public class EventTopicCollection
    {
        private readonly Dictionary<string, EventTopic> _topics = new Dictionary<string, EventTopic>();

        public EventTopic this[string name]
        {
            get
            {
                EventTopic topic;
                if (!_topics.TryGetValue(name, out topic))
                    _topics[name] = topic = new EventTopic();
                return topic;
            }
        }
    }
}
