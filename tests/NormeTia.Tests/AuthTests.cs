using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xunit;
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Models.UserData;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.Services.Authentication;
using Zenvador.NormeTia.Core.ViewModels;

namespace NormeTia.Tests
{
    /// <summary>
    /// Sign-in against the B2C sign-in stand-in (https://127.0.0.1:5443, run with NORMETIA_B2C_HOST,
    /// NORMETIA_B2C_REDIRECT_URI and SSL_CERT_FILE set as in the README), and comments.
    /// </summary>
    public class AuthTests
    {
        // The walker the stand-in signs in when given no login hint: the first of its data file.
        static JToken Walker => JObject.Parse(File.ReadAllText(Path.Combine(Here(), "../../stubs/B2C.SignIn/users.json")))["users"][0];

        /// <summary>
        /// CallerFilePath is filled in at compile time, so this gives the folder of this source
        /// file, and users.json is found relative to the source tree rather than the build output.
        /// </summary>
        static string Here([CallerFilePath] string file = null) => Path.GetDirectoryName(file);

        static async Task<T> Within<T>(Task<T> task)
        {
            // Task.WhenAny finishes with whichever task ends first; if the delay wins, the test
            // fails after 30 s instead of hanging, and the second await only hands back the
            // finished result or its exception.
            Assert.True(await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(30))) == task, "no answer from the sign-in in 30 s");
            return await task;
        }

        static void AssertIsWalker(UserContext user)
        {
            var w = Walker;
            Assert.True(user.IsLoggedOn);
            Assert.Equal((string)w["oid"], user.UserIdentifier);
            Assert.Equal((string)w["name"], user.Name);
            Assert.Equal((string)w["given_name"], user.GivenName);
            Assert.Equal((string)w["family_name"], user.FamilyName);
            Assert.Equal((string)w["email"], user.EmailAddress);
            Assert.Equal((string)w["trailName"], user.TrailName);
        }

        [Fact]
        public async Task SignIn_FillsTheWalkersClaims_ThenUsesTheCache_AndSignOutForgetsTheAccount()
        {
            var auth = new B2CAuthenticationService();
            auth.SetParent(new object());
            // Earlier tests in the same process have already added to Browser.Opened, so the later
            // checks count from this starting value.
            int opened = Browser.Opened.Count;

            AssertIsWalker(await Within(auth.SignInAsync()));
            Assert.Contains("/B2C_1_SignUpSignIn/oauth2/v2.0/authorize", Browser.Opened.Last());
            // A second sign-in must be served from the cache, so the browser count goes up by one
            // in all, not two.
            AssertIsWalker(await Within(auth.SignInAsync()));
            Assert.Equal(opened + 1, Browser.Opened.Count);

            // Signing out forgets the account, so the next sign-in opens the browser again,
            // bringing the count to opened + 2.
            Assert.False((await auth.SignOutAsync()).IsLoggedOn);
            AssertIsWalker(await Within(auth.SignInAsync()));
            Assert.Equal(opened + 2, Browser.Opened.Count);
        }

        [Fact]
        public void LoginPage_SignsInTheWalker_CreateAccountToo_AndLogoutBringsTheLoginBack()
        {
            AppHost.Run("menu Login");
            // Run returns only what its own command printed, so "show" is added to see the page as
            // it stands after the tap.
            string signedIn = AppHost.Run("tap Login") + AppHost.Run("show");
            Assert.Contains("[Logout]", signedIn);
            Assert.DoesNotContain("[Login]", signedIn);
            // A fresh AppSettingsStore shows that the login page stored the walker's name, trail
            // name and email, not just changed the buttons.
            var settings = new AppSettingsStore();
            Assert.True(settings.IsLoggedIn);
            Assert.Equal((string)Walker["name"], settings.Name);
            Assert.Equal((string)Walker["trailName"], settings.TrailName);
            Assert.Equal((string)Walker["email"], settings.EmailAddress);

            string signedOut = AppHost.Run("tap Logout") + AppHost.Run("show");
            Assert.Contains("[Login]", signedOut);
            Assert.DoesNotContain("[Logout]", signedOut);
            Assert.False(new AppSettingsStore().IsLoggedIn);

            // Create an Account runs the sign-up/sign-in policy, which here signs the walker in again.
            Assert.Contains("[Logout]", AppHost.Run("tap Create an Account") + AppHost.Run("show"));
            Assert.Equal((string)Walker["oid"], new AppSettingsStore().UserIdentifier);
            Assert.Contains("[Login]", AppHost.Run("tap Logout") + AppHost.Run("show"));
            AppHost.Run("back");
        }

        [Fact]
        public async Task FailedSignIn_LeavesTheWalkerSignedOut()
        {
            // Reading Data starts the app and sets NORMETIA_DATA before the settings store is
            // touched, since this test never calls Run.
            _ = AppHost.Data;
            // A flag left from an earlier session; the stand-in answers an unknown policy with an error.
            new AppSettingsStore().IsLoggedIn = true;
            var vm = new AuthenticationPageViewModel();
            Assert.True(vm.ShowLogout);
            Environment.SetEnvironmentVariable("NORMETIA_B2C_POLICY_SIGNUP_SIGNIN", "B2C_1_NoSuchPolicy");
            try
            {
                vm.LoginCommand.Execute(null);
                // Polls every 100 ms, at most 300 times (30 s), until the failed sign-in has
                // switched the view model back to showing Login.
                for (int i = 0; i < 300 && !vm.ShowLogin; i++)
                    await Task.Delay(100);
            }
            finally
            {
                // Cleared in finally, so later tests get the default policy even when the wait
                // throws.
                Environment.SetEnvironmentVariable("NORMETIA_B2C_POLICY_SIGNUP_SIGNIN", null);
            }
            // The last opened address shows that the overridden policy name was actually sent.
            Assert.Contains("/B2C_1_NoSuchPolicy/", Browser.Opened.Last());
            Assert.True(vm.ShowLogin);
            Assert.False(vm.ShowLogout);
            Assert.False(new AppSettingsStore().IsLoggedIn);
        }

        [Fact]
        public async Task TrackComment_IsSavedWithTheWalkersNames_ListedNewestFirst_AndComesBackFromTheSync()
        {
            // The comment control of the track detail page (huts and campsites use the same control).
            AppHost.Run("menu Sync_Data");
            AppHost.Run("menu Map");
            AppHost.Run("menu Track_List");
            Assert.Contains("Login to view and submit comments", AppHost.Run("tap Ninety Mile Beach") + AppHost.Run("show"));
            Assert.Contains("[Submit Comment]", AppHost.Run("tap Login") + AppHost.Run("show"));
            // The GUIDs make both messages unique, so the Single lookup and the line checks below
            // cannot match another comment.
            string first = "Tide out " + Guid.NewGuid().ToString("N"), second = "Sandflies " + Guid.NewGuid().ToString("N");
            AppHost.Run("type entry " + first);
            AppHost.Run("tap Submit Comment");
            AppHost.Run("type entry " + second);
            string listed = AppHost.Run("tap Submit Comment") + AppHost.Run("show");
            Assert.Contains($"- {Walker["trailName"]} | ", listed);
            Assert.Contains("Refreshed ", listed);
            // Newest first: the second message must appear in the listing before the first.
            Assert.True(listed.IndexOf("| " + second) < listed.IndexOf("| " + first), "newest first");

            // Before a sync the new comment is still unprocessed, so it is looked up among
            // comments with processed status false.
            var saved = (await AppService.UserDatabase.GetAllTrailUserCommentEntityByProcessedStatusAsync(false)).Single(c => c.CommentMessage == first);
            Assert.Equal((string)Walker["oid"], saved.A_U_Id);
            Assert.Equal((string)Walker["name"], saved.A_Name);
            Assert.Equal((string)Walker["trailName"], saved.A_TrailName);
            Assert.Equal(Constants.EntityType.Track, saved.EntityType);
            Assert.NotNull(saved.L_Loc);

            // Back on the map the menu's login bar is gone; the sync uploads the comments and brings them back.
            AppHost.Run("menu Map");
            Assert.Contains("no menu row Login", AppHost.Run("menu Login"));
            AppHost.Run("menu Sync_Data");
            AppHost.Run("menu Map");
            AppHost.Run("menu Track_List");
            string synced = AppHost.Run("tap Ninety Mile Beach") + AppHost.Run("show");
            // Exactly one line may end with the first message, so after the sync the comment is
            // not listed twice.
            Assert.Single(synced.Split('\n'), line => line.EndsWith("| " + first));
            // After the sync the comment is stored locally under the same EntityId it was saved
            // with.
            Assert.Contains(await AppService.Database.GetAllLocalTrailUserCommentEntityAsync(), c => c.CommentMessage == first && c.EntityId == saved.EntityId);

            // Signing out and clearing the flag leaves later tests starting signed out.
            await IoC.Container.Resolve<IAuthenticationService>().SignOutAsync();
            new AppSettingsStore().IsLoggedIn = false;
            AppHost.Run("menu Map");
        }

        /// <summary>
        /// Builds an unsigned token in the three-part dot-separated form: a fixed first part, the
        /// claims as base64url (padding trimmed, '+' to '-', '/' to '_'), and an empty signature
        /// after the final dot.
        /// </summary>
        static string Token(object claims) =>
            "e30." + Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(claims))).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".";

        [Fact]
        public void IdTokenClaims_MapToTheUserContext()
        {
            var user = B2CAuthenticationService.ParseIdToken(Token(new
            {
                oid = "o-1", name = "Aroha Tāne", given_name = "Aroha", family_name = "Tāne",
                emails = new[] { "first@example.org", "second@example.org" }, extension_TrailName = "Kea?>"
            }));
            Assert.True(user.IsLoggedOn);
            Assert.Equal(("o-1", "Aroha Tāne", "Aroha", "Tāne"), (user.UserIdentifier, user.Name, user.GivenName, user.FamilyName));
            // With an emails array, the first address is the one that becomes EmailAddress.
            Assert.Equal("first@example.org", user.EmailAddress);
            Assert.Equal("Kea?>", user.TrailName);

            // With a single email claim and no extension_TrailName, the email is still read and
            // TrailName stays null.
            var plain = B2CAuthenticationService.ParseIdToken(Token(new { oid = "o-2", email = "only@example.org" }));
            Assert.Equal("only@example.org", plain.EmailAddress);
            Assert.Null(plain.TrailName);
        }
    }
}
