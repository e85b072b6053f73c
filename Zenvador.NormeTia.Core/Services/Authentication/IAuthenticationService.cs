/*
 * Declares sign-in, sign-out, profile editing, password reset and account creation, each returning
 * a UserContext asynchronously; SetParent accepts any object as parent.
 */
using System.Threading.Tasks;

namespace Zenvador.NormeTia.Core.Services.Authentication
{
    public interface IAuthenticationService
    {
        void SetParent(object parent);
        Task<UserContext> SignInAsync();
        Task<UserContext> SignOutAsync();
        Task<UserContext> EditProfileAsync();

        Task<UserContext> ResetPasswordAsync();

        Task<UserContext> CreateAccountAsync();




    }
}
