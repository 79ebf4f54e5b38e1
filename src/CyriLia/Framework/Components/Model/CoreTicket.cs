/*
 * Plain data holder for a store ticket; four members are explicit interface implementations,
 * reachable only through an ICoreTicket reference, while Purchase is public.
 */
using System;
using CyriLia.Framework.Components.Purchase;

namespace CyriLia.Framework.Components.Model
{
    public class CoreTicket : ICoreTicket
    {
        
        DateTime ICoreTicket.storeRequest { get; set; }
        DateTime ICoreTicket.storeAttend { get; set; }
        string ICoreTicket.Ticket { get; set; }
        Store ICoreTicket.Store { get; set; }
        public bool Purchase { get; set; }
    }
}
