/*
 * Opens the properties view for each selected item in the module named at construction. The
 * background step passes the list through unchanged, and the follow-up step finds the module,
 * creating one if needed, and sends it a Properties action for each entry.
 */
using System.Collections.Generic;
using log4net;

using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Library.BasePanels
{
    public class OpenWorker<T> : AsyncWorker<IList<NewEventArgs<T>>, IList<NewEventArgs<T>>> where T : IGenericItem 
    {
        public OpenWorker(string module)
        {

            m_module = module;
        }

        protected override IList<NewEventArgs<T>> _Run(IList<NewEventArgs<T>> param)
        {
            return param;
        }

        protected override IList<NewEventArgs<T>> _RunAfter(IList<NewEventArgs<T>> param)
        {
            // Uses the module's primary instance when one exists. Otherwise CreateModule(true)
            // makes one, so the actions below always reach a module.
            IModule module = ModuleInfoCollection.InstanceOf()[m_module].PrimaryModule;
            if (module == null)
                module = ModuleInfoCollection.InstanceOf()[m_module].CreateModule(true);
            foreach (NewEventArgs<T> arg in param)
                module.PerformAction(StandardKeys.Properties, this, arg);
            return base._RunAfter(param);
        }
        private readonly string m_module;
    }
}
