/*
 * Declares the license-setup contract that platform implementations fulfill.
 */
namespace ZenvaLix.Portable
{
    public interface IRadaeeConfigure
    {
        bool LicenseEnterprise { get; }

        void Initialize(string CompanyLicense, string CompanyName, string CompanyEmail);
    }
}
