/*
 * Gets an Azure AD token through ADAL for the given resource and client. If the token cache
 * already holds items, the authority of the first cached item replaces the one passed in, so later
 * sign-ins stay on the cached authority. The email is passed as an optional, displayable user
 * hint.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using MileageBook.Approval.Forms.Utilities;
using Plugin.CurrentActivity;


namespace MileageBook.Approval.Android.Utilities
{
    class Authenticator_Android : IAuthenticator
    {
        public async Task<AuthenticationResult> Authenticate(string authority, string resource, string clientId, string returnUri,string email)
        {
            AuthenticationContext authContext = new AuthenticationContext(authority);

            if (authContext.TokenCache.ReadItems().Any())
            {
                authContext = new AuthenticationContext(authContext.TokenCache.ReadItems().First().Authority);
            }

            Uri redirectUri = new Uri(returnUri);

            // The current activity hosts any interactive sign-in screen.
            var platformParameters = new PlatformParameters(CrossCurrentActivity.Current.Activity);

            return await authContext.AcquireTokenAsync(resource, clientId, redirectUri, platformParameters, new UserIdentifier(email, UserIdentifierType.OptionalDisplayableId));
        }
    }
}
