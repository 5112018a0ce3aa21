using Obratia.Commerce.EmbeddedWebStoreDotNet35;
using System;
using System.Collections.Generic;

namespace Obratia.Soa.License.eSellerate
{
	public partial class eWeb
	{
		public eWeb()
		{
			pool = new List<IntPtr>();
		}

		#region Private
		private static unsafe string PtrToString(sbyte* value)
		{
			return WebStore.PtrToString(value);
		}
		#endregion

		#region API
		/// <summary>
		/// Opens the store. An unfinished purchase throws through CheckResult; otherwise the handle
		/// holds the order, read with GetOrderCount and GetOrderItemAttribute and freed with
		/// DisposeResultData.
		/// </summary>
		public unsafe IntPtr Purchase(string esellerID, string skuRefNum, string country, string affiliateID, string couponID, string registrationName, string promptedValue, string activationID, string trackingID)
		{
			byte* resultData = null;
			int result = NativeMethods.eWeb_Purchase(StringToPtr(esellerID), StringToPtr(skuRefNum), StringToPtr(country), StringToPtr(affiliateID), StringToPtr(couponID), StringToPtr(registrationName), StringToPtr(promptedValue), StringToPtr(activationID), StringToPtr(trackingID), &resultData);
			CheckResult(result);
			return (IntPtr)resultData;
		}
		#endregion

		#region API
		public unsafe int GetOrderCount(IntPtr resultData)
		{
			return NativeMethods.eWeb_GetOrderCount((byte*)resultData.ToPointer());
		}
		#endregion

		#region API
		/// <summary>
		/// Returns null when the order item has no such attribute.
		/// </summary>
		public unsafe string GetOrderItemAttribute(IntPtr resultData, int index, string attribute)
		{
			sbyte* value = NativeMethods.eWeb_GetOrderItemAttribute((byte*)resultData.ToPointer(), index, StringToPtr(attribute));
			return value == null ? null : PtrToString(value);
		}
		#endregion
	}
}
