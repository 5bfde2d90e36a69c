// Stand-in for the Unity engine (UnityEngine Time, Application, Screen, SystemInfo, Cursor): settings the host controls. Not the real engine; see README.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	/// <summary>Frame time is fixed (EngineHost.frameTime), so runs repeat exactly.</summary>
	public static class Time
	{
		public static float time { get { return (float)Engine.time; } }
		/// <summary>
		/// Each frame lasts exactly EngineHost.frameTime here, scaled by timeScale, while Unity
		/// measures the real frame; maximumDeltaTime caps nothing in this stub.
		/// </summary>
		public static float deltaTime { get { return EngineHost.frameTime * timeScale; } }
		public static float unscaledTime { get { return (float)Engine.realtime; } }
		public static float unscaledDeltaTime { get { return EngineHost.frameTime; } }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float timeSinceLevelLoad { get { return (float)(Engine.time - Engine.levelLoadTime); } }
		public static float realtimeSinceStartup { get { return (float)Engine.realtime; } }
		public static int frameCount { get { return Engine.frameCount; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get { return time; } }
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7,
		IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18,
		WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
	}
	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
		English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hungarian = 18, Hugarian = 18,
		Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27,
		Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
		Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
	}
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }
	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	/// <summary>A desktop Linux player. Paths come from EngineHost.SetPaths; OpenURL and Quit are recorded on EngineHost.</summary>
	public static class Application
	{
		internal static string m_persistentDataPath, m_dataPath;

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool isConsolePlatform { get { return false; } }
		public static bool isFocused { get { return true; } }
		/// <summary>
		/// Always English here, whatever the machine's language; Unity reads it from the operating
		/// system.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return EngineHost.internetReachability; } }
		public static string persistentDataPath
		{
			get
			{
				// A fresh folder per process under the temp directory, created on each read, so a
				// later process gets another folder unless the host sets the path; Unity keeps one
				// folder per company and product.
				if (m_persistentDataPath == null) m_persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId);
				Directory.CreateDirectory(m_persistentDataPath);
				return m_persistentDataPath;
			}
		}
		public static string dataPath { get { return m_dataPath ?? Directory.GetCurrentDirectory(); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "Cache"); } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static string version { get { return "1.0"; } }
		public static string unityVersion { get { return "2019.4.0f1"; } }
		public static string productName { get { return "Program"; } }
		public static string companyName { get { return "DefaultCompany"; } }
		public static string identifier { get { return "com.DefaultCompany.Program"; } }
		[Obsolete] public static string bundleIdentifier { get { return identifier; } }
		[Obsolete] public static int loadedLevel { get; internal set; }

		public static void OpenURL(string url) { EngineHost.openedURLs.Add(url); }
		public static void Quit() { EngineHost.quitRequested = true; }
		/// <summary>
		/// The exit code is ignored and the process keeps running, since the host only sees
		/// quitRequested, whereas Unity closes the player.
		/// </summary>
		public static void Quit(int exitCode) { EngineHost.quitRequested = true; }
		/// <summary>Calls EngineHost.loadLevel (the host rebuilds the scene, e.g. with EngineHost.UnloadScene first).</summary>
		[Obsolete] public static void LoadLevel(int index)
		{
			loadedLevel = index;
			if (EngineHost.loadLevel != null) EngineHost.loadLevel(index);
			Engine.levelLoadTime = Engine.time;
		}
		/// <summary>Loads the scene that the host registered under that name (EngineHost.scenes) beside the loaded ones, at
		/// the start of the next frame; null (and an error logged) when there is no such scene.</summary>
		[Obsolete] public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return SceneLoads.Queue(levelName); }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	/// <summary>Screen size set by SetResolution or EngineHost.SetScreenSize (default 1280x720); dpi 96.</summary>
	public static class Screen
	{
		internal static int m_width = 1280, m_height = 720, displayWidth = 1280, displayHeight = 720;
		public static int width { get { return m_width; } }
		public static int height { get { return m_height; } }
		public static float dpi { get { return 96f; } }
		public static bool fullScreen { get; set; }
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool showCursor { get { return Cursor.visible; } set { Cursor.visible = value; } }
		public static Resolution currentResolution { get { return new Resolution { width = displayWidth, height = displayHeight, refreshRate = 60 }; } }
		/// <summary>The display's one mode (what EngineHost.SetScreenSize last set).</summary>
		public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
		public static Rect safeArea { get { return new Rect(0, 0, m_width, m_height); } }
		/// <summary>
		/// The size changes at once here, while Unity applies it when the frame ends;
		/// currentResolution keeps the display size either way in this stub.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { m_width = width; m_height = height; fullScreen = fullscreen; }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}

	/// <summary>This machine as a device; deviceUniqueIdentifier is derived from persistentDataPath (stable per save folder).</summary>
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (SHA1 sha = SHA1.Create())
				{
					// Hashes the save folder, so the id changes with it (per process by default),
					// unlike Unity's id, which stays the same per device.
					byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(Application.persistentDataPath));
					return BitConverter.ToString(h).Replace("-", "").ToLowerInvariant();
				}
			}
		}
		public static string deviceModel { get { return "PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return "Linux " + Environment.OSVersion.Version.ToString(2) + " 64bit"; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static string graphicsDeviceName { get { return "None"; } }
		public static bool supportsVibration { get { return false; } }
	}
}
