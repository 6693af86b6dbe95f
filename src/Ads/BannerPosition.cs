namespace MIVEFEN.Ads
{
	/// <summary>
	/// Cast to the SDK's AdPosition by BannerAdWrapper, so the values keep AdPosition's order.
	/// </summary>
	public enum BannerPosition
	{
		Top,
		Bottom
	}
}
