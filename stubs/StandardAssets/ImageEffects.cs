// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects.NoiseAndScratches,
// UnityStandardAssets.CinematicEffects.LensAberrations / TonemappingColorGrading): camera components that keep the
// settings their callers set; nothing is drawn. Not the real assets; see README.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class NoiseAndScratches : MonoBehaviour
	{
		public float grainIntensityMin, grainIntensityMax, scratchIntensityMin, scratchIntensityMax;
	}
}

namespace UnityStandardAssets.CinematicEffects
{
	public class LensAberrations : MonoBehaviour
	{
		[System.Serializable] public struct VignetteSettings { public float intensity, blur; }
		public VignetteSettings vignette;
	}

	public class TonemappingColorGrading : MonoBehaviour
	{
		[System.Serializable] public struct LUTSettings { public float contribution; }
		public LUTSettings lut;
	}
}
