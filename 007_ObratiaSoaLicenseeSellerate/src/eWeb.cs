/*
 * Wraps a native licensing engine for validating, activating, deactivating and confirming serial
 * numbers and for checking for updates. Managed strings become null-terminated UTF-8 buffers in
 * unmanaged memory. Instance methods record each buffer in the shared pool list under a lock on
 * this, while the static methods use a local list that they free before returning. Non-negative
 * native results are returned or ignored, and negative ones are turned into a COMException by
 * CheckResult. Buffers from instance calls stay allocated until Dispose or ReleasePool frees them
 * all together, so pointers given to the native side remain valid until then.
 */
using Obratia.Soa.License;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Obratia.Soa.License.eSellerate
{
	#region Constants and Enumerations
	/// <summary>
	/// Each value is cast to int and passed straight to the native calls. FALSE and TRUE are
	/// aliases that share the numeric values of No and Yes.
	/// </summary>
	public enum AskToConnect
	{
		No = 0,
		Yes = 1,
		YesButNoManualActivation = 2,
		FALSE = No,
		TRUE = Yes,
	}
	#endregion

	public partial class eWeb : IDisposable
	{
		#region Fields
		/// <summary>
		/// Holds the addresses of every buffer allocated for instance calls, so they can all be
		/// freed in one pass.
		/// </summary>
		List<IntPtr> pool;
		#endregion

		#region Methods

		#region Private

		/// <summary>
		/// Frees the pool without taking the lock, unlike the parameterless ReleasePool.
		/// </summary>
		private void ReleaseResources()
		{
			ReleasePool(pool);
		}
		#endregion

		#region Private
		/// <summary>
		/// Null or empty input yields a null pointer and allocates nothing. Otherwise the block is
		/// one byte longer than the UTF-8 byte count, not the character count. For example, "AB-1"
		/// encodes to 4 bytes, so 5 bytes are allocated and the fifth is the terminating zero.
		/// </summary>
		private static unsafe sbyte* StringToPtr(string @string, List<IntPtr> pool)
		{
			if (string.IsNullOrEmpty(@string))
			{
				return null;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(@string);
			IntPtr data, mem;
			mem = Marshal.AllocHGlobal(bytes.Length + 1);
			data = mem;
			// The block is recorded before it is filled, so a later ReleasePool frees it even if
			// the copy throws.
			pool.Add(mem);
			Marshal.Copy(bytes, 0, data, bytes.Length);
			Marshal.WriteByte(data, bytes.Length, 0);
			return (sbyte*)data.ToPointer();
		}
		#endregion

		#region Private
		/// <summary>
		/// Takes the lock on this around the pool insert, because List&lt;IntPtr&gt; has no
		/// synchronization of its own.
		/// </summary>
		private unsafe sbyte* StringToPtr(string @string)
		{
			Monitor.Enter(this);
			sbyte* ptr = StringToPtr(@string, pool);
			Monitor.Exit(this);
			return ptr;
		}
		#endregion

		#region Private
		/// <summary>
		/// Frees each recorded block and then empties the list, so calling it a second time frees
		/// nothing. A null list is skipped.
		/// </summary>
		private static void ReleasePool(List<IntPtr> pool)
		{
			if (pool != null)
			{
				int index = 0;
				if (index < pool.Count)
				{
					do
					{
						Marshal.FreeHGlobal(pool[index]);
						index++;
					}
					while (index < pool.Count);
				}
				pool.Clear();
			}
		}
		#endregion

		#region Private
		private void ReleasePool()
		{
			Monitor.Enter(this);
			ReleasePool(pool);
			Monitor.Exit(this);
		}
		#endregion

		#region Private
		/// <summary>
		/// Non-negative results return without effect. Each listed negative code selects a fixed
		/// message, and several codes share one message. Any other negative code falls to the
		/// general-failure text.
		/// </summary>
		private void CheckResult(int result)
		{
			if (result < 0)
			{
			   
				string msg;
				switch (result)
				{
					case unchecked((int)0xE0000004):
					{
						msg = "Purchase incomplete.";
						break;
					}
					case unchecked((int)0xE0010004):
					{
						msg = "The eSellerate engine could not be installed.";
						break;
					}
					case unchecked((int)0xE0A25012):
					{
						msg = "Activation request denied.";
						break;
					}
					case unchecked((int)0xE0050004):
					case unchecked((int)0xE0C25001):
					case unchecked((int)0xE0D25001):
					{
						msg = "This serial number does not exist within the eSellerate system.";
						break;
					}
					case unchecked((int)0xE0020000):
					{
						msg = "Server connection failure.";
						break;
					}
					case unchecked((int)0xE0050006):
					case unchecked((int)0xE0C25003):
					case unchecked((int)0xE0D25003):
					{
						msg = "The serial number has been blacklisted.";
						break;
					}
					case unchecked((int)0x80010106):
					{
						msg = "The eSellerate engine can only be used on a thread that has been initialized as a single-threaded apartment (STA).";
						break;
					}
					case unchecked((int)0xE0D25006):
					{
						msg = "Missing activation key.";
						break;
					}
					case unchecked((int)0xE0050007):
					case unchecked((int)0xE0C25004):
					case unchecked((int)0xE0D25004):
					{
						msg = "The serial number is associated with an invalid order.";
						break;
					}
					case unchecked((int)0xE0D25010):
					{
						msg = "No such activation key.";
						break;
					}
					case unchecked((int)0xE0050002):
					{
						msg = "The format of the activation key is invalid.";
						break;
					}
					case unchecked((int)0xE0050008):
					{
						msg = "The number of activations allowed for the serial number has been exceeded.";
						break;
					}
					case unchecked((int)0xE0D25011):
					{
						msg = "Deactivation limit exceeded.";
						break;
					}
					case unchecked((int)0xE0050000):
					case unchecked((int)0xE0D25007):
					{
						msg = "The current machine does not match the machine used to activate the serial number.";
						break;
					}
					case unchecked((int)0xE0050001):
					case unchecked((int)0xE0D25008):
					{
						msg = "The serial number was not activated on the current machine.";
						break;
					}
					case unchecked((int)0xE0050009):
					case unchecked((int)0xE0D25009):
					{
						msg = "The serial numnber is not unique.";
						break;
					}
					case unchecked((int)0xE005000C):
					{
						msg = "The operation was cancelled.";
						break;
					}
					default:
					{
						msg = "General eSellerate engine failure.";
						break;
					}
				}
			  // The raw result becomes the exception's ErrorCode, which lets callers tell apart
			  // codes that share a message.
			  throw new COMException(msg, result);
			}
		}
		#endregion

		#region API
		/// <summary>
		/// Returns the native value unchanged, without passing it through CheckResult.
		/// </summary>
		public static int Today()
		{
		   
			int today = NativeMethods.eWeb_Today();
			return today;
		}
		#endregion

		#region API
		/// <summary>
		/// The output buffer is a separate UTF-8 copy of the input, allocated first, and the native
		/// call writes the standardized form into it. A second copy serves as the input. The result
		/// is read back before ReleasePool frees both buffers.
		/// </summary>
		public static unsafe string StandardizeSerialNumber(string serialNumber)
		{
			List<IntPtr> pool = new List<IntPtr>();
			sbyte* output = StringToPtr(serialNumber, pool);
			NativeMethods.eSellerate_StandardizeSerialNumber(StringToPtr(serialNumber, pool), output);
			string standardized = PtrToString(output);
			ReleasePool(pool);
			return standardized;
		}
		#endregion

		#region API
		/// <summary>
		/// Null or empty keys reach the native side as null pointers. The native short is widened
		/// and returned as is, so callers must interpret its value themselves; CheckResult is not
		/// applied.
		/// </summary>
		public static unsafe int ValidateSerialNumber(string serialNumber, string nameBasedKey, string extraDataKey, string publisherKey)
		{
			List<IntPtr> pool = new List<IntPtr>();
			short result = NativeMethods.eSellerate_ValidateSerialNumber(StringToPtr(serialNumber, pool), StringToPtr(nameBasedKey, pool), StringToPtr(extraDataKey, pool), StringToPtr(publisherKey, pool));
			ReleasePool(pool);
			return result;
		}
		#endregion

		#region API
		/// <summary>
		/// Two specific native codes map to true and false. Any other result goes to CheckResult,
		/// which throws for negatives, so a non-negative unrecognized result returns false.
		/// </summary>
		public unsafe bool SilentCheckForUpdate(string esellerID, string skuRefNum, string previewID, AskToConnect askToConnect, string trackingID)
		{
		   
			Monitor.Enter(this);
			sbyte* tracking =StringToPtr( trackingID,pool);
			Monitor.Exit(this);
		   
			Monitor.Enter(this);
			sbyte* preview = StringToPtr(previewID, pool);
			Monitor.Exit(this);
		   
			Monitor.Enter(this);
			sbyte* @ref = StringToPtr(skuRefNum, pool);
			Monitor.Exit(this);
		   
			Monitor.Enter(this);
			sbyte* id = StringToPtr(esellerID, pool);
			Monitor.Exit(this);
			
			
			// The four buffers stay in the instance pool after this call and are only freed by
			// Dispose or ReleasePool.
			int result = NativeMethods.eWeb_SilentCheckForUpdate(id, @ref, preview, (int)askToConnect, tracking);
			if (result == unchecked((int)0x60000006))
			{
				return true;
			}
			else
			if (result == unchecked((int)0x60000007))
			{
				return false;
			}
			else
			{
				CheckResult(result);
				return false;
			}
		}
		#endregion

		#region API
		/// <summary>
		/// Returns normally only when the native result is non-negative; otherwise CheckResult
		/// throws.
		/// </summary>
		public unsafe void ValidateActivation(string publisherID, string activationID, string serialNumber)
		{
		   
			Monitor.Enter(this);
			sbyte* number = StringToPtr(serialNumber, pool);
			Monitor.Exit(this);
		   
			Monitor.Enter(this);
			sbyte* activation = StringToPtr(activationID, pool);
			Monitor.Exit(this);
		   
			Monitor.Enter(this);
			sbyte* publisher = StringToPtr(publisherID, pool);
			Monitor.Exit(this);
			
			
			int result = NativeMethods.eWeb_ValidateActivation(publisher, activation, number);
			CheckResult(result);
		}
		#endregion

		#region API
		/// <summary>
		/// The native result is returned directly without CheckResult, so negative error codes
		/// reach the caller as ordinary return values.
		/// </summary>
		public unsafe int DateActivation(string publisherID, string activationID, string serialNumber)
		{
			Monitor.Enter(this);
			sbyte* number = StringToPtr(serialNumber, pool);
			Monitor.Exit(this);
		   
			Monitor.Enter(this);
			sbyte* activation = StringToPtr(activationID, pool);
			Monitor.Exit(this);
		   
			Monitor.Enter(this);
			sbyte* publisher = StringToPtr(publisherID, pool);
			Monitor.Exit(this);
			return NativeMethods.eWeb_DateActivation(publisher, activation, number);
		}
		#endregion

		#region API
		/// <summary>
		/// Follows the same pattern as ValidateActivation, additionally passing the connection
		/// choice as its int value.
		/// </summary>
		public unsafe void ActivateSerialNumber(string publisherID, string activationID, string serialNumber, AskToConnect askToConnect)
		{
			Monitor.Enter(this);
			sbyte* number = StringToPtr(serialNumber, pool);
			Monitor.Exit(this);
			Monitor.Enter(this);
			sbyte* activation = StringToPtr(activationID, pool);
			Monitor.Exit(this);
			Monitor.Enter(this);
			sbyte* publisher = StringToPtr(publisherID, pool);
			Monitor.Exit(this);
			
			
			int result = NativeMethods.eWeb_ActivateSerialNumber(publisher, activation, number, (int)askToConnect);
			CheckResult(result);
		}
		#endregion

		#region API
		/// <summary>
		/// Converts five strings into pooled buffers. Empty title or option strings arrive at the
		/// native side as null pointers.
		/// </summary>
		public unsafe void ManualActivateSerialNumber(string publisherID, string activationID, string serialNumber, string titlePreface, string otherOptions)
		{
			Monitor.Enter(this);
			sbyte* options = StringToPtr(otherOptions, pool);
			Monitor.Exit(this);
		   
			Monitor.Enter(this);
			sbyte* preface =StringToPtr( titlePreface, pool);
			Monitor.Exit(this);
		   
			Monitor.Enter(this);
			sbyte* number = StringToPtr(serialNumber, pool);
			Monitor.Exit(this);
		   
			Monitor.Enter(this);
			sbyte* activation = StringToPtr(activationID, pool);
			Monitor.Exit(this);
		   
			Monitor.Enter(this);
			sbyte* publisher = StringToPtr(publisherID, pool);
			Monitor.Exit(this);
			
			int result = NativeMethods.eWeb_ManualActivateSerialNumber(publisher, activation, number, preface, options);
			CheckResult(result);
		}
		#endregion

		#region API
		/// <summary>
		/// Uses the same buffer and error handling as ActivateSerialNumber, but calls the
		/// deactivation entry point.
		/// </summary>
		public unsafe void DeactivateSerialNumber(string publisherID, string activationID, string serialNumber, AskToConnect askToConnect)
		{
			Monitor.Enter(this);
			sbyte* number = StringToPtr(serialNumber, pool);
			Monitor.Exit(this);
			Monitor.Enter(this);
			sbyte* activation = StringToPtr(activationID, pool);
			Monitor.Exit(this);
			Monitor.Enter(this);
			sbyte* publisher = StringToPtr(publisherID, pool);
			Monitor.Exit(this);

			int result = NativeMethods.eWeb_DeactivateSerialNumber(publisher, activation, number, (int)askToConnect);
			CheckResult(result);
		}
		#endregion

		#region API
		/// <summary>
		/// Takes no activation ID. A negative result throws through CheckResult.
		/// </summary>
		public unsafe void ConfirmSerialNumber(string publisherID, string serialNumber, AskToConnect askToConnect)
		{
			Monitor.Enter(this);
			sbyte* number = StringToPtr(serialNumber, pool);
			Monitor.Exit(this);
			Monitor.Enter(this);
			sbyte* publisher = StringToPtr(publisherID, pool);
			Monitor.Exit(this);
			
			
			int result = NativeMethods.eWeb_ConfirmSerialNumber(publisher, number, (int)askToConnect);
			CheckResult(result);
		}
		#endregion

		#region API
		/// <summary>
		/// Hands the pointer to the native release routine. This block is separate from the pool,
		/// which only tracks strings.
		/// </summary>
		public unsafe void DisposeResultData(IntPtr resultData)
		{
			NativeMethods.eWeb_DisposeResultData((byte*)resultData.ToPointer());
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Frees the pool only when disposing is true. A call with false releases nothing.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReleasePool(this.pool);
			}
		}
		#endregion

		public void Dispose()
		{

			this.Dispose(true);
			// Tells the runtime that finalization is no longer needed once the pool has been freed
			// here.
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Constants and Enumerations
		/// <summary>
		/// These public static fields can be reassigned by any caller, which changes the value for
		/// every user of the class.
		/// </summary>
		public static string ObratiaID = "PUBLISHER_ID_PLACEHOLDER";
		/// <summary>
		/// Each of these fields holds a string equal to its own field name.
		/// </summary>
		public static string SkuRefNum = "SkuRefNum";
		public static string PreviewID = "PreviewID";
		public static string RedirectSkuRefnum = "RedirectSkuRefnum";
		public static string Quantity = "Quantity";
		public static string RegistrationName = "RegistrationName";
		public static string SerialNumber = "SerialNumber";
		public static string PromptedValue = "PromptedValue";
		public static string AffiliateID = "AffiliateID";
		public static string ActivationID = "ActivationID";
		public static string ActivationKey = "ActivationKey";
		public static string DownloadURL = "DownloadURL";
		#endregion
	}
}
