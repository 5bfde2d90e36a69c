// Stand-in for App42 Cloud API (ShepHertz App42 cloud SDK): App42API entry point that keeps the app keys and builds the services. Not the real library; see README.
using com.shephertz.app42.paas.sdk.csharp.customcode;
using com.shephertz.app42.paas.sdk.csharp.log;
using com.shephertz.app42.paas.sdk.csharp.social;
using com.shephertz.app42.paas.sdk.csharp.storage;
using com.shephertz.app42.paas.sdk.csharp.upload;
using com.shephertz.app42.paas.sdk.csharp.user;

namespace com.shephertz.app42.paas.sdk.csharp
{
	public static class App42API
	{
		static string apiKey;
		static string secretKey;
		static bool crashEventHandlerEnabled;

		public static void Initialize(string apiKey, string secretKey)
		{
			App42API.apiKey = apiKey;
			App42API.secretKey = secretKey;
			App42Log.Debug("initialized with api key " + apiKey);
		}

		public static void EnableCrashEventHandler(bool enabled)
		{
			crashEventHandlerEnabled = enabled;
		}

		/// <summary>
		/// Services get no keys here; App42's use them to sign requests.
		/// </summary>
		public static LogService BuildLogService() { return new LogService(); }
		public static SocialService BuildSocialService() { return new SocialService(); }
		public static UserService BuildUserService() { return new UserService(); }
		public static UploadService BuildUploadService() { return new UploadService(); }
		public static StorageService BuildStorageService() { return new StorageService(); }
		public static CustomCodeService BuildCustomCodeService() { return new CustomCodeService(); }
	}
}
