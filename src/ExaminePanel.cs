/*
 * Runs an examine screen where named child colliders act as hotspots that load a story section
 * when clicked. activateExaminePanel builds one click callback and one label per listed hotspot,
 * sends camera commands through doChunk, and reveals the ExaminePointer once the camera move has
 * had time to run. activateColliderCallback and showLabelText act on whatever collider the pointer
 * currently reports, looked up in those tables. deactivateExaminePanel undoes the camera and
 * pointer state. returnToExaminePanel only saves the pointer and pan positions, which the next
 * activateExaminePanel restores.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

public class ExaminePanel : MercuryMouseActions {

	public GameObject colliderObject;
	public ExaminePointer examinePointer;
	public CanvasGroup examineLabel;
	public Text examineLabelText;
	private GameObjectHandler handler;
	/// <summary>
	/// Hotspots keyed by GameObject name, which an entry's "link" must match; filled once in Awake.
	/// </summary>
	private Dictionary<string, Collider2D> colliders = new Dictionary<string, Collider2D>();
	/// <summary>
	/// Rebuilt on each activation; readableNames is overwritten per hotspot rather than cleared, so
	/// the isActiveAndEnabled checks below keep stale labels from showing.
	/// </summary>
	private Dictionary<Collider2D, System.Action> callbacks = new Dictionary<Collider2D, System.Action>();
	private Dictionary<Collider2D, string> readableNames = new Dictionary<Collider2D, string>();

	/// <summary>
	/// Set by returnToExaminePanel and consumed by the next activateExaminePanel.
	/// </summary>
	private bool returning;
	private Vector3 savedPointer;
	private Vector3 savedPan;

	private void Awake() {
		handler = GetComponent<GameObjectHandler>();
		// Exposes both methods through extraCommands under these names.
		extraCommands["examinePanel"] = examinePanel;
		extraCommands["returnToExaminePanel"] = returnToExaminePanel;
		
		// Passing true includes inactive children, so hotspots already hidden in the scene are
		// still indexed. Each one starts hidden until an activation lists it, and a duplicate name
		// keeps the last collider found.
		foreach (Collider2D col in colliderObject.GetComponentsInChildren<Collider2D>(true)) {
			col.gameObject.SetActive(false);
			colliders[col.name] = col;
		}
	}

	public void examinePanel(Dictionary<string, object> chunk = null) {
		handler.runAnimations("Default", true, true);
	}

	// activate the examine panel
	public void activateExaminePanel(List<Dictionary<string, object>> examineList) {
		examineLabel.alpha = 0f;
		examineLabel.blocksRaycasts = false;
		examineLabel.interactable = false;

		foreach (Collider2D col in colliders.Values) { col.gameObject.SetActive(false); }
		callbacks.Clear();

		for (int i=0; i<examineList.Count; i++) {
			// Each entry carries its settings under "value"; link defaults to "Default" and the
			// label defaults to the link.
			Dictionary<string, object> dict = examineList[i]["value"] as Dictionary<string, object>;
			string link = "Default";
			if (dict.ContainsKey("link")) {
				link = dict["link"] as string;
			}

			string readableName = link;
			if (dict.ContainsKey("readableName")) {
				readableName = dict["readableName"] as string;
			}

			if (colliders.ContainsKey(link)) {
				// The section ID is read now and captured by the closure, so a later click closes
				// the panel, clears the wait mode and loads that section.
				int sectionID = BBSystemHelper.intFromHashObject(dict["sectionID"]);
				Collider2D col = colliders[link];
				callbacks[col] = delegate() {
					deactivateExaminePanel();
					BBMasterLayout.instance.waitMode = BBWaitMode.NONE;
					BBMasterLayout.instance.loadSection(sectionID);
				};

				// clean up badly formatted text
				if (readableName.Contains("_")) {
					readableName = readableName.Substring(readableName.IndexOf('_')+1).Trim();
				}
				if (readableName.Contains("_")) {
					readableName = readableName.Substring(readableName.IndexOf('_')+1).Trim();
				}
				readableNames[col] = readableName;

				col.gameObject.SetActive(true);
			}
			else {
				// A link with no matching collider is not a hotspot; the whole entry goes to
				// doChunk as a "turnto" command, with deactivateExaminePanel stored as its
				// "callback".
				Dictionary<string, object> chunk = examineList[i];
				UnityAction completion = deactivateExaminePanel;
				dict["callback"] = completion;

				doChunk("turnto", chunk);
			}
		}

		// One dictionary is reused for three camera commands, each lasting 0.5 s: zoom 1.5, pan
		// "0.5,0.5" and angle 0.
		Dictionary<string, object> cameraChunk = new Dictionary<string, object>();
		cameraChunk["type"] = "zoom";
		cameraChunk["value"] = "1.5";
		cameraChunk["time"] = "0.5";
		doChunk("zoom", cameraChunk);

		cameraChunk["type"] = "pan";
		cameraChunk["value"] = "0.5,0.5";
		cameraChunk["time"] = "0.5";
		doChunk("pan", cameraChunk);

		cameraChunk["type"] = "angle";
		cameraChunk["value"] = "0";
		cameraChunk["time"] = "0.5";
		doChunk("angle", cameraChunk);

		// The stale trigger is cleared so a click cannot fire a hotspot from an earlier
		// activation. The pointer is then hidden and shown again after 0.5 s, matching the camera
		// time.
		examinePointer.currentTriggerCollider = null;
		examinePointer.transform.localPosition = Vector3.zero;
		examinePointer.gameObject.SetActive(false); // hide examine pointer immediately
		BBAnimationHelper.playAfterDelay(this, 0.5f, delegate() {
			examinePointer.gameObject.SetActive(true);
		});

		BBNotificationServer.instance.postNotification("HideButtons");
		handler.runAnimations("Default", true, true);

		// Runs after the reset above, so the saved pointer position replaces the zero position.
		// The pan object eases from its current position to savedPan over 0.5 s.
		if (returning) {
			returning = false;
			examinePointer.transform.localPosition = savedPointer;
			Vector3 startPan = examinePointer.panObject.transform.localPosition;
			BBAnimationHelper.lerpMe(this, 0.5f, delegate(float a) {
				examinePointer.panObject.transform.localPosition = startPan + (savedPan - startPan) * a;
			}, null, BBAnimationHelper.instance.easeInEaseOut);
		}
	}

	public void deactivateExaminePanel() {
		// Reverses the activation camera state, with zoom back to 1 and pan "0.5,0.5" over 0.5 s,
		// then sends hideOptions with the same dictionary.
		Dictionary<string, object> chunk = new Dictionary<string, object>();
		chunk["type"] = "zoom";
		chunk["value"] = "1";
		chunk["time"] = "0.5";
		doChunk("zoom", chunk);

		chunk["type"] = "pan";
		chunk["value"] = "0.5,0.5";
		chunk["time"] = "0.5";
		doChunk("pan", chunk);

		chunk["type"] = "hideOptions";
		doChunk("hideOptions", chunk);

		examinePointer.currentTriggerCollider = null;
		examinePointer.gameObject.SetActive(false);
		BBNotificationServer.instance.postNotification("ShowButtons");
		handler.runAnimations("Default", false, true);
	}

	public void returnToExaminePanel(Dictionary<string, object> chunk) {
		returning = true;
		savedPointer = examinePointer.transform.localPosition;
		savedPan = examinePointer.panObject.transform.localPosition;
	}

	public void activateColliderCallback(bool testDistance=true) {
		// clickTriggered turns a click far from the pointer into a drag by setting dragging. That
		// flag is consumed here, so such a click only ends the drag. Passing false skips the
		// distance check.
		if (testDistance) { examinePointer.clickTriggered(); }
		if (examinePointer.dragging) { 
			examinePointer.dragging = false; 
			return; 
		}
		// A hotspot fires only if it is still active and has a callback from the latest
		// activation. The trigger is then cleared and the highlight stopped, so one click fires
		// once.
		if (examinePointer.currentTriggerCollider != null && examinePointer.currentTriggerCollider.isActiveAndEnabled && callbacks.ContainsKey(examinePointer.currentTriggerCollider)) {
			callbacks[examinePointer.currentTriggerCollider]();
			examinePointer.currentTriggerCollider = null;
			examinePointer.unhighlight();
		}
	}

	public void showLabelText() {
		if (examinePointer.currentTriggerCollider == null || ! examinePointer.currentTriggerCollider.isActiveAndEnabled || ! readableNames.ContainsKey(examinePointer.currentTriggerCollider)) { return; }
		examineLabelText.text = readableNames[examinePointer.currentTriggerCollider];
		float start = examineLabel.alpha;
		// Fades run as coroutines on the Text component, so this cancels any show or hide still
		// running. The fade starts from the current alpha, and the label takes input only after
		// reaching 1.
		examineLabelText.StopAllCoroutines();

		BBAnimationHelper.lerpMe(examineLabelText, 0.5f, delegate(float a) {
			examineLabel.alpha = start + (1f - start) * a;
		}, delegate() {
			examineLabel.blocksRaycasts = true;
			examineLabel.interactable = true;
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void hideLabelText() {
		// Input is cut before the fade starts. Alpha then eases from its current value to 0; e.g.
		// from 0.6 it is 0.3 when the eased factor is 0.5.
		examineLabel.blocksRaycasts = false;
		examineLabel.interactable = false;

		float start = examineLabel.alpha;
		examineLabelText.StopAllCoroutines();
		BBAnimationHelper.lerpMe(examineLabelText, 0.5f, delegate(float a) {
			examineLabel.alpha = start * (1f - a);
		}, null, BBAnimationHelper.instance.easeInEaseOut);
	}

}
