/*
 * Declares the ad calls a game makes: Init with the ids, the delayed first requests, and load,
 * show and check calls per format.
 */
namespace MIVEFEN.Ads
{
	/// <summary>
	/// The game's face of the ad layer.
	/// </summary>
	public interface IAdSetter
	{
		bool IsRewardedVideoLoaded();

		bool IsInterstitialLoaded();

		void DestroyBanner();

		void LoadBanner();

		void HideBanner();

		void FetchInterstitial();

		void ShowInterstitial();

		void FetchRewardedVideo();

		void ShowRewardedVideo();

		/// <summary>
		/// Takes the app id and five ad unit ids. The tests pass an empty id to leave a placement
		/// off.
		/// </summary>
		void Init(string appId, string entryInterstitialAdUnitId, string ingameInterstitialAdUnitId, string rewardedVideoAdUnitId, string bannerAdUnitId, string nativeAdUnitId);

		void StartDelayedRequests();

		void ForceCacheInterstitial();
	}
}
