// Plain stand-in for the shell's composite-application framework (Prism): modules, regions and
// events, with the members this module and its host call.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    /// <summary>
    /// Empty here, while Prism's IModuleManager declares Run and LoadModule, and its ModuleManager
    /// is built from a module initializer, a module catalog and a logger.
    /// </summary>
    public interface IModuleManager
    {
    }

    public class ModuleManager : IModuleManager
    {
    }
}

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegion
    {
        object GetView(string viewName);

        void Add(object view, string viewName);

        void Activate(object view);
    }

    public interface IRegionManager
    {
        IDictionary<string, IRegion> Regions { get; }
    }

    /// <summary>
    /// Named views, one of them active.
    /// </summary>
    public class Region : IRegion
    {
        private readonly Dictionary<string, object> _views = new Dictionary<string, object>();

        public object ActiveView { get; private set; }

        public object GetView(string viewName)
        {
            object view;
            return _views.TryGetValue(viewName, out view) ? view : null;
        }

        public void Add(object view, string viewName)
        {
            _views.Add(viewName, view);
        }

        /// <summary>
        /// Any object, null included, becomes the active view here, while Prism throws when the
        /// view was never added to the region.
        /// </summary>
        public void Activate(object view)
        {
            ActiveView = view;
        }
    }

    public class RegionManager : IRegionManager
    {
        public RegionManager()
        {
            Regions = new Dictionary<string, IRegion>();
        }

        public IDictionary<string, IRegion> Regions { get; private set; }
    }
}

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>
    /// Only UIThread exists here; Prism's enum also has PublisherThread and BackgroundThread.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>
        /// The subscriber runs on the synchronization context current when it subscribed, or at
        /// once on the publishing thread when there was none.
        /// </summary>
        UIThread,
    }

    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<KeyValuePair<Action<TPayload>, SynchronizationContext>> _subscribers =
            new List<KeyValuePair<Action<TPayload>, SynchronizationContext>>();

        /// <summary>
        /// Subscribers are always held strongly, so keepSubscriberReferenceAlive changes nothing.
        /// </summary>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            lock (_subscribers)
            {
                _subscribers.Add(new KeyValuePair<Action<TPayload>, SynchronizationContext>(action, SynchronizationContext.Current));
            }
        }

        public void Publish(TPayload payload)
        {
            KeyValuePair<Action<TPayload>, SynchronizationContext>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            foreach (var subscriber in subscribers)
            {
                Action<TPayload> action = subscriber.Key;
                if (subscriber.Value == null)
                {
                    action(payload);
                }
                else
                {
                    subscriber.Value.Post(state => action(payload), null);
                }
            }
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : new();
    }

    /// <summary>
    /// Hands out one instance per event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> _events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : new()
        {
            lock (_events)
            {
                object existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }
}
