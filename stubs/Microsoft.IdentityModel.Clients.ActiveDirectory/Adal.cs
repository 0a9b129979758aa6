// Stands in for Microsoft.IdentityModel.Clients.ActiveDirectory (ADAL): signing in gives the account
// passed as hint a token, kept in the shared token cache; no network.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    public enum UserIdentifierType
    {
        OptionalDisplayableId
    }

    public sealed class UserIdentifier
    {
        /// <summary>
        /// The type is dropped; ADAL's UserIdentifier keeps it as its Type.
        /// </summary>
        public UserIdentifier(string id, UserIdentifierType type)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public interface IPlatformParameters
    {
    }

    public class PlatformParameters : IPlatformParameters
    {
        public PlatformParameters(Activity callerActivity)
        {
        }
    }

    public sealed class UserInfo
    {
        public string DisplayableId { get; internal set; }
    }

    public sealed class AuthenticationResult
    {
        public string AccessToken { get; internal set; }
        public UserInfo UserInfo { get; internal set; }
    }

    public sealed class TokenCacheItem
    {
        public string Authority { get; internal set; }
        public string Resource { get; internal set; }
        public string ClientId { get; internal set; }
        public string DisplayableId { get; internal set; }
        public string AccessToken { get; internal set; }
    }

    public class TokenCache
    {
        public static TokenCache DefaultShared { get; } = new TokenCache();

        readonly List<TokenCacheItem> items = new List<TokenCacheItem>();

        public IEnumerable<TokenCacheItem> ReadItems()
        {
            lock (items) return items.ToArray();
        }

        internal void Store(TokenCacheItem item)
        {
            lock (items)
            {
                items.RemoveAll(i => i.Authority == item.Authority && i.Resource == item.Resource && i.ClientId == item.ClientId && i.DisplayableId == item.DisplayableId);
                items.Add(item);
            }
        }
    }

    public sealed class AuthenticationContext
    {
        public AuthenticationContext(string authority)
        {
            Authority = authority;
            TokenCache = TokenCache.DefaultShared;
        }

        public string Authority { get; }
        public TokenCache TokenCache { get; }

        /// <summary>
        /// The sign-in page is answered by the account given as hint: it gets a fresh access token.
        /// </summary>
        public Task<AuthenticationResult> AcquireTokenAsync(string resource, string clientId, Uri redirectUri, IPlatformParameters parameters, UserIdentifier userId)
        {
            // No prompt and no network: a random token is issued at once. The redirect URI and
            // platform parameters are ignored, where ADAL would show the sign-in page and ask the
            // authority.
            var item = new TokenCacheItem
            {
                Authority = Authority,
                Resource = resource,
                ClientId = clientId,
                DisplayableId = userId?.Id,
                AccessToken = Convert.ToBase64String(Guid.NewGuid().ToByteArray())
            };
            TokenCache.Store(item);
            return Task.FromResult(new AuthenticationResult
            {
                AccessToken = item.AccessToken,
                UserInfo = new UserInfo { DisplayableId = item.DisplayableId }
            });
        }
    }
}
