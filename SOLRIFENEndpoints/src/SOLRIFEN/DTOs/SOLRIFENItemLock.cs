/*
 * Lock response shape: ItemLockRoot.data holds a LockInfo whose master field carries the lock's
 * reason, creator and context.
 */
using Newtonsoft.Json;

namespace SOLRIFENEndpoints.SOLRIFEN.DTOs
{
	public class LockInfo
	{
		public SOLRIFENItemLock master;
	}

	public class ItemLockRoot
	{
		public LockInfo data { get; set; }
	}



	public class SOLRIFENItemLock
	{
		public string reason { get; set; }
		public string createdBy { get; set; }
		public string context { get; set; }
	}
}
