// Stand-in for the Unity engine (UnityEngine.UI Shadow / Outline mesh effects): components that can be enabled; nothing is drawn. Not the real engine; see README.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class BaseMeshEffect : UIBehaviour { }
	public class Shadow : BaseMeshEffect { }
	public class Outline : Shadow { }
}
