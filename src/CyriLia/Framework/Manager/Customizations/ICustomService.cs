/*
 * Contract to load all modules, prepare them asynchronously, and be disposed.
 */
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Customizations
{
    public interface ICustomService : IDisposable
    {
        void LoadAllModules();

        Task PrepareModules();
    }
}
