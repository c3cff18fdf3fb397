using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using SOLRIFENEndpoints.Share;
using SystemTray.Properties;

namespace SystemTray
{
    public class SettingsModel : ISettingsModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Data sharing starts on and the activity log starts off.
        /// </summary>
        private bool _enableDataSharing = true;
        private bool _enableActivityLog;

        /// <summary>
        ///     Whether to share data with the Filter Service and ML models to help improve the knowledge about documents and the
        ///     catagories they map to.
        /// </summary>
        public bool EnableDataSharing
        {
            get
            {
                return _enableDataSharing;
            }

            // The confirmation appears only when sharing is switched on; switching it off needs no
            // prompt.
            set
            {
                if (_enableDataSharing != value)
                {
                    _enableDataSharing = value;
                    // The new value is stored before the prompt. If the user answers No, it is
                    // reset to false.
                    if (_enableDataSharing &&
                        MessageBoxResult.No == MessageBox.Show(Resources.EnableDataSharingWarning,
                            Resources.ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Warning))
                    {
                        _enableDataSharing = false;
                    }

                    // This fires even when the prompt reverted the value. A bound checkbox has
                    // already ticked itself, and the notice makes it re-read false.
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        ///     The other applications on the local machine that may share data with this application.
        /// </summary>
        public ObservableCollection<ShareApplication> ShareApplications { get; set; }

        /// <summary>
        ///     Whether to log all User Cabinet activity for this machine so that High Volumes of Low Value actions can be detected.
        /// </summary>
        public bool EnableActivityLog
        {
            get
            {
                return _enableActivityLog;
            }

            set
            {
                if (_enableActivityLog != value)
                {
                    _enableActivityLog = value;
                    NotifyPropertyChanged();
                }
            }
        }

        #region Property Changed Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Property Changed Implementation
    }
}
