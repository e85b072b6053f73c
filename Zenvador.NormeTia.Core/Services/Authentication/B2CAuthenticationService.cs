/*
 * Signs a walker in against Azure AD B2C through MSAL and turns each result's id token into a
 * UserContext. SignInAsync first tries a silent token for the sign-up/sign-in policy and runs the
 * interactive flow only when MSAL asks for UI. Account creation, profile editing and password
 * reset always run the interactive flow under their own policy. Settings are read from the
 * environment on each use, but the client id and redirect address are fixed once the client is
 * built.
 */
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Zenvador.NormeTia.Core.Services.Authentication
{
    /// <summary>
    /// MSAL public client for the NormeTia Azure AD B2C tenant. Host, tenant, client id, policies, scopes
    /// and redirect address are settings (NORMETIA_B2C_* environment variables) with the tenant's names
    /// as defaults. MSAL exceptions are left to the callers.
    /// </summary>
    public class B2CAuthenticationService : IAuthenticationService
    {
        private static string Setting(string name, string value) => Environment.GetEnvironmentVariable(name) ?? value;

        private static string Host => Setting("NORMETIA_B2C_HOST", "normetiatenant.b2clogin.com");
        private static string Tenant => Setting("NORMETIA_B2C_TENANT", "normetiatenant.onmicrosoft.com");
        private static string ClientId => Setting("NORMETIA_B2C_CLIENT_ID", "6f1c9a2e-3b7d-4e58-a0c4-9d2e8b7f1a63");
        private static string PolicySignUpSignIn => Setting("NORMETIA_B2C_POLICY_SIGNUP_SIGNIN", "B2C_1_SignUpSignIn");
        private static string PolicyEditProfile => Setting("NORMETIA_B2C_POLICY_EDIT_PROFILE", "B2C_1_EditProfile");
        private static string PolicyResetPassword => Setting("NORMETIA_B2C_POLICY_RESET_PASSWORD", "B2C_1_PasswordReset");
        /// <summary>
        /// The variable holds scopes separated by spaces, and runs of spaces give no empty entries,
        /// so "a  b" yields two scopes.
        /// </summary>
        private static string[] Scopes => Setting("NORMETIA_B2C_SCOPES", $"https://{Tenant}/api/read").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // The Android head's redirect; on a desktop run MSAL needs a loopback address (http://localhost).
        private static string RedirectUri => Setting("NORMETIA_B2C_REDIRECT_URI", $"msal{ClientId}://auth");

        private static string Authority(string policy) => $"https://{Host}/tfp/{Tenant}/{policy}";

        private readonly IPublicClientApplication _pca;
        /// <summary>
        /// Null until SetParent runs; every interactive call passes it on as is.
        /// </summary>
        private object _parent;

        public B2CAuthenticationService()
        {
            _pca = PublicClientApplicationBuilder.Create(ClientId)
                .WithB2CAuthority(Authority(PolicySignUpSignIn))
                .WithRedirectUri(RedirectUri)
                .Build();
        }

        public void SetParent(object parent)
        {
            _parent = parent;
        }

        public async Task<UserContext> SignInAsync()
        {
            try
            {
                var accounts = await _pca.GetAccountsAsync();
                // When no cached account matches the policy, the account is null and MSAL asks for
                // UI, which lands in the catch below. Any other MSAL exception reaches the caller.
                var result = await _pca.AcquireTokenSilent(Scopes, GetAccountByPolicy(accounts, PolicySignUpSignIn))
                    .WithB2CAuthority(Authority(PolicySignUpSignIn))
                    .ExecuteAsync();
                return ParseIdToken(result.IdToken);
            }
            catch (MsalUiRequiredException)
            {
                return await RunPolicyAsync(PolicySignUpSignIn);
            }
        }

        public Task<UserContext> CreateAccountAsync() => RunPolicyAsync(PolicySignUpSignIn);

        public Task<UserContext> EditProfileAsync() => RunPolicyAsync(PolicyEditProfile);

        public Task<UserContext> ResetPasswordAsync() => RunPolicyAsync(PolicyResetPassword);

        public async Task<UserContext> SignOutAsync()
        {
            // Removes every cached account, whatever its policy, so the next SignInAsync cannot
            // succeed silently.
            foreach (var account in await _pca.GetAccountsAsync())
                await _pca.RemoveAsync(account);
            return new UserContext { IsLoggedOn = false };
        }

        private async Task<UserContext> RunPolicyAsync(string policy)
        {
            var accounts = await _pca.GetAccountsAsync();
            // The policy's cached account is passed as a hint, or null when there is none. The
            // system browser is opened through Xamarin.Essentials.
            var result = await _pca.AcquireTokenInteractive(Scopes)
                .WithAccount(GetAccountByPolicy(accounts, policy))
                .WithB2CAuthority(Authority(policy))
                .WithParentActivityOrWindow(_parent)
                .WithSystemWebViewOptions(new SystemWebViewOptions { OpenBrowserAsync = uri => Browser.OpenAsync(uri) })
                .ExecuteAsync();
            return ParseIdToken(result.IdToken);
        }

        // B2C home account ids are "<oid>-<policy>.<tenant id>".
        private static IAccount GetAccountByPolicy(IEnumerable<IAccount> accounts, string policy)
        {
            // Only the part before the first dot is compared, case-sensitively, against the
            // lower-cased policy. For example, "abc-b2c_1_signupsignin" ends with
            // "b2c_1_signupsignin" and matches. The first matching account wins.
            return accounts.FirstOrDefault(a => a.HomeAccountId.ObjectId.Split('.')[0].EndsWith(policy.ToLower()));
        }

        /// <summary>
        /// Fills a signed-in UserContext from the claims of a B2C id token (its unverified payload).
        /// </summary>
        public static UserContext ParseIdToken(string idToken)
        {
            // Turns base64url into base64 and pads it to a multiple of four: a 10-character
            // payload gets (4 - 10 % 4) % 4 = 2 '=' signs, and a 12-character one gets none. A
            // token without a second segment throws.
            var payload = idToken.Split('.')[1].Replace('-', '+').Replace('_', '/');
            var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))));
            // A claim the token lacks leaves its property null. The email comes from the first
            // entry of emails, else from email.
            return new UserContext
            {
                IsLoggedOn = true,
                UserIdentifier = (string)claims["oid"],
                Name = (string)claims["name"],
                GivenName = (string)claims["given_name"],
                FamilyName = (string)claims["family_name"],
                EmailAddress = (string)claims["emails"]?.FirstOrDefault() ?? (string)claims["email"],
                TrailName = (string)claims["extension_TrailName"]
            };
        }
    }
}
