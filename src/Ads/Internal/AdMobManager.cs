/*
 * Closes AdMobBase over itself to make the concrete manager. It keeps the banner unit id from Init
 * for later use and exposes the protected cache and show checks as public calls.
 */
using UnityEngine;

namespace MIVEFEN.Ads.Internal
{
	internal class AdMobManager : AdMobBase<AdMobManager> 
	{
		private string bannerAdUnitId = string.Empty;

		public void Init(string appId, string entryInterstitialAdUnitId, string ingameInterstitialAdUnitId, string rewardedVideoAdUnitId, string bannerAdUnitId, string nativeAdUnitId)
		{
			this.bannerAdUnitId = bannerAdUnitId;

			InitInternal(appId, entryInterstitialAdUnitId, ingameInterstitialAdUnitId, rewardedVideoAdUnitId, bannerAdUnitId, nativeAdUnitId);
		}

	    public bool IsRewardedVideoLoaded()
	    {
	        return IsRewardedVideoCached();
	    }

		public bool IsInterstitialLoaded()
		{
			return IsEntryInterstitialCached() || IsGameInterstitialCached();
		}

		public bool TryShowEntryInterstitialAd()
		{
			return TryShowEntryInterstitial ();
		}

		public bool TryShowInGameInterstitialAd()
		{
			return TryShowGameInterstitial();
		}

		public void LoadBanner()
		{
			if (!AdHelper.bannerInitialized && !AdHelper.bannerIsLoading) {
				// Creates a 320x50 bottom banner only when the AdHelper flags say no banner is
				// initialized or loading; this method reads those flags but does not set them.
				InitBanner (bannerAdUnitId, new Vector2 (320, 50), BannerPosition.Bottom);
				SetBannerVisibility (true);
			}
		}
	}
}
