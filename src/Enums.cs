namespace BAMAgent
{
	public enum OperationPeriodicity
	{
		Daily,
		Weekly,
		Monthly
	}

	/// <summary>
	/// The main page's lists, numbered as the main-list tile numbers its content; Max sizes the
	/// per-list arrays of BAMSettings.
	/// </summary>
	public enum BAMListType
	{
		Dashboard,
		Accounts,
		Pending,
		Periodic,
		Upcoming,
		Max
	}
}
