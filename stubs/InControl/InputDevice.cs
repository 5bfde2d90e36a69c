// Stand-in for InControl (gamepad input library): InputDevice and InputControl read from the keyboard. Not the real library; see README.
//
// Keyboard mapping (chosen clear of the keys GamepadController and TapInput read themselves: arrows, Escape,
// Menu, JoystickButton0, Space):
//   Action1 (A) = Return     Action2 (B) = Backspace     Action3 (X) = X     Action4 (Y) = Y
//   DPad and Direction = W (up), S (down), A (left), D (right)
//   LeftStick = I (up), K (down), J (left), L (right)     RightStick = Keypad8 (up), Keypad2 (down), Keypad4 (left), Keypad6 (right)
//   LeftBumper = Q   RightBumper = E   LeftTrigger = Z   RightTrigger = C
// A held key gives 1 on its control (sticks: -1/+1 per axis).
using UnityEngine;

namespace InControl {

	// One button, trigger or stick axis.
	public class InputControl {

		KeyCode[] keys;

		public InputControl(params KeyCode[] keys) {
			this.keys = keys;
		}

		public bool IsPressed {
			get {
				foreach (KeyCode key in keys) {
					if (Input.GetKey(key)) {
						return true;
					}
				}
				return false;
			}
		}

		public bool WasPressed {
			get {
				foreach (KeyCode key in keys) {
					if (Input.GetKeyDown(key)) {
						return true;
					}
				}
				return false;
			}
		}

		// let go this frame (and no other key of the control still held)
		public bool WasReleased {
			get {
				foreach (KeyCode key in keys) {
					if (Input.GetKeyUp(key)) {
						return !IsPressed;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Only 0 or 1 in this stub; InControl's triggers and sticks can give values in between.
		/// </summary>
		public float Value {
			get { return IsPressed ? 1f : 0f; }
		}

		public bool Changed {
			get {
				foreach (KeyCode key in keys) {
					if (Input.GetKeyDown(key) || Input.GetKeyUp(key)) {
						return true;
					}
				}
				return false;
			}
		}

		public static implicit operator float(InputControl control) {
			return control.Value;
		}
	}

	// An axis from two controls: positive minus negative.
	public class OneAxisInputControl {

		InputControl negative;
		InputControl positive;

		public OneAxisInputControl(InputControl negative, InputControl positive) {
			this.negative = negative;
			this.positive = positive;
		}

		public float Value {
			get { return positive.Value - negative.Value; }
		}

		public static implicit operator float(OneAxisInputControl control) {
			return control.Value;
		}
	}

	// The DPad as a direction: Vector.x right positive, Vector.y up positive.
	public class TwoAxisInputControl {

		OneAxisInputControl x;
		OneAxisInputControl y;

		public TwoAxisInputControl(OneAxisInputControl x, OneAxisInputControl y) {
			this.x = x;
			this.y = y;
		}

		public Vector2 Vector {
			get { return new Vector2(x.Value, y.Value); }
		}
	}

	public class InputDevice {

		public string Name = "Keyboard";

		// the tick (frame + 1) of the last frame a control of this device changed; 0 = never
		public ulong LastChangeTick;

		public InputControl Action1 = new InputControl(KeyCode.Return);
		public InputControl Action2 = new InputControl(KeyCode.Backspace);
		public InputControl Action3 = new InputControl(KeyCode.X);
		public InputControl Action4 = new InputControl(KeyCode.Y);

		public InputControl DPadUp = new InputControl(KeyCode.W);
		public InputControl DPadDown = new InputControl(KeyCode.S);
		public InputControl DPadLeft = new InputControl(KeyCode.A);
		public InputControl DPadRight = new InputControl(KeyCode.D);

		public InputControl LeftBumper = new InputControl(KeyCode.Q);
		public InputControl RightBumper = new InputControl(KeyCode.E);
		public InputControl LeftTrigger = new InputControl(KeyCode.Z);
		public InputControl RightTrigger = new InputControl(KeyCode.C);

		InputControl leftStickUp = new InputControl(KeyCode.I);
		InputControl leftStickDown = new InputControl(KeyCode.K);
		InputControl leftStickLeft = new InputControl(KeyCode.J);
		InputControl leftStickRight = new InputControl(KeyCode.L);
		InputControl rightStickUp = new InputControl(KeyCode.Keypad8);
		InputControl rightStickDown = new InputControl(KeyCode.Keypad2);
		InputControl rightStickLeft = new InputControl(KeyCode.Keypad4);
		InputControl rightStickRight = new InputControl(KeyCode.Keypad6);

		public OneAxisInputControl LeftStickX;
		public OneAxisInputControl LeftStickY;
		public OneAxisInputControl RightStickX;
		public OneAxisInputControl RightStickY;
		public TwoAxisInputControl Direction;

		InputControl[] allControls;
		int updatedFrame = -1;

		public InputDevice() {
			LeftStickX = new OneAxisInputControl(leftStickLeft, leftStickRight);
			LeftStickY = new OneAxisInputControl(leftStickDown, leftStickUp);
			RightStickX = new OneAxisInputControl(rightStickLeft, rightStickRight);
			RightStickY = new OneAxisInputControl(rightStickDown, rightStickUp);
			Direction = new TwoAxisInputControl(new OneAxisInputControl(DPadLeft, DPadRight), new OneAxisInputControl(DPadDown, DPadUp));
			allControls = new InputControl[] {
				Action1, Action2, Action3, Action4, DPadUp, DPadDown, DPadLeft, DPadRight,
				LeftBumper, RightBumper, LeftTrigger, RightTrigger,
				leftStickUp, leftStickDown, leftStickLeft, leftStickRight,
				rightStickUp, rightStickDown, rightStickLeft, rightStickRight
			};
		}

		// notes a change of any control in this frame (called by InputManager.ActiveDevice)
		internal void UpdateForFrame(int frame) {
			if (frame == updatedFrame) {
				return;
			}
			if (frame < updatedFrame) {
				// the host restarted the frame count: a new run
				LastChangeTick = 0;
			}
			updatedFrame = frame;
			foreach (InputControl control in allControls) {
				if (control.Changed) {
					LastChangeTick = (ulong)frame + 1;
					return;
				}
			}
		}
	}
}
