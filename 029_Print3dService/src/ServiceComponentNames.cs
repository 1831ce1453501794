namespace Print3dService
{
	/// <summary>
	///   Names shared by the service's data and service contracts.
	/// </summary>
	public static class ServiceComponentNames
	{
		/// <summary>XML namespace of the service's data and service contracts.</summary>
		public const string Namespace = "http://www.nordeno.com/Print3DService/2011/11";
	}
}
