/*
 * Defines three fixed GUIDs for driver classes, each exposed as a shared static readonly value.
 */
namespace Print3dService
{
	using System;

	public static class KnownDriverClass
	{
		public static readonly Guid DeviceMonitor = new Guid("9F8E4287-8E94-43B6-8C65-6B42F2287F85");
		public static readonly Guid Extension = new Guid("E9306A7B-A711-439D-BEC5-1C3984FDBCC9");
		public static readonly Guid Function = new Guid("F34E0226-DA88-4D5A-A741-55151EC678A8");
	}
}
