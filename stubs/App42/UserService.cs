// Stand-in for App42 Cloud API (ShepHertz App42 cloud SDK): user accounts, kept in <persistentDataPath>/App42/users.json. Not the real library; see README.
using Newtonsoft.Json.Linq;

namespace com.shephertz.app42.paas.sdk.csharp.user
{
	public class UserService
	{
		// The password is not kept: nothing here signs a user in.
		public void CreateUser(string userName, string password, string emailAddress, App42CallBack callBack)
		{
			App42Log.Debug("create user " + userName);
			string path = App42Files.PathFor("users.json");
			JArray users = App42Files.ReadArray(path);
			foreach (JObject existing in users) {
				if ((string)existing["userName"] == userName) {
					callBack.OnException(new App42Exception("The request parameters are invalid. Username '" + userName + "' already exists.", 400, 2001));
					return;
				}
			}
			JObject record = new JObject();
			record["userName"] = userName;
			record["email"] = emailAddress;
			users.Add(record);
			App42Files.WriteArray(path, users);
			callBack.OnSuccess(new User(userName, emailAddress));
		}
	}

	public class User
	{
		string userName;
		string email;

		public User(string userName, string email)
		{
			this.userName = userName;
			this.email = email;
		}

		public string GetUserName() { return userName; }
		public string GetEmail() { return email; }
	}
}
