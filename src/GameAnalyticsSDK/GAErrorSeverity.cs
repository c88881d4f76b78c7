namespace GameAnalyticsSDK
{
	/// <summary>
	/// Different error severity levels
	/// </summary>
	public enum GAErrorSeverity
	{
		/// <summary>
		/// Undefined is zero, the default for an unassigned value.
		/// </summary>
		Undefined,
		Debug,
		Info,
		Warning,
		Error,
		Critical
	}
}
