namespace GameAnalyticsSDK
{
	/// <summary>
	/// Different flow types for resource events
	/// </summary>
	public enum GAResourceFlowType
	{
		/// <summary>
		/// Undefined is zero, the default for an unassigned value.
		/// </summary>
		Undefined,
		Source,
		Sink
	}
}
