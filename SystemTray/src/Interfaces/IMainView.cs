/*
 * Lays out the two directions of traffic between the main window and its model: user actions leave
 * the view through settable delegate properties, and the model pushes state back through the
 * update and enable/disable methods. Actions that act on one item carry a string argument, menu
 * and save-locally actions carry their own objects, and the help, settings and VO actions carry
 * nothing.
 */
using System;
using System.Windows.Threading;
using SystemTray.Enums;

namespace SystemTray.Interfaces {
    /// <summary>
    /// Main window contract. The model assigns these callbacks to receive user actions.
    /// </summary>
    public interface IMainView : IView {
        // Events
        Action SyncClicked { get; set; }
        Action CheckinClicked { get; set; }
        Action UndoCheckoutClicked { get; set; }
        Action LogoutClicked { get; set; }
        Action<MenuItem> MenuItemClicked { get; set; }
        Action<string> OnSuccessfulLogin { get; set; }
        Action<string> OpenFileHandler { get; set; }
        Action<string> OpenPathHandler { get; set; }
        Action<string> RemoveProgressItemHandler { get; set; }
        Action<string> LinkedAcctClicked { get; set; }
        Action<string> CheckinNewClicked { get; set; }
        Action<SaveLocallyInfo> SaveLocallyClicked { get; set; }

        Action HelpClicked { get; set; }
        Action SettingsClicked { get; set; }
        Action VOClicked { get; set; }

        // Methods
        void ForceLoginDisplay();
        void SuccessfulLoginResponse();
        void NoPermissionResponse();
        void SetInitialSort();
        void Refresh();
        void RefreshButtons();
        /// <summary>
        /// The avatar arrives as a Base64 string rather than as raw bytes.
        /// </summary>
        void UpdateImage(string base64Avatar);
        void UpdateCompany(string displayName, string companyDisplay);
        /// <summary>
        /// Takes first and last name separately, not a single display name.
        /// </summary>
        void UpdateInitials(string firstName, string lastName);
        void addUserLogin(string firmName, string acctName, string userID);
        void disableMultiUser();
        void clearLinkedAccts();
        void disableSettings();
        void disableVO();
        void enableMultiUser();
        void clearAvatar();

        // Properties
        Dispatcher ThreadDispatcher { get; }

        // Methods 
        OpenLocalAccess OpenAccess();
    }
}
