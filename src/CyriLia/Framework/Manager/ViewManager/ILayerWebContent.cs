/*
 * Defines a web layer with a settable URL and plugin registration by name. Its activity Render has
 * the same signature as the edition layer's.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Manager.ViewManager.Interfaces;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.ViewManager
{
    public interface ILayerWebContent : ILayerContent, ISupportOrientation
    {
        string Url { get; set; }
        void Register(ICDVPlugin plugin, string name);
        Task<bool> Render(IActivityModel model);
    }
}
