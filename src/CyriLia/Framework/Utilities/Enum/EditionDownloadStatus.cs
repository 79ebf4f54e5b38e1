namespace CyriLia.Framework.Utilities.Enum
{
    /// <summary>
    /// Undefined comes first, so it is the default for new records.
    /// </summary>
    public enum EditionDownloadStatus
    {
        /// <summary>
        /// Não definido, usado como default
        /// </summary>
        Undefined,

        /// <summary>
        /// Downloads estão parados pelo usuário
        /// </summary>
        Stopped,

        /// <summary>
        /// Download pausado até que a banca seja aberta
        /// </summary>
        Waiting,

        /// <summary>
        /// Iniciado o download da edição
        /// </summary>
        Downloading,

        /// <summary>
        /// Edição baixada com sucesso
        /// </summary>
        Downloaded,

        /// <summary>
        /// Download já realizado aguardando processamento
        /// </summary>
        ProcessingToDownload,

        /// <summary>
        /// Falhou ao baixar os dados da edição
        /// </summary>
        DownloadFailed,
        Canceled,
        Deleted,
        NotDownloaded,
        WaitingForDownloadFirstTime
    }
}
