/*
 * Describes an analytic event as a string Envelope with a settable Sended flag.
 */
namespace NorvaNex.Models
{
    public interface IAnalyticEvent
    {
        bool Sended { get; set; }

        string Envelope { get; set; }
    }
}
