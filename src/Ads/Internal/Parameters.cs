/*
 * Reports connectivity as any internet reachability other than NotReachable.
 */
using UnityEngine;

namespace MIVEFEN.Ads.Internal
{
	internal static class Parameters
	{
		public static bool isConnected()
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}
	}
}
