/*
 * Extends the Xamarin.Auth OAuth2 authenticator so that query parameters supplied at construction
 * are added to the initial authorization URL. The two constructors mirror the base ones, without
 * and with a client secret and access token URL. They only store the optional dictionary, which
 * OnCreatingInitialUrl copies into the query before the base builds the URL.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Xamarin.Auth;
using Android.OS;
using Android.Webkit;
using Android.Content;

namespace CyriLia.Framework.Authentication
{
    public class IxvelioOAuth2Authenticator : OAuth2Authenticator, IIxvelioOAuth2Authenticator
    {
        private Dictionary<string, string> CustomParameters { get; set; }

        public IxvelioOAuth2Authenticator (string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false, Dictionary<string, string> customParameters = null)
            : base(clientId, scope, authorizeUrl, redirectUrl, getUsernameAsync, isUsingNativeUI) {
            this.CustomParameters = customParameters;
        }

        public IxvelioOAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false, Dictionary<string, string> customParameters = null)
            : base(clientId, clientSecret, scope, authorizeUrl, redirectUrl, accessTokenUrl, getUsernameAsync, isUsingNativeUI) {
            this.CustomParameters = customParameters;
        }

        protected override void OnCreatingInitialUrl (IDictionary<string, string> query)
        {
            if (CustomParameters != null)
            {
                foreach (var key in CustomParameters.Keys)
                {
                    // Uses Add, so a key already in query makes a standard dictionary throw
                    // ArgumentException; a null dictionary adds nothing.
                    query.Add(key, CustomParameters[key]);
                }
            }

            base.OnCreatingInitialUrl(query);
        }
    }
}
