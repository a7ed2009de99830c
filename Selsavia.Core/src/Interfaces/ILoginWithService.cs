/*
 * Declares async Google and Facebook sign-up calls that each return a User.
 */
using Selsavia.Core.Models;
using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces
{
    public interface ILoginWithService
    {
        Task<User> SignUpWithGoogle();
        Task<User> SignUpWithFacebook();
    }
}
