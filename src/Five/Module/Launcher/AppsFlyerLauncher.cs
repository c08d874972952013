namespace Five.Module.Launcher
{
	public static class AppsFlyerLauncher
	{
		/// <summary>
		/// The app's AppsFlyer keys. None is held here: set them before Launch.
		/// </summary>
		public static string devKey = string.Empty;
		public static string appId = string.Empty;

		public static bool IsLaunched { get; private set; }

		public static void Launch()
		{
			AppsFlyer.initSDK(devKey, appId);
			AppsFlyer.startSDK();
			IsLaunched = true;
		}
	}
}
