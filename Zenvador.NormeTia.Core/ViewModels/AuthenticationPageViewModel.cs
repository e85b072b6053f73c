using System;
using System.Windows.Input;
using Autofac;
using Xamarin.Forms;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.Services.Authentication;
using Microsoft.Identity.Client;
using Microsoft.AppCenter.Crashes;
using Zenvador.NormeTia.Core.Helpers;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class AuthenticationPageViewModel : ViewModelBaseModel
    {
        AppSettingsStore appSettings = new AppSettingsStore();
        private bool _ShowLogin;
        public bool ShowLogin
        {
            get
            {
                return _ShowLogin;
            }
            set
            {
                SetProperty(ref _ShowLogin, value);
            }
        }
        private bool _ShowLogout;
        public bool ShowLogout
        {
            get
            {
                return _ShowLogout;
            }
            set
            {
                SetProperty(ref _ShowLogout, value);
            }
        }
        private readonly IAuthenticationService _auths;
        public ICommand LoginCommand { get; private set; }
        public ICommand CreateAccountCommand { get; private set; }
        public ICommand LogoutCommand { get; private set; }

        public AuthenticationPageViewModel()
        {
            // Both options start from the stored flag, so a previous session decides which button
            // shows first.
            ShowLogin = !appSettings.IsLoggedIn;
            ShowLogout = appSettings.IsLoggedIn;
            _auths = IoC.Container.Resolve<IAuthenticationService>();
            LoginCommand = new Command(LoginCommandAction);
            CreateAccountCommand = new Command(CreateAccountCommandAction);
            LogoutCommand = new Command(LogoutCommandAction);
        }

        private async void LogoutCommandAction()
        {
            try
            {
                var user = await _auths.SignOutAsync();
                if (user != null)
                {
                    // The stored flag follows the returned user's IsLoggedOn rather than being
                    // forced to false, so a user still reported as logged on keeps the sign-out
                    // option.
                    appSettings.IsLoggedIn = user.IsLoggedOn;
                    appSettings.UserIdentifier = user.UserIdentifier;
                    appSettings.Name = user.Name;
                    appSettings.GivenName = user.GivenName;
                    appSettings.FamilyName = user.FamilyName;
                    appSettings.TrailName = user.TrailName;
                    appSettings.EmailAddress = user.EmailAddress;
                }
                else
                {
                    // A null result from sign-out is treated as signed out, but the old profile
                    // fields stay stored.
                    appSettings.IsLoggedIn = false;
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
            // This runs even when sign-out throws, so the two flags always mirror whatever
            // IsLoggedIn is stored, and they are never both true.
            ShowLogin = !appSettings.IsLoggedIn;
            ShowLogout = appSettings.IsLoggedIn;
        }

        private async void LoginCommandAction()
        {
            UserContext uc = null;

            try
            {
                uc = await _auths.SignInAsync();
            }
            catch (MsalException ex)
            {
                if (ex.Message != null && ex.Message.Contains("AADB2C90118"))
                {
                    // If the user selected the "Forgot Password" link, an exception with
                    // the error_description containing "AADB2C90118" is returned with error code credential_required
                    // Handling this error is optional, but it may be useful to customize the error messaging for your users.
                }
                else if (ex.ErrorCode == "authentication_canceled")
                {
                    // If the user cancels the authentication, an exception with error code authentication_canceled is returned
                    // Handling this error is optional, but it may be useful to customize the error messaging for your users.
                }
            }

            // After a caught MsalException uc is still null, so a cancelled or failed sign-in
            // lands in the signed-out state below. Other exception types are not caught here.
            if (uc != null)
            {
                appSettings.IsLoggedIn = uc.IsLoggedOn;
                appSettings.UserIdentifier = uc.UserIdentifier;
                appSettings.Name = uc.Name;
                appSettings.GivenName = uc.GivenName;
                appSettings.FamilyName = uc.FamilyName;
                appSettings.TrailName = uc.TrailName;
                appSettings.EmailAddress = uc.EmailAddress;
            }
            else
            {
                // Only the flag is cleared; the profile fields from an earlier session stay
                // stored.
                appSettings.IsLoggedIn = false;
            }
            ShowLogin = !appSettings.IsLoggedIn;
            ShowLogout = appSettings.IsLoggedIn;
        }

        private async void CreateAccountCommandAction()
        {
            UserContext uc = null;

            try
            {
                uc = await _auths.CreateAccountAsync();
            }
            catch (MsalException ex)
            {
                if (ex.Message != null && ex.Message.Contains("AADB2C90118"))
                {
                    // If the user selected the "Forgot Password" link, an exception with
                    // the error_description containing "AADB2C90118" is returned with error code credential_required
                    // Handling this error is optional, but it may be useful to customize the error messaging for your users.
                }
                else if (ex.ErrorCode == "authentication_canceled")
                {
                    // If the user cancels the authentication, an exception with error code authentication_canceled is returned
                    // Handling this error is optional, but it may be useful to customize the error messaging for your users.
                }
            }

            // Same rule as sign-in: a caught MsalException leaves uc null and the user signed out.
            if (uc != null)
            {
                appSettings.IsLoggedIn = uc.IsLoggedOn;
                appSettings.UserIdentifier = uc.UserIdentifier;
                appSettings.Name = uc.Name;
                appSettings.GivenName = uc.GivenName;
                appSettings.FamilyName = uc.FamilyName;
                appSettings.TrailName = uc.TrailName;
                appSettings.EmailAddress = uc.EmailAddress;
            }
            else
            {
                appSettings.IsLoggedIn = false;
            }
            ShowLogin = !appSettings.IsLoggedIn;
            ShowLogout = appSettings.IsLoggedIn;
        }

        public void OnAppearing()
        {
            // A signed-in user is sent back to the root of the detail navigation stack. This
            // expects MainPage to be a MasterDetailPage whose Detail is a NavigationPage.
            if (appSettings.IsLoggedIn)
            {
                var mdp = Application.Current.MainPage as MasterDetailPage;
                var navPage = mdp.Detail as NavigationPage;
                navPage.PopToRootAsync();
            }
        }
    }
}
