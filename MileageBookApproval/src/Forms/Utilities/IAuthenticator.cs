/*
 * Declares an asynchronous sign-in that returns an ADAL AuthenticationResult, given an authority,
 * resource, client id, return URI and email.
 */
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace MileageBook.Approval.Forms.Utilities
{
    public interface IAuthenticator
    {
        Task<AuthenticationResult> Authenticate(string authority, string resource, string clientId, string returnUri, string email);
    }
}
