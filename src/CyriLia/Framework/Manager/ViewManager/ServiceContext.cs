/*
 * Records plugin contexts as dictionary keys, each added once with a null common-side value.
 */
using System.Collections.Generic;
using CyriLia.Framework.Manager.BridgeServices;

namespace CyriLia.Framework.Manager.ViewManager
{
    public class ServiceContext : IServiceContext
    {
        private Dictionary<ILearningPlayerPlugin, ILearningPlayerPluginCommon> DicContext;
        public ServiceContext()
        {
            this.DicContext = new Dictionary<ILearningPlayerPlugin, ILearningPlayerPluginCommon>();
        }
        public void AddContext(ILearningPlayerPlugin context)
        {
            // Skipping a key that is already present makes repeated registration harmless, since
            // Dictionary.Add throws on a duplicate key.
            if (this.DicContext.ContainsKey(context))
            {
                return;
            }
            this.DicContext.Add(context, null);
        }
    }
}
