using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zenvador.NormeTia.Core.ViewModels;

namespace Zenvador.NormeTia.Core.Models
{
    /// <summary>
    /// One map pack row of DownloadOfflineMapsPage. It keeps the members and the StatusMessage
    /// rules of OfflineDownloadItem2 and raises PropertyChanged, so the row follows the download.
    /// </summary>
    public class OfflineDownloadItem : OfflineDownloadItem2, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public new double PercentDone
        {
            get => base.PercentDone;
            set
            {
                base.PercentDone = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        public new string DownloadStatus
        {
            get => base.DownloadStatus;
            set
            {
                base.DownloadStatus = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
