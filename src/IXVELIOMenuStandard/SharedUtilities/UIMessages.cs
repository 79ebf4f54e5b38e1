/*
 * Holds the default Portuguese interface texts as public static fields that alerts and menus read
 * each time they are built, so a text replaced through MenuService.UpdateText shows up in the next
 * alert made. FavoriteTitle is a property, not a field, so UpdateText never writes it; it follows
 * MenuItemFavoritesTitle instead. Each field is replaced by its own name only, even where several
 * fields hold the same text.
 */
namespace IXVELIOMenuStandard.SharedUtilities
{
    /// <summary>
    /// Interface texts; public static fields whose names MenuService.UpdateText matches
    /// case-insensitively to replace a value with a configured one.
    /// </summary>
    public static class UiMessages
    {
        /// <summary>
        /// Read on each access, so it follows any later change to MenuItemFavoritesTitle.
        /// </summary>
        public static string FavoriteTitle => MenuItemFavoritesTitle;

        /// <summary>
        /// SharedUtilities.ConfirmDelete uses this as the positive button label. UpdateText writes
        /// these values with FieldInfo.SetValue, so each is a plain writable static field rather
        /// than a constant.
        /// </summary>
        public static string Remover = "Remover";
        /// <summary>
        /// ConfirmDelete uses this as its cancel label. Cancelar below holds the same text under a
        /// different name, so configuring one of them leaves the other unchanged.
        /// </summary>
        public static string Cancel = "Cancelar";
        /// <summary>
        /// Title of the ConfirmDelete alert, shown with DeleteNoteAlertMessage as its body.
        /// </summary>
        public static string DeleteHighlightAlertTitle = "Atenção";
        public static string DeleteNoteAlertMessage = "Deseja realmente remover esta nota?";
        /// <summary>
        /// ToggleFavoriteEdition shows FavoritePageAdded when the last add made in that call
        /// returned true. Otherwise, including when the call only removed pages, it shows
        /// FavoritePageRemoved. FavoritarButton is the alert's only button.
        /// </summary>
        public static string FavoritePageAdded = "Página adicionada";
        public static string FavoritePageRemoved = "Página removida";
        public static string FavoritarButton = "Continuar";

        public static string ShareEditionMailSubject = "Gostaria de compartilhar esta edição.";

        /// <summary>
        /// Replacing MenuItemFavoritesTitle also renames the favorite alert title, because
        /// FavoriteTitle reads this field on every access.
        /// </summary>
        public static string MenuItemSummaryTitle = "Sumário";
        public static string MenuItemPagesTitle = "Páginas";
        public static string MenuItemFavoritesTitle = "Favoritos";
        /// <summary>
        /// The trailing space is part of the text and is kept unless the configured texts replace
        /// it.
        /// </summary>
        public static string MenuItemHighlightsTitle = "Notas ";
        /// <summary>
        /// Differs from MenuItemHighlightsTitle only by that field's trailing space. The two names
        /// are replaced separately.
        /// </summary>
        public static string MenuNotesTitle = "Notas";
        public static string MenuItemShare = "Compartilhar";
        public static string MenuItemEpubSettings = "Epub Settings";
        public static string MenuItemSearchTitle = "Busca";
        public static string MenuItemBackToShelf = "VOLTAR";
        public static string MenuItemBookmarkTitle = "Favoritar";
        public static string MenuItemRichAnnotationsTitle = "Desenhos";
        public static string MenuItemRichAnnotationsVisibilityTitle = "Exibir/Ocular Anotações";
        public static string RichAnnotationVisibleStatusTitle = "Anotações";
        public static string RichAnnotationVisibleStatusMessage = "Não há anotações para exibição na página ativa.";
        public static string RichAnnotationVisibleStatusPositiveOption = "Continuar";

        public static string Cancelar = "Cancelar";
        public static string SearchButton = "Buscar";
        public static string ShareTitle = "Compartilhar";
        public static string ShareAnnotationMailSubject = "Gostaria de compartilhar esta anotação.";
        public static string FavoritePageFeedback = "Página favoritada";
        public static string OpenExternalUrl = "Abrir";

        /// <summary>
        /// Names are matched whole, ignoring case. For example, a configured key "appconfigready"
        /// replaces AppConfigReady, while a key "AppConfig" alone matches no field and changes
        /// nothing.
        /// </summary>
        public static string AppConfigInitMessage = "Iniciando...";
        public static string AppConfigTemplateInitialize = "Preparando o conteúdo...";
        public static string AppConfigUpdateEditionStructure = "Atualizando as edições...";
        public static string AppConfigReady = "Pronto";
        public static string AppConfigAlertNoConnectionTitle = "Sem conexão";
        public static string AppConfigAlertNoConnectionMessage = "Não foi possível conectar ao servidor. Verifique sua conexão e tente novamente.";
        public static string AppConfigAlertNoConnectionOption = "Tentar novamente";
        public static string LowDiskSpaceForComponentsMessage = "Espaço em disco insuficiente.";

