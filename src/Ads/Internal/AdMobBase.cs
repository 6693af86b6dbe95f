/*
 * A generic singleton MonoBehaviour that owns one entry interstitial, one in-game interstitial,
 * one rewarded video and one banner, and republishes their callbacks as static events. The
 * wrappers receive the SDK callbacks, record load state at once, and push the matching handlers
 * onto pendingActionQueue. Update drains that queue each frame, so the handlers here and the
 * static events run on Unity's main thread. InitInternal builds the placements, then
 * StartDelayedRequests runs the InitialRequests coroutine, which caches the first ads in turn with
 * short timeouts. Failed or dismissed ads are requested again through Invoke after a delay.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using System.Collections;
using MIVEFEN.Ads.Wrappers;
using MIVEFEN.Networking;

namespace MIVEFEN.Ads.Internal
{

	/// <summary>
	/// The self-referencing type parameter gives each subclass its own static instance, events and
	/// wrappers, because static fields of a generic type belong to each closed type.
	/// </summary>
	public abstract class AdMobBase<T> : MonoBehaviour where T : AdMobBase<T> {

		private static T instance;
		/// <summary>
		/// Set in OnDestroyInternal; once it is true, Instance stops creating a new object.
		/// </summary>
		private static bool applicationIsQuiting = false;

		public static event System.Action 	onInterstitialReceivedEvent;
		public static event System.Action 	onInterstitialReceiveFailedEvent;
		public static event System.Action	onInterstitialDismissedEvent;
		public static event System.Action 	onInterstitialShownEvent;
		public static event System.Action	onInterstitialShowFailedEvent; 
		public static event System.Action	onInterstitialClickedEvent; 

		public static event System.Action 	onRewardedVideoReceivedEvent;
		public static event System.Action 	onRewardedVideoReceiveFailedEvent;
		public static event System.Action	onRewardedVideoShownEvent;
		public static event System.Action	onRewardedVideoShowFailedEvent;
		public static event System.Action	onRewardedVideoReceivedRewardEvent;
		public static event System.Action	onRewardedVideoFailedReceiveRewardEvent;
		public static event System.Action 	onRewardedVideoDismissedEvent;
		public static event System.Action	onRewardedVideoLeavingApplicationEvent;
		public static event System.Action 	onRewardedVideoClickedEvent;

		public static event System.Action 	onBannerReceivedEvent; 
		public static event System.Action 	onBannerHideEvent; 
		public static event System.Action 	onBannerReceiveFailedEvent; 
		public static event System.Action 	onBannerClickedEvent; 

		public event System.Action 	onNativeAdLoadedEvent; 

		/// <summary>
		/// These are static, so they belong to the type rather than to the component. InitInternal
		/// replaces the interstitial and rewarded wrappers, and DestroyBanner replaces the banner.
		/// </summary>
		private static InterstitialAdWrapper entryInterstitial = new InterstitialAdWrapper();
		private static InterstitialAdWrapper ingameInterstitial = new InterstitialAdWrapper();
		private static RewardedVideoWrapper rewardedVideo = new RewardedVideoWrapper();
		private static BannerAdWrapper banner = new BannerAdWrapper();

		private float secondsToRequestInterstitialOnSuccess	= 2f;
		private float secondsToRequestInterstitialOnFail 	= 10f;
		private float secondsToRequestVideoAdOnSuccess 		= 2f;
		private float secondsToRequestVideoAdOnFail 		= 10f;
		private float secondsToRequestBannerOnFail			= 10f;

		/// <summary>
		/// True while InitialRequests is running; during that time InterstitialClosed adds 5
		/// seconds to its reload delay.
		/// </summary>
		private bool initialRequestsInProgress;
		/// <summary>
		/// InitialRequests reads these flags, so they must be set before StartDelayedRequests;
		/// AdMobWrapper.Init does this.
		/// </summary>
		public bool suppressEntry;
		public bool suppressEarlyIngame;

		/// <summary>
		/// The wrappers fill this from SDK callbacks, and Update empties it.
		/// </summary>
		private IBlockingQueue<System.Action> pendingActionQueue = new BlockingQueue<System.Action> ();

		public static T Instance
		{
			get {
				// Unity overloads the bool conversion, so !instance is also true for an instance
				// that has been destroyed.
				if(!instance && !applicationIsQuiting)
				{
					Create();
				}
				return instance;
			}
		}
		 
		private bool initialRequestsStarted = false;
		/// <summary>
		/// This is true and readonly, so InitInternal never starts the coroutine itself, and the
		/// first requests wait for StartDelayedRequests.
		/// </summary>
		private readonly bool useDelayedRequests = true;

		public static void Create()
		{
			GameObject go = new GameObject(typeof(T).Name);
			// DontDestroyOnLoad keeps the manager object, and with it the queue and Invoke timers,
			// alive across scene loads.
			DontDestroyOnLoad(go);
			instance = go.AddComponent<T>();
		}

		/// <summary>
		/// Removes this component's handlers from the old wrappers, then builds fresh wrappers and
		/// hooks them. A placement whose id is null or empty stays uninitialized, so its Load and
		/// TryShow do nothing.
		/// </summary>
		protected void InitInternal(string appId, string entryId, string ingameId, string rewardedId, string bannerId, string nativeId)
		{
			MobileAds.Initialize(appId);

			ClearInterstitial(entryInterstitial);
			ClearInterstitial(ingameInterstitial);
			ClearRewardedVideo(rewardedVideo);

			entryInterstitial 		= new InterstitialAdWrapper();
			ingameInterstitial 		= new InterstitialAdWrapper();
			rewardedVideo 			= new RewardedVideoWrapper();

			CreateInterstitialPlacement(entryInterstitial, entryId);
			CreateInterstitialPlacement(ingameInterstitial, ingameId);
			CreateRewardedPlacement(rewardedVideo, rewardedId);

			if (!useDelayedRequests) {
				StartCoroutine (InitialRequests ());
			}
		}

		public void StartDelayedRequests()
		{
			// Runs at most once per component, because InitialRequests sets initialRequestsStarted
			// before its first yield.
			if (useDelayedRequests && !initialRequestsStarted) {
				StartCoroutine (InitialRequests ());
			}
		}

		/// <summary>
		/// The order is one frame of wait, then the entry interstitial (unless suppressed) with up
		/// to 2 s of polling plus 0.5 s, then the rewarded video for up to 2 s. Last comes the
		/// in-game interstitial, only when entry is suppressed and early in-game is not. A timeout
		/// ends only the waiting; the pending load is not cancelled.
		/// </summary>
		private IEnumerator InitialRequests()
		{
			initialRequestsStarted = true;
			initialRequestsInProgress = true;

			const float timeout = 2f;
			float timeWaited = 0f;

			yield return null; // letting loading scene show up

			if (!suppressEntry) {
				
				if (AdsEnabled) {
					// first cache the entry interstitial
					entryInterstitial.Load ();

					timeWaited = 0f;
					while (timeWaited < timeout && !entryInterstitial.IsLoaded()) {
						// Time.deltaTime is summed per frame, so the 2 s timeout at 60 fps is
						// about 120 frames.
						timeWaited += Time.deltaTime;
						yield return null;
					}
					yield return new WaitForSeconds (.5f);
				}
			}
			// then cache rewarded video

			timeWaited = 0f;

			// The rewarded video is requested whether or not AdsEnabled is true.
			RequestRewardedVideo ();

			while (timeWaited < timeout && !rewardedVideo.IsLoaded())
			{
				timeWaited += Time.deltaTime;
				yield return null;
			}

			// entry interstitial is not supposed to be shown; cache the in-game interstitial
			if (AdsEnabled && suppressEntry && !suppressEarlyIngame) {
				yield return new WaitForSeconds(.5f);

				ingameInterstitial.Load ();

				timeWaited = 0f;
				while (timeWaited < timeout && !ingameInterstitial.IsLoaded()) {
					timeWaited += Time.deltaTime;
					yield return null;
				}
			}

			initialRequestsInProgress = false;
		}

		private void TryLaunchAction(System.Action action)
		{
			// A static event with no subscribers is null, hence the check.
			if (action != null)
			{
				action();
			}
		}

		#region common

		/// <summary>
		/// Both BannerLoadFailed and BannerLoadFail are hooked. The first raises
		/// onBannerReceiveFailedEvent, and the second schedules another request after 10 s.
		/// </summary>
		protected void InitBanner (string bannerId, Vector2 size, BannerPosition pos)
		{
			if (AdsEnabled) {
				CreateBannerPlacement (banner, bannerId, size, pos);

				banner.LoadSuccessEvent += BannerLoaded;
				banner.ClosedEvent += BannerHide;
				banner.LoadFailEvent += BannerLoadFailed;
				banner.LoadFailEvent += BannerLoadFail;

				RequestBanner ();
			}
		}

		private void CreateInterstitialPlacement (InterstitialAdWrapper placement, string id)
		{
			// An empty id leaves the wrapper uninitialized and without handlers.
			if (!string.IsNullOrEmpty(id))
			{
				placement.Create (id, pendingActionQueue);

				placement.AdLoadSuccessEvent += InterstitialLoaded;
				placement.AdLoadFailEvent += InterstitialLoadFail;
				placement.AdShowSuccessEvent += InterstitialShown;
				placement.AdClosedEvent += InterstitialClosed;
			}
		}

		private void CreateRewardedPlacement (RewardedVideoWrapper placement, string id)
		{
			if (!string.IsNullOrEmpty(id))
			{
				placement.Create (id, pendingActionQueue);

				placement.AdLoadSuccessEvent += RewardedVideoLoaded;
				placement.AdLoadFailEvent += RewardedVideoLoadFail;
				placement.AdShowSuccessEvent += RewardedVideoShown;
				placement.AdClosedEvent += RewardedVideoClosed;
			}
		}

		private void CreateBannerPlacement (BannerAdWrapper placement, string id, Vector2 size, BannerPosition pos)
		{
			if (!string.IsNullOrEmpty(id))
			{
				placement.Create (id, size, pos, pendingActionQueue);
			}
		}

		private void RequestIngameInterstitial() 
		{
			ingameInterstitial.Load ();
		}

		#endregion // common

		#region banner

		private void BannerClicked (string id)
		{
			TryLaunchAction(onBannerClickedEvent);
		}

		private void BannerLoaded (string id)
		{
			TryLaunchAction(onBannerReceivedEvent);
		}

		private void BannerHide (string id)
		{
			TryLaunchAction(onBannerHideEvent);
		}

		private void BannerLoadFailed (string id, string msg)
		{
			TryLaunchAction(onBannerReceiveFailedEvent);
		}

		#endregion // banner

		#region interstitial

		private void InterstitialLoaded (string id)
		{
			TryLaunchAction(onInterstitialReceivedEvent);
		}

		private void InterstitialLoadFail (string id, string message)
		{
			// Requests again after secondsToRequestInterstitialOnFail (10 s), then raises the
			// failure event right away.
			Invoke ("RequestIngameInterstitial", secondsToRequestInterstitialOnFail);

			TryLaunchAction(onInterstitialReceiveFailedEvent);
		}

		private void InterstitialShown (string id)
		{
			TryLaunchAction(onInterstitialShownEvent);
		}

		private void InterstitialClosed (string id)
		{
			// Finds the closed placement by id. If both wrappers share one id, only the in-game
			// one is marked.
			if (id == ingameInterstitial.id) {
				ingameInterstitial.wasUsed = true;
			}
            else if(id == entryInterstitial.id)
			{
				entryInterstitial.wasUsed = true;
			}

			// Delay is 2 s, or 7 s while InitialRequests is still running. For example, an ad
			// closed during start-up triggers the in-game load after 7 s.
			float reload = ((initialRequestsInProgress) ? secondsToRequestInterstitialOnSuccess + 5f : secondsToRequestInterstitialOnSuccess);
			Invoke ("RequestIngameInterstitial", reload);

			TryLaunchAction(onInterstitialDismissedEvent);
		}

		private void InterstitialClicked(string id)
		{
			TryLaunchAction(onInterstitialClickedEvent);
		}

		#endregion

		#region rewardedVideo

		private void RequestRewardedVideo(){
			rewardedVideo.Load ();
		}

		private void RewardedVideoLoaded(string id)
		{
			TryLaunchAction(onRewardedVideoReceivedEvent);
		}

		private void RewardedVideoLoadFail(string id, string message)
		{
			Invoke ("RequestRewardedVideo", secondsToRequestVideoAdOnFail);

			TryLaunchAction(onRewardedVideoReceiveFailedEvent);
		}

		private void RewardedVideoShown(string id)
		{
			TryLaunchAction(onRewardedVideoShownEvent);
		}

		private void RewardedVideoClosed(string id, bool rewardEarned)
		{
			// The dismissed event fires before the reward or no-reward event, so listeners see the
			// dismissal first.
			Invoke ("RequestRewardedVideo", secondsToRequestVideoAdOnSuccess);

			TryLaunchAction(onRewardedVideoDismissedEvent);
			if (rewardEarned) {
				TryLaunchAction (onRewardedVideoReceivedRewardEvent);
			} else {
				TryLaunchAction (onRewardedVideoFailedReceiveRewardEvent);
			}
		}

		private void RewardedVideoClicked (string id)
		{
			TryLaunchAction(onRewardedVideoClickedEvent);
		}

		#endregion // rewardedVideo

		#region bannerContol

		public bool IsBannerLoaded()
		{
			return banner.IsLoaded ();
		}

		public bool IsBannerVisible ()
		{
			return banner.IsVisible();
		}

		public void SetBannerVisibility(bool visible)
		{
			banner.SetVisibility (visible);
		}

		private void RequestBanner(){
			banner.Load ();
		}

		#endregion

		public void DestroyBanner()
		{
			// Removes the handlers from the old wrapper before replacing it. A fresh wrapper is
			// uninitialized until InitBanner runs again.
			banner.LoadSuccessEvent -= BannerLoaded;
			banner.LoadFailEvent -= BannerLoadFailed;
			banner.LoadFailEvent -= BannerLoadFail;
			banner.ClosedEvent -= BannerHide;

			// The banner view goes too; a later LoadBanner creates a new one.
			if (banner.placement != null) {
				banner.placement.Destroy ();
			}
			banner = new BannerAdWrapper();
		}

		private void ClearInterstitial(InterstitialAdWrapper placement)
		{
			// Removes this component's handlers, so the old wrapper's callbacks no longer reach
			// it.
			placement.AdLoadSuccessEvent -= InterstitialLoaded;
			placement.AdLoadFailEvent -= InterstitialLoadFail;
			placement.AdShowSuccessEvent -= InterstitialShown;
			placement.AdClosedEvent -= InterstitialClosed;

			placement = null;
		}

		private void ClearRewardedVideo(RewardedVideoWrapper placement)
		{
			placement.AdLoadSuccessEvent -= RewardedVideoLoaded;
			placement.AdLoadFailEvent -= RewardedVideoLoadFail;
			placement.AdShowSuccessEvent -= RewardedVideoShown;
			placement.AdClosedEvent -= RewardedVideoClosed;

			placement = null;
		}

		private void BannerLoadFail(string id, string message)
		{
			Invoke ("RequestBanner", secondsToRequestBannerOnFail);
		}

		private void Update()
		{
			System.Action a;
			// Runs every queued callback each frame, including actions that are queued while the
			// loop runs.
			while ((a = pendingActionQueue.DequeueNonBlocking()) != null)
			{
				a();
			}
		}

		//--- patches ---//
		public virtual bool AdsEnabled
		{
			// Subclasses can override this to skip the interstitial caching at start-up and banner
			// creation; rewarded video requests do not check it.
			get
			{
				return true;
			}
		}
		public void MarkLoaderFinished()
		{
			// cache the in-game interstitial after loading
			if(!IsInvoking("RequestIngameInterstitial"))
			{
				RequestIngameInterstitial();
			}
		}

		protected bool IsEntryInterstitialCached()
		{
			return entryInterstitial.IsLoaded(); 
		}

		protected bool IsGameInterstitialCached()
		{
			return ingameInterstitial.IsLoaded();
		}

		protected bool TryShowEntryInterstitial()
		{
			return entryInterstitial.TryShow ();
		}

		protected bool TryShowGameInterstitial()
		{
			return ingameInterstitial.TryShow();
		}

		protected bool IsRewardedVideoCached()
		{
			return rewardedVideo.IsLoaded();
		}

		public bool TryShowRewardedVideo() 
		{
			return rewardedVideo.TryShow ();
		}

		protected bool IsTablet()
		{
			return AdHelper.IsTablet ();
		}

		public bool IsTestMode()
		{
			return AdHelper.testModeEnabled;
		}

		public void SetTestMode(bool val)
		{
			AdHelper.testModeEnabled = val;
		}

		protected string GetTag()
		{
			return "[AdMobBase] ";
		}

		private void OnDestroy()
		{
			OnDestroyInternal ();
		}

		protected virtual void OnDestroyInternal()
		{
			// A subclass override that does not call the base leaves this false, so Instance could
			// create a new object during shutdown.
			applicationIsQuiting = true;
		}

		public void ForceCacheInterstitial()
		{
			// Does nothing before the start-up sequence has begun, and requests only when nothing
			// is loaded, loading or scheduled.
			if (!initialRequestsStarted) {
				return;
			}
			if (!ingameInterstitial.IsLoaded() && !ingameInterstitial.IsLoading() && !IsInvoking("RequestIngameInterstitial")) 
			{
				RequestIngameInterstitial ();
			}
		}
	}
}
