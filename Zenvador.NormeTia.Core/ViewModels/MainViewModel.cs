/*
 * Routes in-app navigation for a master-detail shell. The constructor subscribes to
 * MessagingCenter messages from list items and page view models, and the menu command maps a
 * string key to a page. Each handler reads the current MainPage as a MasterDetailPage and then
 * pushes onto, or pops, the NavigationPage held in its Detail. The root of that stack is what both
 * the "Map" key and the "showMap" message return to. Subscriptions are keyed on this instance, and
 * the settings store supplies the user id for analytics and the login flag that ShowLogin inverts.
 */
using Zenvador.NormeTia.Core.Helpers;
using Zenvador.NormeTia.Core.Views;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class MainViewModel
    {
        /// <summary>
        /// One settings store per view model, read by the analytics call and by ShowLogin.
        /// </summary>
        private AppSettingsStore appSettings = new AppSettingsStore();

        public MainViewModel()
        {
            // Several senders share the "page" message name and are told apart only by sender
            // type. Here only the argument "Sync" opens the welcome page, and any other string is
            // ignored.
            MessagingCenter.Subscribe<TrackStatusListPageViewModel, string>(this, "page", (s, arg) =>
            {
                if(arg== "Sync")
                {
                var mainpage = Application.Current.MainPage as MasterDetailPage;
                var nav = mainpage.Detail as NavigationPage;
                nav.PushAsync(new WelcomePage());
                }
            });

            MessagingCenter.Subscribe<TrailStatusItem, string>(this, "page", (s, arg) =>
            {
                var mainpage = Application.Current.MainPage as MasterDetailPage;
                var nav = mainpage.Detail as NavigationPage;
                // The argument carries a numeric id as text, so "42" opens the detail page for id
                // 42. int.Parse throws on a null or non-numeric argument.
                TrackStatusDetailPage detailPage = new TrackStatusDetailPage(int.Parse(arg));
                nav.PushAsync(detailPage);
            });

            MessagingCenter.Subscribe<TrackListItem, string>(this, "page", (s, arg) =>
            {
                var mainpage = Application.Current.MainPage as MasterDetailPage;
                var nav = mainpage.Detail as NavigationPage;
                TrackDetailPage detailPage = new TrackDetailPage(int.Parse(arg));
                nav.PushAsync(detailPage);
            });

            // The PDF item's argument goes unchanged to the notes detail page, as it does for the
            // library item and trail note handlers below.
            MessagingCenter.Subscribe<TrackDetailPageViewModel.PDFItem, string>(this, "page", (s, arg) =>
            {
                var mainpage = Application.Current.MainPage as MasterDetailPage;
                var nav = mainpage.Detail as NavigationPage;
                TrailNotesDetailPage detailPage = new TrailNotesDetailPage(arg);
                nav.PushAsync(detailPage);
            });

            MessagingCenter.Subscribe<LibraryListItem, string>(this, "page", (s, arg) =>
            {
                var mainpage = Application.Current.MainPage as MasterDetailPage;
                var nav = mainpage.Detail as NavigationPage;
                TrailNotesDetailPage detailPage = new TrailNotesDetailPage(arg);
                nav.PushAsync(detailPage);
            });

            MessagingCenter.Subscribe<TrailNoteItem, string>(this, "page", (s, arg) =>
            {
                // A null argument is dropped here, so a trail note without a value opens nothing.
                if(arg != null)
                {
                var mainpage = Application.Current.MainPage as MasterDetailPage;
                var nav = mainpage.Detail as NavigationPage;
                TrailNotesDetailPage detailPage = new TrailNotesDetailPage(arg);
                nav.PushAsync(detailPage);
                }
            });

            MessagingCenter.Subscribe<TrailNotesListPage, string>(this, "show", (s, arg) =>
            {
            });

            // The argument is not read, so any map item opens the offline map download page.
            MessagingCenter.Subscribe<MapListItem, string>(this, "page", (s, arg) =>
            {
                var mainpage = Application.Current.MainPage as MasterDetailPage;
                var nav = mainpage.Detail as NavigationPage;
                nav.PushAsync(new DownloadOfflineMapsPage());
            });
            
            // Pops the detail stack back to its root rather than pushing a new page.
            MessagingCenter.Subscribe<WelcomePageViewModel, string>(this, "showMap", (s, arg) =>
            {
                var mainpage = Application.Current.MainPage as MasterDetailPage;
                var nav = mainpage.Detail as NavigationPage;
                nav.PopToRootAsync();
            });

        }

        public ICommand NavigationCommand => new Command((value) =>
        {
            var mainpage = Application.Current.MainPage as MasterDetailPage;
            var nav = mainpage.Detail as NavigationPage;
            // Closes the flyout menu before navigating so the chosen page is shown.
            mainpage.IsPresented = false;
            // Logs every menu selection, matched key or not, together with the stored user id. A
            // null command parameter makes value.ToString() throw before any navigation happens.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Page Change", new System.Collections.Generic.Dictionary<string, string> { { "Page", value.ToString() }, { "UID", appSettings.U_ID } });
            
            // Keys are matched exactly and case-sensitively. A non-string parameter becomes null
            // and matches no case, so only the analytics event is sent.
            switch (value as string)
            {
                case "Map":
                    nav.PopToRootAsync();
                    break;
                case "Trail_Notes":
                    nav.PushAsync(new TrailNotesListPage());
                    break;
                case "Elevation_Profile":
                    nav.PushAsync(new ElevationProfilePage());
                    break;
                case "Login":
                    nav.PushAsync(new AuthenticationPage());
                    break;
                case "Track_List":
                    nav.PushAsync(new TrackList());
                    break;
                case "Track_Status":
                    nav.PushAsync(new TrackStatusListPage());
                    break;
                case "Tidal_Times":
                    break;
                case "Service_Request":
                    break;
                case "Offline_Maps":
                    nav.PushAsync(new DownloadOfflineMapsPage());
                    break;
                case "Sync_Data":
                    nav.PushAsync(new WelcomePage());
                    break;

                case "Trail_Maintenance_Survey":
                    nav.PushAsync(new Views.TrailMaintenanceSurveyPage());
                    break;

                case "Map_Markers":
                    nav.PushAsync(new SettingsPage());
                    break;

                case "Map_Types":
                    nav.PushAsync(new MapTypePage());
                    break;

                case "Feedback":
                    nav.PushAsync(new FeedbackPage());
                    break;

                case "TA_Registration":
                    nav.PushAsync(new TaRegistrationPage());
                    break;

                case "Library":
                    nav.PushAsync(new LibraryListPage());
                    break;

            }
        });

        /// <summary>
        /// Inverts the stored login flag, so it is true while no user is logged in.
        /// </summary>
        public bool ShowLogin => !appSettings.IsLoggedIn;
        /// <summary>
        /// Joins a fixed season label with the installed app version reported by Xamarin.Essentials
        /// VersionTracking.
        /// </summary>
        public string SubTitle { get => "2021/2022 Season - V " + VersionTracking.CurrentVersion; }
    }
}
