namespace GameAnalyticsSDK
{
	/// <summary>
	/// Different progression statuses used for progression events
	/// </summary>
	public enum GAProgressionStatus
	{
		/// <summary>
		/// Undefined is zero, the default for an unassigned value.
		/// </summary>
		Undefined,
		Start,
		Complete,
		Fail
	}
}
