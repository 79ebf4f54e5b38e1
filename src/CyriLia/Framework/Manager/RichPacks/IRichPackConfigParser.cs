using System.Threading.Tasks;
using CyriLia.Framework.Manager.RichPacks.Content;

namespace CyriLia.Framework.Manager.RichPacks
{
    /// <summary>
    /// Builds an IRichPack from its xml description, either given as text or read from a path.
    /// </summary>
    public interface IRichPackConfigParser
    {
        /// <summary>
        /// Cria um RichPack a partir do modelo xml passado como parâmetro
        /// e o retorna em uma task.
        /// </summary>
        /// <param name="basePath">Caminho base dos arquivos pelo richpack.</param>
        /// <param name="xml">Modelo xml.</param>
        /// <returns>Retorna um RichPack criado a partir do modelo em uma task.</returns>
        Task<IRichPack> ParseContent(string basePath, string xml);

        /// <summary>
        /// Reads the config at the given path and parses it as ParseContent does.
        /// </summary>
        Task<IRichPack> LoadConfig(string confifPath);
    }
}
