/*
 * Declares the paywall command handlers. They cover authentication with plain, content or custom
 * parameters, logout, password reset, user and token registration, and logout and credits handler
 * registration. They also cover institutions, disk usage, credits, first-access and intro state,
 * refreshing user info, buying a product and restoring purchases.
 */
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IPaywallPluginServices<in TCommand> : IPaywallPlugin, ICDVPlugin, IDisposable
    {
        void Authenticate(TCommand command);

        void AuthenticateWithContent(TCommand command);

        void AuthenticateWithCustomParameters(TCommand command);

        void Logout(TCommand command);

        void ResetPassword(TCommand command);

        void RegisterTokenUser(TCommand command);

        void RegisterLogoutHandler(TCommand command);

        void GetInstitutions(TCommand command);

        void RegisterUser(TCommand command);

        void RegisterCreditsHandler(TCommand command);

        void GetMemoryDiskUsage(TCommand command);

        void GetUserCredits(TCommand command);

        void IsFirstAccess(TCommand command);

        void FinishIntro(TCommand command);
        
        void RefreshUserInfo(TCommand command);

        void BuyProduct(TCommand commnad);

        void RestorePurchases(TCommand command);
    }
}
