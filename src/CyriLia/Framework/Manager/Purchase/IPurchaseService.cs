/*
 * Contract for purchasable products and tickets, with restore, purchase, an ownership check,
 * product registration and listing calls. Four settable callbacks receive lists of products or
 * tickets when they are registered or updated. Tickets can be limited to active ones through a
 * flag that defaults to false.
 */
using CyriLia.Framework.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Purchase
{
    public interface IPurchaseService
    {
        Action<List<IPurchaseProductModel>> ProductRegistered { get; set; }

        Action<List<IPurchaseProductModel>> ProductUpdated { get; set; }

        Action<List<IPurchaseTicketModel>> TicketRegistered { get; set; }

        Action<List<IPurchaseTicketModel>> TicketUpdated { get; set; }

        Task<bool> Restore();

        Task<bool> Purchase(IPurchaseProductModel product);

        Task<bool> IsPurchased(IPurchaseProductModel product);

        Task<List<IPurchaseProductModel>> Register(List<IPurchaseProductModel> products);

        Task<List<IPurchaseProductModel>> Products();

        Task<List<IPurchaseTicketModel>> Tickets(bool onlyActives = false);
    }
}
