namespace CyriLia.Framework.Components.Purchase
{
     /// <summary>
     /// Inteface que realiza a compra na loja 
     /// 
     /// </summary>
    public interface IStorePurchase
    {
        /// <summary>
        /// Starts a store purchase for an edition and returns the resulting ticket.
        /// </summary>
        ICoreTicket PurchaseStore(string EditionID);
    }
}
