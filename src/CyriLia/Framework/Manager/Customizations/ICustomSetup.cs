/*
 * Declares a compilation hash and three asynchronous setup hooks, named for application and module
 * stages.
 */
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Customizations
{
    public interface ICustomSetup
    {
        string CompilationHash { get; }

        Task ApplicationLoading();

        Task ApplicationInitialized();

        Task ModulesInitialized();
    }
}
