using CyriLia.Framework.Model;

namespace CyriLia.Framework.Components.Purchase
{
    /// <summary>
    /// Interface que verifica qual compra foi finalizada em background
    /// </summary>
    public interface ILibraryPurchase
    {
        /// <summary>
        /// Handles purchases completed in the background: local synchronization, sending tickets,
        /// and recording them locally.
        /// </summary>
        void LocalSyncronize();
        void SendTikect(ICoreTicket tickete);
        void RecordLocalticket(ICoreTicket ticket);

    }
}
