// Stand-in for App42 Cloud API (ShepHertz App42 cloud SDK): file uploads, copied to <persistentDataPath>/App42/uploads/<name>. Not the real library; see README.
using System.IO;

namespace com.shephertz.app42.paas.sdk.csharp.upload
{
	public enum UploadFileType
	{
		BINARY
	}

	public class UploadService
	{
		public void UploadFile(string name, string filePath, UploadFileType fileType, string description, App42CallBack callBack)
		{
			App42Log.Debug("upload " + filePath + " as " + name + " (" + fileType + "): " + description);
			string destination = App42Files.PathFor("uploads", name);
			if (File.Exists(destination)) {
				callBack.OnException(new App42Exception("The request parameters are invalid. File with the name '" + name + "' already exists.", 400, 2100));
				return;
			}
			if (!File.Exists(filePath)) {
				callBack.OnException(new App42Exception("The file '" + filePath + "' to upload does not exist.", 400, 2101));
				return;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(destination));
			File.Copy(filePath, destination);
			callBack.OnSuccess(destination);
		}
	}
}
