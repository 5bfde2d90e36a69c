// Stand-in for InControl (gamepad input library): InputManager with one keyboard-fed ActiveDevice. Not the real library; see README.
using UnityEngine;

namespace InControl {

	public static class InputManager {

		public static readonly string Version = "stand-in (keyboard)";

		static InputDevice keyboardDevice = new InputDevice();

		// The one device, fed from the keyboard (mapping at the top of InputDevice.cs); brought up to date once a frame.
		public static InputDevice ActiveDevice {
			get {
				keyboardDevice.UpdateForFrame(Time.frameCount);
				return keyboardDevice;
			}
		}
	}
}
