// Stand-in for App42 Cloud API (ShepHertz App42 cloud SDK): custom (server-side Java) code; no server runs here, so every call answers with an exception. Not the real library; see README.
using SimpleJSON;

namespace com.shephertz.app42.paas.sdk.csharp.customcode
{
	public class CustomCodeService
	{
		public void RunJavaCode(string name, JSONClass requestBody, App42CallBack callBack)
		{
			App42Log.Debug("run custom code " + name + " with " + requestBody);
			// Always fails here; App42 runs the named deployed code.
			callBack.OnException(new App42NotFoundException("Custom code '" + name + "' is not available: no App42 server runs here.", 1800));
		}
	}
}
