/*
 * Contract for the tray's main model. It offers document actions keyed by a string id: open, sync,
 * check in, save locally and remove. It also exposes the collections and user fields a view binds
 * to. Progress entries can be tracked through an optional progressId and updated or removed in
 * batches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SOLRIFENEndpoints.SecurityServices.DTOs;
using SystemTray.HelperClasses;

namespace SystemTray.Interfaces {
    public interface IMainModel : IModel {
        // Methods
        void AddAndOpenNewDocumentFromUrl(OpenDocumentRequest d);
        void SyncFileToSolbenor(string id, bool postLockEnable);
        void CheckinFileToSolbenor(string id, bool postLockEnable);
        /// <summary>
        /// progressId is optional and defaults to null.
        /// </summary>
        void Open(string name, string description, string progressId = null);
        void OpenDocumentPath(string id);
        void OpenHelp();
        void OpenSettings();
        void OpenSolbenor();
        void CheckinNewFileToSolbenor(string name);
        void SaveFileLocally(SaveLocallyInfo saveLocInfo);
        void UpdateMenuItems();

        // Properties
        System.Windows.Forms.Control ParentControl { get; set; }
        List<SOLRIFENDocument> MostRecentDocuments { get; }
        Dictionary<string, LinkedAccount> ContactToLinkedID { get; set; }
        ObservableCollection<SOLRIFENGridModel> Documents { get; }
        SolrifenObservableCollection<ProgressGridModel> ProgressItems { get; }
        /// <summary>
        /// A ConcurrentDictionary, so entries can be added or updated from several threads without
        /// external locking.
        /// </summary>
        ConcurrentDictionary<string, int> ModifiedItems { get; }
        List<Action> PostponedActions { get; }
        ObservableCollection<MenuItem> MenuItems { get; }

        // User ID related
        string UserId { get; set; }
        string Username { get; set; }

        // Uri related
        string DocPathConst { get; } // "externalURL" JSON property.
        Uri OpenHelpUri { get; set; }

        void RemoveDocument(string id, string progressId = null);

        void LoadDocuments();
        /// <summary>
        /// Each tuple pairs a string key with the ProgressStatus to apply, so several items change
        /// in one call.
        /// </summary>
        void ChangeProgressItemsStatus(List<Tuple<string, ProgressGridModel.ProgressStatus>> itemsToChange);
        void RemoveProgressItems(List<string> itemsToRemove);
        NotificationModel CurrentNotification { get; set; }
    }
}
