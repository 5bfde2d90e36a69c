// Stand-in for App42 Cloud API (ShepHertz App42 cloud SDK): the social service type (built, never called). Not the real library; see README.
namespace com.shephertz.app42.paas.sdk.csharp.social
{
	public class SocialService
	{
	}
}
