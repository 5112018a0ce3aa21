/*
 * Declares the native calls that the eWeb wrappers make, as raw pointers, which is why the class
 * is unsafe. An order is read in a fixed order: eWeb_Purchase fills a result handle,
 * eWeb_GetOrderCount and eWeb_GetOrderItemAttribute read it, and eWeb_DisposeResultData frees it.
 */
using System.Runtime.InteropServices;

namespace Obratia.Soa.License.eSellerate
{
	/// <summary>
	/// Entry points of the native eSellerate engine. Strings go in as zero-terminated UTF-8 and
	/// the int results are the engine's HRESULTs, read by eWeb.CheckResult.
	/// </summary>
	internal static unsafe class NativeMethods
	{
		/// <summary>
		/// Every import names this one library; with no extension given, the runtime's loader adds
		/// the platform's suffix.
		/// </summary>
		const string Engine = "eSellerateEngine";

		[DllImport(Engine)]
		internal static extern int eWeb_Today();

		/// <summary>
		/// The result goes into a buffer the caller supplies. The declaration carries no size, so
		/// the caller sizes that buffer.
		/// </summary>
		[DllImport(Engine)]
		internal static extern void eSellerate_StandardizeSerialNumber(sbyte* serialNumber, sbyte* output);

		/// <summary>
		/// Returns a short, unlike the int results of the eWeb_ calls.
		/// </summary>
		[DllImport(Engine)]
		internal static extern short eSellerate_ValidateSerialNumber(sbyte* serialNumber, sbyte* nameBasedKey, sbyte* extraDataKey, sbyte* publisherKey);

		[DllImport(Engine)]
		internal static extern int eWeb_SilentCheckForUpdate(sbyte* esellerID, sbyte* skuRefNum, sbyte* previewID, int askToConnect, sbyte* trackingID);

		[DllImport(Engine)]
		internal static extern int eWeb_ValidateActivation(sbyte* publisherID, sbyte* activationID, sbyte* serialNumber);

		[DllImport(Engine)]
		internal static extern int eWeb_DateActivation(sbyte* publisherID, sbyte* activationID, sbyte* serialNumber);

		[DllImport(Engine)]
		internal static extern int eWeb_ActivateSerialNumber(sbyte* publisherID, sbyte* activationID, sbyte* serialNumber, int askToConnect);

		[DllImport(Engine)]
		internal static extern int eWeb_ManualActivateSerialNumber(sbyte* publisherID, sbyte* activationID, sbyte* serialNumber, sbyte* titlePreface, sbyte* otherOptions);

		[DllImport(Engine)]
		internal static extern int eWeb_DeactivateSerialNumber(sbyte* publisherID, sbyte* activationID, sbyte* serialNumber, int askToConnect);

		[DllImport(Engine)]
		internal static extern int eWeb_ConfirmSerialNumber(sbyte* publisherID, sbyte* serialNumber, int askToConnect);

		/// <summary>
		/// resultData is an out pointer: the engine stores the order handle there, and
		/// eWeb.Purchase returns it as an IntPtr.
		/// </summary>
		[DllImport(Engine)]
		internal static extern int eWeb_Purchase(sbyte* esellerID, sbyte* skuRefNum, sbyte* country, sbyte* affiliateID, sbyte* couponID, sbyte* registrationName, sbyte* promptedValue, sbyte* activationID, sbyte* trackingID, byte** resultData);

		[DllImport(Engine)]
		internal static extern int eWeb_GetOrderCount(byte* resultData);

		/// <summary>
		/// A null return means the item has no such attribute; eWeb.GetOrderItemAttribute turns it
		/// into a null string.
		/// </summary>
		[DllImport(Engine)]
		internal static extern sbyte* eWeb_GetOrderItemAttribute(byte* resultData, int index, sbyte* attribute);

		/// <summary>
		/// Frees the handle that eWeb_Purchase gave out, so every count and attribute read comes
		/// before this call.
		/// </summary>
		[DllImport(Engine)]
		internal static extern void eWeb_DisposeResultData(byte* resultData);
	}
}
