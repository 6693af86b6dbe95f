/*
 * Adapts the AdMobManager singleton to the IAdSetter calls, forwarding each one. When showing an
 * interstitial it tries the entry ad before the in-game one.
 */
namespace MIVEFEN.Ads.Internal
{
	internal class AdMobWrapper : IAdSetter 
	{
		public bool suppressEntry;
		public bool suppressEarlyIngame;

		/// <summary>
		/// Reading Instance here creates the manager GameObject on first use, when this wrapper is
		/// constructed.
		/// </summary>
		private AdMobManager adMobManager = AdMobManager.Instance;
		private string TAG = "[AdMobWrapper] ";

	    public bool IsRewardedVideoLoaded()
	    {
	        return adMobManager.IsRewardedVideoLoaded();
	    }

		public bool IsInterstitialLoaded() 
		{
			return adMobManager.IsInterstitialLoaded ();
		}

		public void DestroyBanner()
		{
			adMobManager.DestroyBanner ();
		}

		public void LoadBanner()
		{
			adMobManager.LoadBanner ();
		}

		public void HideBanner()
		{
			adMobManager.SetBannerVisibility (false);
		}

		/// <summary>
		/// Does nothing; interstitials are requested by the manager's start-up sequence and its
		/// reload timers.
		/// </summary>
		public void FetchInterstitial() 
		{
			
		}

		public void ShowInterstitial() 
		{
			// The in-game ad is tried only when the entry ad cannot be shown, and neither result
			// is returned.
			if (!adMobManager.TryShowEntryInterstitialAd())
			{	
				adMobManager.TryShowInGameInterstitialAd ();
			}
		}

		public void FetchRewardedVideo() 
		{
			
		}

		public void ShowRewardedVideo() 
		{
			adMobManager.TryShowRewardedVideo ();
		}

		public void Init(string appId, string entryInterstitialAdUnitId, string ingameInterstitialAdUnitId, string rewardedVideoAdUnitId, string bannerAdUnitId, string nativeAdUnitId)
		{
			// Copied before Init, so InitialRequests, which StartDelayedRequests starts later,
			// sees these values.
			adMobManager.suppressEntry = suppressEntry;
			adMobManager.suppressEarlyIngame = suppressEarlyIngame;

			adMobManager.Init(appId, entryInterstitialAdUnitId, ingameInterstitialAdUnitId, rewardedVideoAdUnitId, bannerAdUnitId, nativeAdUnitId);
		}

		public void StartDelayedRequests()
		{
			adMobManager.StartDelayedRequests ();
		}

		public void ForceCacheInterstitial()
		{
			adMobManager.ForceCacheInterstitial();
		}

	}
}