        public static string LoginInvalidCredentials = "Usuário ou senha inválidos.";
        public static string LoginOfflineFailed = "Não foi possível entrar sem conexão.";
        public static string UserTokenChangedTitle = "Sessão encerrada";
        public static string UserTokenChangedMessage = "Sua conta foi acessada em outro aparelho.";
        public static string UserTokenChangedConfirm = "OK";

        public static string LoadingEdition = "Carregando edição...";
        /// <summary>
        /// Shares the text "Atenção" with DeleteHighlightAlertTitle and NotFoundPageResultTitle. A
        /// configured value for this name replaces only this field.
        /// </summary>
        public static string LoadEditionFailTitle = "Atenção";
        public static string LoadEditionFail = "Não foi possível abrir a edição.";
        public static string LoadEditionFailWithoutInternet = "Não foi possível abrir a edição sem conexão.";
        public static string LoadEditionFailNotAuthorized = "Você não tem acesso a esta edição.";
        public static string LoadEditionFailButtonBack = "Voltar";
        public static string LoadEditionFailButtonCancel = "Cancelar";
        public static string LoadEditionFailButtonReDownloadTitle = "Baixar novamente";
        public static string EditionStructureUpdatedTitle = "Edição atualizada";
        public static string EditionStructureUpdatedMessage = "Esta edição foi atualizada. Deseja recarregá-la?";
        public static string EditionStructureUpdatedOptionPositive = "Recarregar";
        public static string EditionStructureUpdatedOptionNegative = "Depois";
        public static string RemoveEditionTitle = "Remover edição";
        public static string RemoveEditionMessage = "Deseja remover esta edição do aparelho?";
        public static string RemoveEditionMessageButtonConfirm = "Remover";
        public static string RemoveEditionMessageButtonCancel = "Cancelar";
        public static string NotFoundPageResultTitle = "Atenção";
        public static string NotFoundPageResultMessage = "Página não encontrada.";
        public static string NoAvailableAppForContentTitle = "Atenção";
        public static string NoAvailableAppForContentMessage = "Nenhum aplicativo disponível para abrir este conteúdo.";
        public static string SearchDownloadTitle = "Busca";
        public static string SearchDownloadMessage = "Baixe a edição para buscar em todas as páginas.";
        public static string SearchDownloadMessageWithOffline = "Conecte-se para baixar a edição e buscar em todas as páginas.";

        public static string ConnectedWithoutWiFiTitle = "Sem Wi-Fi";
        public static string ConnectedWithoutWiFiMessage = "Os downloads só são feitos por Wi-Fi.";
        /// <summary>
        /// This and the other "OK" options are separate fields, so each alert's button text is
        /// configured by its own name.
        /// </summary>
        public static string ConnectedWithoutWiFiOption = "OK";
        public static string WiFiConnectionLostTitle = "Wi-Fi perdido";
        public static string WiFiConnectionLostMessage = "A conexão Wi-Fi foi perdida; os downloads foram pausados.";
        public static string WiFiConnectionLostOption = "OK";
        public static string LowInternetConnectionTitle = "Conexão lenta";
        public static string LowInternetConnectionMessage = "Sua conexão está lenta; os downloads podem demorar.";
        public static string LowInternetConnectionOption = "OK";

        public static string RestorePurchasesTitle = "Restaurar compras";
        public static string RestorePurchasesSuccess = "Compras restauradas.";
        public static string RestorePurchasesSuccessNoContent = "Nenhuma compra encontrada.";
        public static string RestorePurchasesFailed = "Não foi possível restaurar as compras.";
        public static string RestorePurchasesOption = "OK";

        public static string ActivityNotFound = "Atividade não encontrada.";
        public static string ActivityNotFoundPositiveOption = "OK";
        public static string TitleDownloadAllActivities = "Atividades";
        public static string MessageDownloadAllActivities = "Deseja baixar todas as atividades?";
        public static string PositiveActionDownloadAllActivities = "Baixar";
        /// <summary>
        /// These field names are the only keys UpdateText can act on. Any other configured name is
        /// ignored and the defaults here stay in place.
        /// </summary>
        public static string NegativeActionDownloadAllActivities = "Agora não";
    }
}
