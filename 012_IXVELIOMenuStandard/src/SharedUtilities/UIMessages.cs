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

        public static string Remover = "Remover";
        public static string Cancel = "Cancelar";
        public static string DeleteHighlightAlertTitle = "Atenção";
        public static string DeleteNoteAlertMessage = "Deseja realmente remover esta nota?";
        public static string FavoritePageAdded = "Página adicionada";
        public static string FavoritePageRemoved = "Página removida";
        public static string FavoritarButton = "Continuar";

        public static string ShareEditionMailSubject = "Gostaria de compartilhar esta edição.";

        public static string MenuItemSummaryTitle = "Sumário";
        public static string MenuItemPagesTitle = "Páginas";
        public static string MenuItemFavoritesTitle = "Favoritos";
        /// <summary>
        /// The trailing space is part of the text and is kept unless the configured texts replace
        /// it.
        /// </summary>
        public static string MenuItemHighlightsTitle = "Notas ";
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
    }
}
