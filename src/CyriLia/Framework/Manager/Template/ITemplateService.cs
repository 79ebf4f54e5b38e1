using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Template
{
    /// <summary>
    /// Variants of the menu template; Undefined is the default value.
    /// </summary>
    public enum SubTypeTemplates
    {
        Undefined, LearningPlayer, FixedMenu
    }

    public interface ITemplateService
    {
        /// <summary>
        /// Verifica se o template está pronto para uso.
        /// </summary>
        /// <returns>Retorna uma task com o estado atual do template.</returns>
        Task<bool> IsReady();

        /// <summary>
        /// Prepara o template para o processo de exibição do menu.
        /// Este processo pode levar alguns minutos ou poucos segundos caso o conteúdo
        /// já esteja todo disponível no device.
        /// </summary>
        /// <returns>Retorna a task de preparação do conteúdo.</returns>
        Task Prepare(Action<int> progress = null);

        /// <summary>
        /// Agenda a atualização do template para os próximos intervalos.
        /// </summary>
        void ScheduleUpdate();

        /// <summary>
        /// Retorna o asbolute path do webview player do sistema.
        /// </summary>
        /// <returns>Asbolute path do webview player do sistema.</returns>
        Task<string> ShelfLocalPath();

        /// <summary>
        /// Local path of the menu for the given subtype; with no subtype it is Undefined.
        /// </summary>
        Task<string> MenuLocalPath(SubTypeTemplates subtype = SubTypeTemplates.Undefined);

        /// <summary>
        /// Local path of the menu used for epub content.
        /// </summary>
        Task<string> MenuEpubLocalPath();

        /// <summary>
        /// Removes the template content from the device.
        /// </summary>
        Task Erase();
    }
}
