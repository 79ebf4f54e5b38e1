/*
 * Exposes a single settable string property, FingerPrint, for implementing types.
 */
namespace NorvaNex.Models
{
    public interface IFingerprint
    {
        string FingerPrint { get; set; }
    }
}
