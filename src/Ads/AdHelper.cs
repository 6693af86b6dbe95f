/*
 * Holds process-wide ad settings as static state, and keeps the mediation choice, the
 * content-rating filter and a list of no-ad app versions in PlayerPrefs. The interstitial and
 * banner wrappers read testModeEnabled, testDevices and AdContentFilteringVal each time they build
 * a request. Each stored property reads PlayerPrefs again on every get, and writes and saves on
 * every set, so its static backing field holds only the last value read or written. The screen
 * helpers estimate the physical diagonal to tell tablets from phones.
 */
using UnityEngine;
using System;

namespace MIVEFEN.Ads
{

	public class AdHelper
    {
		public enum MediationSource
		{
			heyzap,
			adMob
		}

		public enum AdContentFiltering
		{
			None,
			G,
			PG,
			T,
			MA
		}

		/// <summary>
		/// AdMobManager.LoadBanner reads these banner flags to decide whether to create a banner.
		/// </summary>
		public static bool 	bannerIsLoading 	= false;
		public static bool 	bannerInitialized 	= false;
		public static bool 	bannerLoaded 		= false;
		/// <summary>
		/// Toggled through AdMobBase.SetTestMode and read on every interstitial and banner Load.
		/// </summary>
		public static bool 	testModeEnabled 	= false;

		/// <summary>
		/// Used only while testModeEnabled is true; each entry is passed to AddTestDevice on every
		/// interstitial and banner request.
		/// </summary>
		public static string[] testDevices = {	"FF357FF3364E87AE1E891BDC6BED9B72",
			"8E165D5C7465C7378C8A93D89DB90186",
			"3598EF54873C6109CCD715B590C4D41A",
			"38FDCDC91C57D201C229F9402D94DFB1",
			"2B6CBA5BCD9CDE4A3227DFA14FB2C601",
			"074CBFF598E9A796FC424378E372E98E",
			"A71F554923FE1E49EAE9FDFB379EC4C9",
			"AF60376BE7321B46EC1E5E734050EADF",
			"43CD6016E53F7A1D3974AF70BA75ED7C",
			"0A0A3BBDC932DA029E8C0517EEC51C42",
			"9742BAA024E02E79A90BC7AAB867EBDC",
			"4DB2E9D1A20F555C40880C975BCF129E",
			"F373617E8EC917A58FBB8249919AEE00",
			"A86BB3A6F6BC6A25841109AD4050F3A3",
			"1B868E1EBB8198E2B02ECE84A0F1BB8D",
			"38C1978E3A1F84A2A71585594E0ED1B2",
			"FD2F03D7EE876A8A466885ABA6B69748",
			"63B72AD81061A4D68FEA772883AF036E",
			"A3E59A8E72F2111C68CF5EF71F4BEC32",
			"B971DF5628506F2979FBB8F3F5E444FC",
			"D6084A4F557FB23EB353323095E63792",
			"43123AD9A414E080F86DDEEFCC6D0854",
			"8460EADB3F111D56D1C84BB166C16AFA",
			"049f288684a28f453de9c0c93f86b768",
			"B7FF32BA748AED3D2D846ACD57C7534B",
			"4087B31B68A5E851733697859052651B",
			"336DBA60227C497862F3D32888B864A8"};

		#region properties

		// mediation //
		private static MediationSource mediationSource = MediationSource.adMob;

		// ad content //
		private static AdContentFiltering adContentFiltering = AdContentFiltering.None;

		public static MediationSource MediationSrc
		{
			get {
				string savedSource = PlayerPrefs.GetString("mediationSource");

				// Any stored text other than the heyzap name resolves to adMob, and that includes
				// the empty string PlayerPrefs returns for a missing key. The setter stores the
				// enum name, so a value that was set reads back unchanged.
				if (savedSource == MediationSource.heyzap.ToString ()) {
					mediationSource = MediationSource.heyzap;
				}
                else
                {
					mediationSource = MediationSource.adMob;
				}
				return mediationSource;
			}
			set {
				mediationSource = value;
				PlayerPrefs.SetString ("mediationSource", mediationSource.ToString ());
				PlayerPrefs.Save ();
			}
		}

