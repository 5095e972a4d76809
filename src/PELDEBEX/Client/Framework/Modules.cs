using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// handler of a supported action or event
    /// </summary>
    public delegate EventArgs SupportedEventHandler(string key, object sender, EventArgs e);

    /// <summary>
    /// an instance of a module: receives the actions sent to its module
    /// </summary>
    public interface IModule
    {
        string InstanceId { get; set; }

        void PerformAction<T, K>(K key, object sender, EventArgs e);
        void PerformAction(Enum key, object sender, EventArgs e);
        void PerformAction(string key, object sender, EventArgs e);
    }

    /// <summary>
    /// A user control that is a module instance: it joins its module when created, leaves it when disposed,
    /// and handles the actions it registered.
    /// </summary>
    public class BaseUserControl : UserControl, IModule
    {
        #region Fields

        private readonly List<SupportedAction> m_actions = new List<SupportedAction>();
        private bool m_ifPainted;

        #endregion

        #region Ctor

        public BaseUserControl()
        {
            ModuleInfoCollection.InstanceOf().Join(this);
        }

        #endregion

        #region Module

        /// <summary>
        /// raised once, after the control was shown and painted the first time
        /// </summary>
        public event EventHandler FullyPainted;

        public string InstanceId { get; set; }

        /// <summary>
        /// registers the actions and events the control handles
        /// </summary>
        public virtual void RegisterHandlers()
        {
        }

        /// <summary>
        /// drops what the control registered; called when it is disposed
        /// </summary>
        protected virtual void DisposeModule()
        {
            m_actions.Clear();
        }

        /// <summary>
        /// handles the action key for items of type T (ifReplace: drop the handlers registered before for it)
        /// </summary>
        protected void AddSupportedAction<T, K>(K key, SupportedEventHandler handler, bool ifReplace = false)
        {
            if (ifReplace)
                m_actions.RemoveAll(a => a.ItemType == typeof(T) && Equals(a.Key, key));
            m_actions.Add(new SupportedAction(typeof(T), key, handler));
        }

        public void PerformAction<T, K>(K key, object sender, EventArgs e)
        {
            Perform(typeof(T), key, sender, e);
        }

        public void PerformAction(Enum key, object sender, EventArgs e)
        {
            Perform(null, key, sender, e);
        }

        public void PerformAction(string key, object sender, EventArgs e)
        {
            Perform(null, key, sender, e);
        }

        /// <summary>
        /// calls the handlers of the key (itemType null: for any item type)
        /// </summary>
        private void Perform(Type itemType, object key, object sender, EventArgs e)
        {
            foreach (SupportedAction action in m_actions.ToArray())
            {
                if ((itemType == null || action.ItemType == itemType) && Equals(action.Key, key))
                    action.Handler(key.ToString(), sender, e);
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// once shown, FullyPainted is raised on a timer tick: timer messages come after the paint messages
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            WaitForPainting();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            WaitForPainting();
        }

        private void WaitForPainting()
        {
            if (m_ifPainted || !Visible || !IsHandleCreated)
                return;

            m_ifPainted = true;
            Timer timer = new Timer { Interval = 1 };
            timer.Tick += delegate
            {
                timer.Dispose();
                EventHandler handler = FullyPainted;
                if (handler != null && !IsDisposed)
                    handler(this, EventArgs.Empty);
            };
            timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeModule();
                ModuleInfoCollection.InstanceOf().Leave(this);
            }
            base.Dispose(disposing);
        }

        #endregion

        private class SupportedAction
        {
            public SupportedAction(Type itemType, object key, SupportedEventHandler handler)
            {
                ItemType = itemType;
                Key = key;
                Handler = handler;
            }

            public Type ItemType { get; private set; }
            public object Key { get; private set; }
            public SupportedEventHandler Handler { get; private set; }
        }
    }

    /// <summary>
    /// the modules of the client, by id
    /// </summary>
    public class ModuleInfoCollection
    {
        private static readonly ModuleInfoCollection s_instance = new ModuleInfoCollection();
        private static readonly DefaultModule s_defaultModule = new DefaultModule();
        private readonly Dictionary<string, ModuleInfo> m_modules = new Dictionary<string, ModuleInfo>();

        /// <summary>
        /// the client's event bus
        /// </summary>
        public static DefaultModule DefaultModule
        {
            get { return s_defaultModule; }
        }

        public static ModuleInfoCollection InstanceOf()
        {
            return s_instance;
        }

        /// <summary>
        /// the module of the id, null when no such module is registered
        /// </summary>
        public ModuleInfo this[string moduleId]
        {
            get
            {
                ModuleInfo info;
                lock (m_modules)
                    m_modules.TryGetValue(moduleId, out info);
                return info;
            }
        }

        /// <summary>
        /// registers a module: the instances of controlType belong to it
        /// </summary>
        public ModuleInfo Add(string moduleId, Type controlType)
        {
            ModuleInfo info = new ModuleInfo(controlType);
            lock (m_modules)
                m_modules[moduleId] = info;
            return info;
        }

        internal void Join(IModule module)
        {
            foreach (ModuleInfo info in Modules().Where(i => i.ControlType == module.GetType()))
                info.Join(module);
        }

        internal void Leave(IModule module)
        {
            foreach (ModuleInfo info in Modules())
                info.Leave(module);
        }

        private ModuleInfo[] Modules()
        {
            lock (m_modules)
                return m_modules.Values.ToArray();
        }
    }

    /// <summary>
    /// a module: its id, the type of its instances and the live instances
    /// </summary>
    public class ModuleInfo
    {
        private readonly List<IModule> m_instances = new List<IModule>();

        internal ModuleInfo(Type controlType)
        {
            ControlType = controlType;
        }

        public Type ControlType { get; private set; }

        /// <summary>
        /// the first live instance, null when there is none
        /// </summary>
        public IModule PrimaryModule
        {
            get { return Instances.FirstOrDefault(); }
        }

        internal IModule[] Instances
        {
            get
            {
                lock (m_instances)
                    return m_instances.ToArray();
            }
        }

        public IModule CreateModule(bool ifShow)
        {
            return CreateModule(null, ifShow);
        }

        /// <summary>
        /// creates an instance (a form instance is shown when ifShow)
        /// </summary>
        public IModule CreateModule(object owner, bool ifShow)
        {
            IModule module = (IModule)Activator.CreateInstance(ControlType);
            Join(module);

            Form form = module as Form;
            if (ifShow && form != null)
                form.Show(owner as IWin32Window);
            return module;
        }

        internal void Join(IModule module)
        {
            lock (m_instances)
                if (!m_instances.Contains(module))
                    m_instances.Add(module);
        }

        internal void Leave(IModule module)
        {
            lock (m_instances)
                m_instances.Remove(module);
        }
    }

    /// <summary>
    /// the client's event bus: handlers by event key
    /// </summary>
    public class DefaultModule
    {
        private readonly Dictionary<string, List<SupportedEventHandler>> m_events = new Dictionary<string, List<SupportedEventHandler>>();

        /// <summary>
        /// handles the event key (ifReplace: drop the handlers the same object registered before for it)
        /// </summary>
        public void AddSupportedEvent(string key, SupportedEventHandler handler, bool ifReplace = false)
        {
            lock (m_events)
            {
                List<SupportedEventHandler> handlers;
                if (!m_events.TryGetValue(key, out handlers))
                    m_events[key] = handlers = new List<SupportedEventHandler>();
                if (ifReplace)
                    handlers.RemoveAll(h => h.Target == handler.Target);
                handlers.Add(handler);
            }
        }

        public void RemoveSupportedEvent(string key, SupportedEventHandler handler)
        {
            lock (m_events)
            {
                List<SupportedEventHandler> handlers;
                if (m_events.TryGetValue(key, out handlers))
                    handlers.Remove(handler);
            }
        }

        /// <summary>
        /// calls the handlers of the key; handlers of disposed controls are dropped
        /// </summary>
        public void RaiseSupportedEvent(string key, object sender, EventArgs e)
        {
            SupportedEventHandler[] handlers;
            lock (m_events)
            {
                List<SupportedEventHandler> list;
                if (!m_events.TryGetValue(key, out list))
                    return;
                list.RemoveAll(h => h.Target is Control && ((Control)h.Target).IsDisposed);
                handlers = list.ToArray();
            }

            foreach (SupportedEventHandler handler in handlers)
                handler(key, sender, e);
        }
    }

    /// <summary>
    /// sends actions to the instances of a module
    /// </summary>
    public static class Actions
    {
        public static void PerformAction<T, K>(string module, K key, object sender, EventArgs e)
        {
            foreach (IModule instance in Instances(module))
                instance.PerformAction<T, K>(key, sender, e);
        }

        public static void PerformAction(string module, string key, object sender, EventArgs e)
        {
            foreach (IModule instance in Instances(module))
                instance.PerformAction(key, sender, e);
        }

        private static IModule[] Instances(string module)
        {
            ModuleInfo info = ModuleInfoCollection.InstanceOf()[module];
            return info == null ? new IModule[0] : info.Instances;
        }
    }

    /// <summary>
    /// events that modules publish on the client's event bus
    /// </summary>
    public static class Events
    {
        /// <summary>
        /// handles the event key that the module publishes
        /// </summary>
        public static void AddSupportedEvent(string module, string key, SupportedEventHandler handler)
        {
            ModuleInfoCollection.DefaultModule.AddSupportedEvent(key, handler);
        }
    }
}
