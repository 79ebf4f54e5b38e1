/*
 * A store purchase record holding request and attend times, the ticket string, the Store and a
 * purchase flag.
 */
using System;

namespace CyriLia.Framework.Components.Purchase
{
    public interface ICoreTicket
    {
        DateTime storeRequest { get; set; }
        DateTime storeAttend { get; set; }
        string Ticket { get; set; }
        Store Store { get; set; }
        bool Purchase { get; set; }
    }
}
