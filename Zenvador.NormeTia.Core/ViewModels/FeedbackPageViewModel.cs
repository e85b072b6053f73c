/*
 * Collects a comment and an email address from the feedback page and stores them as a user comment
 * row when SendCommand runs. The save attaches the device platform, a user id from app settings
 * and, when the trail service resolved, a location string. It blocks until the database call
 * returns. The outcome is shown through the message properties, and a successful save sends a
 * "sync" message.
 */
namespace Zenvador.NormeTia.Core.ViewModels
{
    using Autofac;
    using Zenvador.NormeTia.Core.Helpers;
    using Zenvador.NormeTia.Core.Models;
    using Zenvador.NormeTia.Core.Models.UserData;
    using Zenvador.NormeTia.Core.Services;
    using Microsoft.AppCenter.Crashes;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class FeedbackPageViewModel : ViewModelBaseModel
    {
        /// <summary>
        /// Supplies the U_ID stamped on each new comment.
        /// </summary>
        AppSettingsStore appSettings = new AppSettingsStore();

        public string _PageNmae;

        public string _EmailAddress;

        public string _CommentMessage;

        public string _MessageColor;

        public string _MessageContent;

        public string _MessageTextColor;
        public bool _ShowMessage;
        ITrailService _trailService;

        public ICommand SendCommand { get; private set; }

        public bool ShowMessage
        {
            get => _ShowMessage;

            set => SetProperty(ref _ShowMessage, value);
        }

        public string MessageTextColor
        {
            get => _MessageTextColor;

            set => SetProperty(ref _MessageTextColor, value);

        }
        public string MessageContent
        {
            get => _MessageContent;

            set => SetProperty(ref _MessageContent, value);
        }
        public string MessageColor
        {
            get => _MessageColor;

            set => SetProperty(ref _MessageColor, value);
        }

        public string CommentMessage
        {
            get => _CommentMessage;

            set => SetProperty(ref _CommentMessage, value);
        }
        public string EmailAddress
        {
            get => _EmailAddress;

            set => SetProperty(ref _EmailAddress, value);
        }
        public string PageNmae
        {
            get => _PageNmae;

            set => SetProperty(ref _PageNmae, value);
        }

        public FeedbackPageViewModel()
        {
            _trailService = IoC.Container.Resolve<ITrailService>();

            ShowMessage = false;
            MessageTextColor = "White";
            MessageContent = string.Empty;
            MessageColor = "Transparent";
            PageNmae = "Feedback";
            // SendCommand takes no parameter and runs SaveCommentData on the calling thread.
            SendCommand = new Command(SaveCommentData);
        }

        private void SaveCommentData()
        {
            // CreatedAt is taken in UTC, and each comment starts unprocessed with status "Not
            // Processed".
            UserCommentEntity newComment =
               new UserCommentEntity
            {
                CommentMessage = this.CommentMessage,
                EmailAddress = this.EmailAddress,
                CreatedAt = DateTime.UtcNow,
                Processsed = false,
                Status = "Not Processed",
                U_Id = appSettings.U_ID,
                DevicePlatform = DeviceInfo.Platform.ToString()
            };

            try
            {
                //// get user location
                if (_trailService != null)
                {
                    // The location lookup runs on a thread-pool task and is waited on
                    // synchronously. The command does not return until both the lookup and the
                    // save have finished.
                    newComment.L_Loc = Task.Run(async () =>
           {
               return await _trailService.GetLocString(true);
           }).GetAwaiter().GetResult();
                }

                Task.Run(async () =>
                {
                    return await AppService.UserDatabase.SaveUserCommentEntityAsync(newComment, true);
                }).Wait();
            }
            catch (Exception ex)
            {
                // Exceptions from either the location lookup or the save end up here. The error
                // report carries the typed text, the email and the user id.
                var properties = new Dictionary<string, string>
                {
                    { "CommentMessage", this.CommentMessage },
                    { "EmailAddress", this.EmailAddress },
                    { "CreatedAt", DateTime.UtcNow.ToString() },
                    { "U_Id", newComment.U_Id }
                };
                Crashes.TrackError(ex, properties);
                // Nothing was stored, so the typed text stays for another try.
                MessageContent = $"Comment Not Saved";
                ShowMessage = true;
                return;
            }

            // The input fields are cleared only after a successful save, ready for a new comment.
            EmailAddress = string.Empty;
            CommentMessage = string.Empty;

            MessageColor = "Transparent";
            MessageContent = $"Comment Saved";
            ShowMessage = true;

            // Sent last, after the success message is set, so subscribers to "sync" learn that a
            // new comment row exists.
            MessagingCenter.Send(this, "sync", "sync");
        }

        public void OnAppearing()
        {

        }
    }
}
