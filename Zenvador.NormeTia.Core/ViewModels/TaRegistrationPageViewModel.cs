/*
 * Logs a button press on a registration page, then opens the registration web page in the system
 * browser. SendCommand runs SaveCommentData, which builds a user event and saves it to the user
 * database before it starts the browser. Errors at any step are reported to App Center Crashes
 * instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Models.UserData;
using Zenvador.NormeTia.Core.Services;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Zenvador.NormeTia.Core.ViewModels;
using Zenvador.NormeTia.Core.Helpers;
using Xamarin.Essentials;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class TaRegistrationPageViewModel : ViewModelBaseModel
    {
        public string _PageNmae;
        ITrailService _trailService;
        public ICommand SendCommand { get; private set; }
        AppSettingsStore appSettings = new AppSettingsStore();
        public string PageNmae
        {
            get { return _PageNmae; }
            set { SetProperty(ref _PageNmae, value); }

        }
        public void OnAppearing()
        {
        }
        public TaRegistrationPageViewModel()
        {
            _trailService = Autofac.ResolutionExtensions.Resolve<ITrailService>(Services.IoC.Container);
            PageNmae = "Te Araroa Trail Registration";
            
            SendCommand = new Command(SaveCommentData);
        }
        /// <summary>
        /// Each step waits synchronously on its task, so the event, with its location string when a
        /// trail service is present, is saved before the browser is asked to open. A failure in the
        /// lookup or the save stops the method before the browser step.
        /// </summary>
        private void SaveCommentData()
        {
            try
            {
                var userEvent = new UserEventEntity()
                {
                    CreatedAt = DateTime.UtcNow,
                    EventAt = DateTime.UtcNow,
                    Processsed = false,
                    MapVersion = 4,
                    CurrentVersion = VersionTracking.CurrentVersion,
                    DevicePlatform = DeviceInfo.Platform.ToString(),
                    EventType = "TaRegistrationPage_Start_ButtonClicked"
                };
                userEvent.U_Id = appSettings.U_ID;//save
                if (_trailService != null)
                {
                    // GetLocString is passed false and run on a worker thread; GetResult rethrows
                    // its exception unwrapped, so the outer catch sees the original error.
                    userEvent.L_Loc = Task.Run(async () => await _trailService.GetLocString(false)).GetAwaiter().GetResult();// save
                }
                Task.Run(async () => await AppService.UserDatabase.SaveUserEventEntityAsync(userEvent, true)).Wait();
                string uri = "https://www.teararoa.org.nz/before-you-go/trail-registration/";
                // On Android the browser call runs on a worker thread and is waited on here; other
                // platforms queue it on the main thread instead.
                if (Device.RuntimePlatform == "Android")
                {
                    Task.Run(async () =>
                    {
                        await Xamarin.Essentials.Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                    }).Wait();
                }
                else
                {
                    // Runs after this method returns, so errors inside are caught and reported
                    // here and in OpenSite rather than by the outer catch.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {

                            this.OpenSite(uri);

                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }

                    });
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Declared async void, so callers cannot await it; its own try block is the only place
        /// that catches errors from the browser call.
        /// </summary>
        private async void OpenSite(string uri)
        {
            try
            {
                await Xamarin.Essentials.Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                return;

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