		public static bool currentAppVersionNoAds = false;
		private static int[] appVersionNoAds;

		public static AdContentFiltering AdContentFilteringVal
		{
			get {
				string contentFiltering = PlayerPrefs.GetString ("adContentFiltering");
				// The match ignores case, so a saved "pg" reads back as PG. An unknown or missing
				// value matches no branch, and the getter then returns whatever the static field
				// last held, which is None at startup.
				if (contentFiltering.Equals (AdContentFiltering.None.ToString (), StringComparison.OrdinalIgnoreCase)) {
					adContentFiltering = AdContentFiltering.None;
				} else if (contentFiltering.Equals (AdContentFiltering.G.ToString (), StringComparison.OrdinalIgnoreCase)) {
					adContentFiltering = AdContentFiltering.G;
				} else if (contentFiltering.Equals (AdContentFiltering.PG.ToString (), StringComparison.OrdinalIgnoreCase)) {
					adContentFiltering = AdContentFiltering.PG;
				} else if (contentFiltering.Equals (AdContentFiltering.T.ToString (), StringComparison.OrdinalIgnoreCase)) {
					adContentFiltering = AdContentFiltering.T;
				} else if (contentFiltering.Equals (AdContentFiltering.MA.ToString (), StringComparison.OrdinalIgnoreCase)) {
					adContentFiltering = AdContentFiltering.MA;
				}
				return adContentFiltering;
			}
			set {
				adContentFiltering = value;
				PlayerPrefs.SetString ("adContentFiltering", adContentFiltering.ToString ());
				PlayerPrefs.Save ();
			}
		}

		public static int[] AppVersionNoAds
		{
			get 
			{
				// A missing key returns null rather than an empty array.
				if (PlayerPrefs.HasKey ("appVersionNoAds")) {
					// Stored as "a,b," with a trailing comma; the empty last item is dropped.
					string[] noadsversions = PlayerPrefs.GetString ("appVersionNoAds").Split (new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
					appVersionNoAds = new int[noadsversions.Length];
					for (int i = 0; i < noadsversions.Length; i++) {
						if (!String.IsNullOrEmpty (noadsversions [i])) {
							// Each item goes through int.Parse, so a non-numeric item throws
							// FormatException.
							appVersionNoAds [i] = int.Parse (noadsversions[i]);
						}
					}
					return appVersionNoAds;
				}
				return null;
			}
			set {
				appVersionNoAds = value;
				// Null deletes the key, so the getter returns null again. An empty array is saved
				// as an empty string, which reads back as a zero-length array.
				if (value != null) {
					string values = string.Empty;
					// Example: {3, 5} is saved as "3,5,".
					foreach (var noadsversion in appVersionNoAds) {
						values += noadsversion + ",";
					}
					PlayerPrefs.SetString ("appVersionNoAds", values);
				} else {
					PlayerPrefs.DeleteKey ("appVersionNoAds");
				}
				PlayerPrefs.Save ();
			}
		}

		#endregion 

		public static bool IsConnected()
		{
			return MIVEFEN.Ads.Internal.Parameters.isConnected ();
		}
			
		public static bool IsTablet()
		{
			// A diagonal above 6 inches is not enough on its own; the screen must also be strictly
			// wider than 728 pixels.
			if (GetScreenInchSize () > 6) {
				return CanFitTabletBanner ();
			} else {
				return false;
			}
		}

		public static float GetScreenInchSize()
		{
			// Diagonal is pixel height and width divided by dpi, with 170 used when Unity reports
			// dpi as 0. For example, 1080x1920 at 170 dpi gives sqrt(11.29² + 6.35²) ≈ 12.96
			// inches.
			float dpi = Screen.dpi;
			if (Mathf.Approximately (dpi, 0f)) {
				dpi = 170f;
			}
			return Mathf.Sqrt (Mathf.Pow (Screen.height / dpi, 2) + Mathf.Pow (Screen.width / dpi, 2));
		}

		private static bool CanFitTabletBanner()
		{
			return Screen.width > 728;
		}
	}

}
