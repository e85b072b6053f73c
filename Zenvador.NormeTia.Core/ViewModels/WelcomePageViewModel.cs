/*
 * Drives the welcome screen around a full data sync. SyncService reports progress and failures
 * through SyncEvent, which this model turns into message text and into showing the Retry and Skip
 * buttons. After a sync returns, the appearing handlers send "showMap" unless Retry is showing.
 * NavigationCommand reruns the sync or, for Skip, sends "showMap" directly. Every sync call here
 * passes the same arguments (true, false, true).
 */
using Zenvador.NormeTia.Core.Helpers;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Zenvador.NormeTia.Core.Views;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.Services.Authentication;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class WelcomePageViewModel : ViewModelBaseModel
    {
        #region Properties  
        private string _ProgressDescription;
        public string ProgressDescription { get => _ProgressDescription; set => SetProperty(ref _ProgressDescription, value, nameof(ProgressDescription)); }

        private string _MainMessageText;
        public string MainMessageText { get => _MainMessageText; set => SetProperty(ref _MainMessageText, value, nameof(MainMessageText)); }

        private bool _NavigationCommandEnabled;
        public bool NavigationCommandEnabled { get => _NavigationCommandEnabled; set => SetProperty(ref _NavigationCommandEnabled, value, nameof(NavigationCommandEnabled)); }

        private bool _NavigationCommandRetryEnabled;
        public bool NavigationCommandRetryEnabled { get => _NavigationCommandRetryEnabled; set => SetProperty(ref _NavigationCommandRetryEnabled, value, nameof(NavigationCommandRetryEnabled)); }

        private bool _NavigationCommandSkipEnabled;
        public bool NavigationCommandSkipEnabled { get => _NavigationCommandSkipEnabled; set => SetProperty(ref _NavigationCommandSkipEnabled, value, nameof(NavigationCommandSkipEnabled)); }



        #endregion

        /// <summary>
        /// One SyncService per view model; its SyncEvent handler is attached in the constructor and
        /// never detached.
        /// </summary>
        private SyncService _SyncService;

        public WelcomePageViewModel()
        {

            _SyncService = new SyncService();

            // After construction the main navigation button is disabled, and Retry and Skip stay
            // hidden until a sync error shows them.
            NavigationCommandEnabled = true;
            NavigationCommandRetryEnabled = false;
            NavigationCommandSkipEnabled = false;
            _SyncService.SyncEvent += _SyncService_SyncEvent;
            NavigationCommandEnabled = false;
            MainMessageText = "Downloading Updates";

        }

        private void _SyncService_SyncEvent(object sender, SyncEventArgs e)
        {
            // A false HasConnectionState selects the connectivity message, and both error paths
            // enable Retry and Skip. Events without an error just show their Message text.
            if (e.HasError)
            {
                if (!e.HasConnectionState)
                {
                    MainMessageText = "Make sure you are connected to the internet and retry.";
                }
                else
                {
                    MainMessageText = "Retry, there was an error getting updates.";
                }
                NavigationCommandRetryEnabled = true;
                NavigationCommandSkipEnabled = true;

            }
            else
            {
                MainMessageText = e.Message;
            }
        }

        /// <summary>
        /// Call this if you want to start anytime
        /// </summary>

        public async Task Start()
        {
            // Runs the sync without the completion check or the "showMap" message that the
            // appearing handlers add.
            await _SyncService.SyncAllData(true, false, true);

        }

        /// <summary>
        /// "showMap" is sent after the awaited sync returns, unless an error event raised during it
        /// left Retry shown.
        /// </summary>
        internal async Task OnAppearingAsync()
        {
            await _SyncService.SyncAllData(true, false, true);
            if (NavigationCommandRetryEnabled)
                return;

            ProgressDescription = "Download Complete.  Let's Walk!";
            MessagingCenter.Send(this, "showMap", "");

        }

        /// <summary>
        /// Same steps as OnAppearingAsync.
        /// </summary>
        internal async Task OnAppearing()
        {
            await _SyncService.SyncAllData(true, false, true);
            if (NavigationCommandRetryEnabled)
                return;

            ProgressDescription = "Download Complete.  Let's Walk!";
            MessagingCenter.Send(this, "showMap", "");

        }
        public ICommand NavigationCommand
        {
            get
            {
                // A new Command is created on every read of this property. The parameter is
                // matched as a string, so anything else, including null, does nothing.
                return new Command(async value =>
                {
                    switch (value as string)
                    {
                        case "Next":
                            NavigationCommandEnabled = false;
                            MainMessageText = "Downloading Updates";
                            // Next and Retry only rerun the sync; neither sends "showMap"
                            // afterwards.
                            await _SyncService.SyncAllData(true, false, true);
                            break;
                        case "Retry":
                            // Retry and Skip are hidden before syncing again, so a new error event
                            // can show them afresh.
                            NavigationCommandRetryEnabled = false;
                            NavigationCommandSkipEnabled = false;
                            await _SyncService.SyncAllData(true, false, true);
                            break;
                        case "Skip":
                            MessagingCenter.Send(this, "showMap", "");
                            break;

                    }
                });
            }
        }

    }
}
