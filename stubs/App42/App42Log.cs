// Stand-in for App42 Cloud API (ShepHertz App42 cloud SDK): App42Log debug switch; when on, the services log their requests. Not the real library; see README.
namespace com.shephertz.app42.paas.sdk.csharp
{
	public static class App42Log
	{
		static bool debug;

		public static void SetDebug(bool debug)
		{
			App42Log.debug = debug;
		}

		internal static void Debug(string message)
		{
			if (debug) {
				UnityEngine.Debug.Log("App42: " + message);
			}
		}
	}
}
