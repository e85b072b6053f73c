/*
 * A Xamarin.Forms Grid control that lists the comments for one entity and lets the user sign in or
 * create an account and then post a comment. OnAppearing resolves the trail and authentication
 * services, loads comments from the synced user database and the local database, and shows the
 * login or logout controls from the stored login flag. The login and create-account commands write
 * the returned profile into appSettings and flip the two visibility flags. Saving builds a
 * TrailUserCommentEntity from the entry text, that profile and the entity fields, stores it, then
 * reloads the list.
 */
using Autofac;
using Zenvador.NormeTia.Core.Helpers;
using static Zenvador.NormeTia.Core.Helpers.Constants;
using Zenvador.NormeTia.Core.Models;
using Zenvador.NormeTia.Core.Models.UserData;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.Services.Authentication;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zenvador.NormeTia.Core.Views.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentControl : Grid
    {
        /// <summary>
        /// Stays null until OnAppearing resolves it; saving checks for null and then leaves the
        /// comment's location unset.
        /// </summary>
        private ITrailService _trailService;
        /// <summary>
        /// Resolved only in OnAppearing, and both authentication commands call it without a null
        /// check, so they rely on OnAppearing having run first.
        /// </summary>
        private IAuthenticationService _auths;

        public static readonly BindableProperty EntityIdProperty = BindableProperty.Create("Text", typeof(long), typeof(CommentControl), 0L, BindingMode.TwoWay);
        /// <summary>
        /// ShowLogin and ShowLogout read and write through these two properties, which both default
        /// to false, so neither control is marked visible until OnAppearing or an authentication
        /// command sets them.
        /// </summary>
        public static readonly BindableProperty ShowLoginProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(CommentControl), false, BindingMode.OneWay);
        public static readonly BindableProperty ShowLogoutProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(CommentControl), false, BindingMode.OneWay);
        /// <summary>
        /// Backs Text. Changes reach the Entry through the OnPropertyChanged override below, which
        /// compares against this property's name.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(CommentControl), null, BindingMode.OneWay);

        /// <summary>
        /// Refresh and save read this field directly, so changing EntityId after OnAppearing does
        /// not reload the list until another refresh runs.
        /// </summary>
        private long _EntityId { get; set; }
        /// <summary>
        /// Copied unchanged into every saved comment, with a default of 0.
        /// </summary>
        private double _EntityLatitude;
        private double _EntityLongitude;
        /// <summary>
        /// Together with _EntityId, this selects which comments both database queries return and is
        /// stamped onto new comments.
        /// </summary>
        private EntityType _EntityType;
        private ObservableCollection<CommentViewModel> _Items;
        private string _EntityIdStr;
        private string _LastRefreshedAt;

        /// <summary>
        /// The services are resolved before the refresh so that a later save or login finds them
        /// set. The login flags are read only after the comments have loaded.
        /// </summary>
        internal async Task OnAppearing()
        {
            _trailService = IoC.Container.Resolve<ITrailService>();
            _auths = IoC.Container.Resolve<IAuthenticationService>();

            await RefreshCommentsAsync();

            ShowLogout = appSettings.IsLoggedIn;
            ShowLogin = !appSettings.IsLoggedIn;

            // Copies the bound Text into the Entry before subscribing, so this initial assignment
            // does not write back through OnTextChanged.
            entry.Text = Text;
            entry.TextChanged += OnTextChanged;

            AnimationView.IsPlaying = true;
            AnimationView.IsEnabled = true;
            AnimationView.Play();
        }
        public long EntityId
        {
            get => _EntityId;
            set
            {
                _EntityId = value;
                OnPropertyChanged();
            }
        }

        public string EntityIdstr
        {
            get => _EntityIdStr;
            set
            {
                _EntityIdStr = value;
                OnPropertyChanged();
            }
        }

        public EntityType EntityType
        {
            get => _EntityType;
            set
            {
                _EntityType = value;
                OnPropertyChanged();
            }
        }

        public string LastRefreshedAt
        {
            get => _LastRefreshedAt;
            set
            {
                _LastRefreshedAt = value;
                OnPropertyChanged();
            }
        }

        public ICommand LoginCommand
        {
            get;
            private set;
        }

        public ICommand CreateAccountCommand
        {
            get;
            private set;
        }

        public ICommand SaveCommentCommand
        {
            get;
            private set;
        }

        public bool ShowLogin
        {
            get => (bool)GetValue(ShowLoginProperty);
            set
            {
                SetValue(ShowLoginProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ShowLogout
        {
            get => (bool)GetValue(ShowLogoutProperty);
            set
            {
                SetValue(ShowLogoutProperty, value);
                OnPropertyChanged();
            }
        }

        public ObservableCollection<CommentViewModel> Items
        {
            get => _Items;
            set
            {
                _Items = value;
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// One list row. Server and local comments map to it the same way: the author's A_TrailName
        /// becomes UserName and the comment message becomes StatusMessage.
        /// </summary>
        public class CommentViewModel
        {
            public string UserName
            {
                get;
                set;
            }

            /// <summary>
            /// Display text from the default DateTime.ToString of the stored value. CreatedAt
            /// itself is kept for sorting.
            /// </summary>
            public string CreatedAtText
            {
                get;
                set;
            }

            public DateTime CreatedAt
            {
                get;
                set;
            }

            public string StatusMessage
            {
                get;
                set;
            }
        }


        AppSettingsStore appSettings = new AppSettingsStore();
        /// <summary>
        /// The command properties raise no change notification, so they and the collection are
        /// assigned before InitializeComponent loads the XAML that binds to them.
        /// </summary>
        public CommentControl()
        {
            LoginCommand = new Command(LoginCommandAction);
            CreateAccountCommand = new Command(CreateAccountCommandAction);
            SaveCommentCommand = new Command(SaveCommentCommandAction);
            _Items = new ObservableCollection<CommentViewModel>();
            InitializeComponent();

        }

        /// <summary>
        /// Rebuilds the shared collection in place rather than replacing it. The ListView stays
        /// bound to the same instance and updates through collection notifications. Clearing comes
        /// after the reads, so overlapping refreshes each leave one copy of the list.
        /// </summary>
        private async Task RefreshCommentsAsync()
        {
            // Only the first sync record for the comment table is used. If there is none,
            // LastRefreshedAt keeps its previous value.
            var syncEntity = (await AppService.Database.GeLocalSyncEntityByTableNameAsync("TrailUserCommentEntity")).FirstOrDefault();
            if (syncEntity != null)
            {
                // Falls back to the request date when no update time was recorded. For example, an
                // update 2 hours ago gives a string that starts with "Refreshed", followed by the
                // TimeAgo text and then the full local time.
                var lastUpdated = syncEntity.LastUpdatedAt.HasValue ? syncEntity.LastUpdatedAt.Value : syncEntity.LastRequestDate;
                LastRefreshedAt = $"Refreshed {lastUpdated.LocalDateTime.TimeAgo()} at {lastUpdated.ToLocalTime().ToString()}";
            }

            // Comments already held in the user database for this entity.
            var commentData = await AppService.UserDatabase.GetAllTrailUserCommentEntityForCommentControlAsync(_EntityType, _EntityId);

            // Comments held in the local database for the same entity. Both sets are merged below
            // without removing duplicates.
            var localCommentData =await AppService.Database.GetAllLocalTrailUserCommentEntityForCommentControlAsync(_EntityType, _EntityId);

            var itemList = new List<CommentViewModel>();

            foreach (var c in commentData)
                itemList.Add(new CommentViewModel
                {
                    CreatedAt = c.CreatedAt,
                    CreatedAtText = c.CreatedAt.ToString(),
                    StatusMessage = c.CommentMessage,
                    UserName = c.A_TrailName
                });

            foreach (var c in localCommentData)
                itemList.Add(new CommentViewModel
                {
                    CreatedAt = c.CreatedAt,
                    CreatedAtText = c.CreatedAt.ToString(),
                    StatusMessage = c.CommentMessage,
                    UserName = c.A_TrailName
                });

            //add to de observable
            _Items.Clear();
            // Newest first across both sources. A local comment at 10:00 is placed above a server
            // comment at 09:00.
            foreach (var item in itemList.OrderByDescending(x => x.CreatedAt))
            {
                _Items.Add(item);
            }
        }

        /// <summary>
        /// Pushes typed text into the bindable Text. The override then writes the same string back
        /// to the Entry, and setting a bindable property to an equal value raises no further
        /// change, so the two do not loop.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Text = e.NewTextValue;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Any change notification named like TextProperty pushes Text into the Entry, whether
            // it came from a binding, the setter or OnTextChanged.
            if (propertyName == TextProperty.PropertyName)
                entry.Text = Text;
        }

        /// <summary>
        /// Runs as async void, so only MsalException is caught here. Any other exception from
        /// sign-in escapes the command.
        /// </summary>
        private async void LoginCommandAction(object obj)
        {

            UserContext uc = null;
            try
            {
                // A cancelled or failed MSAL sign-in is treated the same as no user: uc stays
                // null.
                uc = await _auths.SignInAsync();
            }
            catch (MsalException)
            {
            }

            if (uc != null)
            {
                // The logged-in flag comes from the returned context rather than being forced to
                // true.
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
                // On failure only the flag is cleared. The profile fields from any earlier login
                // are left in appSettings.
                appSettings.IsLoggedIn = false;
            }

            ShowLogout = appSettings.IsLoggedIn;
            ShowLogin = !appSettings.IsLoggedIn;
        }

        /// <summary>
        /// Posts the current Entry text for the current entity. Nothing here checks login state or
        /// empty text, and Text is not cleared after a successful save.
        /// </summary>
        private async void SaveCommentCommandAction(object obj)
        {
            TrailUserCommentEntity newComment = new TrailUserCommentEntity();
            newComment.CommentMessage = Text;

            newComment.A_EmailAddress = appSettings.EmailAddress;
            newComment.A_FamilyName = appSettings.FamilyName;
            newComment.A_GivenName = appSettings.GivenName;
            newComment.A_Name = appSettings.Name;
            newComment.A_TrailName = appSettings.TrailName;
            newComment.A_U_Id = appSettings.UserIdentifier;

            newComment.EntityId = _EntityId;
            newComment.EntityLatitude = _EntityLatitude;
            newComment.EntityLongitude = _EntityLongitude;
            newComment.EntityType = _EntityType;

            // Stored in UTC and marked not processed, so the new comment starts in the unprocessed
            // state.
            newComment.CreatedAt = DateTime.UtcNow;
            newComment.Processsed = false;
            newComment.Status = "Not Processed";
            newComment.U_Id = appSettings.U_ID;
            newComment.DevicePlatform = DeviceInfo.Platform.ToString();

            try
            {
                // Location is added only when OnAppearing has resolved the trail service.
                if (_trailService != null)
                    newComment.L_Loc = await _trailService.GetLocString(true);

                await AppService.UserDatabase.SaveTrailUserCommentEntityAsync(newComment, true);
                // The reload shows the new comment at the top, because it has the latest
                // CreatedAt.
                await RefreshCommentsAsync();
            }
            catch (System.Exception ex)
            {
                // Failures in the location lookup, the save or the reload all end here. They are
                // reported to App Center with the comment text, email, time and user id, and are
                // not rethrown.
                var properties = new Dictionary<string, string> {
                                    { "CommentMessage", Text },
                                    { "EmailAddress", appSettings.EmailAddress },
                                    {"CreatedAt",  DateTime.UtcNow.ToString()},
                                    {"U_Id", newComment.U_Id}
                                   };
                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Same flow as LoginCommandAction, but it calls the account-creation sign-up instead. An
        /// MsalException likewise leaves the user logged out.
        /// </summary>
        private async void CreateAccountCommandAction(object obj)
        {
            UserContext uc = null;
            try
            {
                uc = await _auths.CreateAccountAsync();
            }
            catch (MsalException)
            {
            }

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

            ShowLogout = appSettings.IsLoggedIn;
            ShowLogin = !appSettings.IsLoggedIn;
        }
    }
}
