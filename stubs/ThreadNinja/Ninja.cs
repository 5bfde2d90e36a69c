// Stand-in for Thread Ninja (CielaSpike, runs coroutine parts on a worker thread): the JumpBack / JumpToUnity markers; here they are no-ops and the whole coroutine runs on the main loop. Not the real library; see README.
namespace CielaSpike
{
	public sealed class Ninja
	{
		public static readonly Ninja JumpBack = new Ninja();
		public static readonly Ninja JumpToUnity = new Ninja();

		Ninja()
		{
		}
	}
}
