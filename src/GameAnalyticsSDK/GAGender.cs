namespace GameAnalyticsSDK
{
	/// <summary>
	/// Different user gender types to use for design events
	/// </summary>
	public enum GAGender
	{
		/// <summary>
		/// Undefined is zero, the default for an unassigned value.
		/// </summary>
		Undefined,
		male,
		female
	}
}
