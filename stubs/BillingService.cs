// Stand-in for the app store's billing service: a purchase answers on the next frame, and answers unpaid; only a
// test's own call to SetPaidForTest makes purchases paid. No store, no money.
using System;
using UnityStandIn;

public static class BillingService
{
	static bool s_Paid;

	public static void SetPaidForTest(bool paid) { s_Paid = paid; }

	internal static void Reset() { s_Paid = false; }

	public static void Purchase(string productId, Action<bool> onResult)
	{
		bool paid = s_Paid;
		Engine.Later(() => onResult(paid));
	}
}
