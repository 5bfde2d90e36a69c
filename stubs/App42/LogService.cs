// Stand-in for App42 Cloud API (ShepHertz App42 cloud SDK): log events, appended to <persistentDataPath>/App42/log.txt. Not the real library; see README.
using System;
using System.IO;

namespace com.shephertz.app42.paas.sdk.csharp.log
{
	public class LogService
	{
		public void Info(string message, string module, App42CallBack callBack)
		{
			string line = DateTime.UtcNow.ToString("o") + " INFO " + module + ": " + message;
			App42Log.Debug("log " + line);
			string path = App42Files.PathFor("log.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.AppendAllText(path, line + "\n");
			callBack.OnSuccess(line);
		}
	}
}
