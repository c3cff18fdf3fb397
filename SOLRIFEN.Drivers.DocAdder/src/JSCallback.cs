/*
 * Calls a script function that was handed in as a plain object, going through COM IDispatch.
 * ExecuteAsync casts the target to the local IDispatch declaration and invokes its default member
 * as a function. The call runs synchronously, and ExecuteAsync then returns an already completed
 * task.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Security.Permissions;


namespace SOLRIFEN.Drivers.DocAdder
{
	//utility class that helps us call JS functions that are passed to us as arguments
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class JSCallback : IJSCallback
	{
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), SuppressUnmanagedCodeSecurity, Guid("00020400-0000-0000-C000-000000000046")]
		internal interface IDispatch
		{
			[SecurityCritical]
			void Invoke(
				 int dispIdMember,
				 ref Guid riid,
				 int lcid,
				 System.Runtime.InteropServices.ComTypes.INVOKEKIND wFlags,
				 ref System.Runtime.InteropServices.ComTypes.DISPPARAMS pDispParams,
				 IntPtr pvarResult,
				 IntPtr pExcepInfo,
				 IntPtr puArgErr);
		}
		object target;
		// A script function object runs through its default member.
		const int DISPID_VALUE = 0;
		/// <summary>
		/// The standard Windows locale id for the user's default locale.
		/// </summary>
		const int LOCALE_USER_DEFAULT = 0x0400;
		/// <summary>
		/// A field rather than a constant because Invoke takes it by ref.
		/// </summary>
		Guid IID_NULL = Guid.Empty;
		public JSCallback(object target)
		{
			this.target = target;
		}
		/// <summary>
		/// A null target is a no-op. The call blocks until the script returns, so the task is
		/// already complete when handed back.
		/// </summary>
		public Task ExecuteAsync(params object[] parms)
		{
			if (target == null)
			{
				return Task.CompletedTask;
			}
			IDispatch dispatch = target as IDispatch;
			System.Runtime.InteropServices.ComTypes.DISPPARAMS dispParams = new System.Runtime.InteropServices.ComTypes.DISPPARAMS();
			// Null result and exception-info pointers mean any return value or script error detail
			// is not collected.
			dispatch.Invoke(
				DISPID_VALUE,
				ref IID_NULL,
				LOCALE_USER_DEFAULT,
				System.Runtime.InteropServices.ComTypes.INVOKEKIND.INVOKE_FUNC,
				ref dispParams,
				IntPtr.Zero,
				IntPtr.Zero,
				IntPtr.Zero);

			return Task.CompletedTask;
		}
	}
}
