using System;
using System.Threading.Tasks;
using SOLRIFENEndpoints.SOLRIFEN.DTOs;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// Edit locks on storage items, at Route(SolbenorEndpoints) + "/api/storage/v1/locks/&lt;id&gt;".
    /// A lock records who holds it (createdBy, the user's contact id); the service refuses a
    /// lock that another user holds.
    /// </summary>
    public class LockEndpoints : BlueMoonEndpoint
    {
        private const string LockType = "master";
        private const string LockContext = "desktop";

        private static string LockUri(string itemId)
        {
            return SessionManager.Route(RoutingTableTypes.SolbenorEndpoints) + "/api/storage/v1/locks/" + Uri.EscapeDataString(itemId);
        }

        /// <summary>
        /// Locks the item for the signed-in user (again, if the user holds it already). Faults
        /// when another user holds it.
        /// </summary>
        public static Task CreateLock(string itemId)
        {
            var dto = new CreateLockDto { Type = LockType, IsContainer = false, Context = LockContext };
            return new HttpClientWrapper().PostAsync<CreateLockDto, ItemLockRoot>(LockUri(itemId), dto);
        }

        public static bool CanCreateLock(string itemId)
        {
            return IsUnlockedOrOwnLock(itemId);
        }

        /// <summary>
        /// Without locking on this document (postLockEnable false) there is no lock to respect.
        /// </summary>
        public static bool CanSyncItem(string itemId, bool postLockEnable)
        {
            return !postLockEnable || IsUnlockedOrOwnLock(itemId);
        }

        /// <summary>
        /// Releases the signed-in user's lock; throws when the service refuses.
        /// </summary>
        public static void DeleteLock(string itemId)
        {
            new HttpClientWrapper().DeleteSync(LockUri(itemId)).Dispose();
        }

        /// <summary>
        /// A failed lookup counts as locked, so callers report a lock failure.
        /// </summary>
        private static bool IsUnlockedOrOwnLock(string itemId)
        {
            try
            {
                SOLRIFENItemLock itemLock = new HttpClientWrapper().Get<ItemLockRoot>(LockUri(itemId))?.data?.master;
                return itemLock == null || string.Equals(itemLock.createdBy, AuthorizationSingleton.Instance.UserId, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                Log.Instance.WriteWithMethodName("Reading the lock of " + itemId + " failed: " + e.Message);
                return false;
            }
        }
    }
}
