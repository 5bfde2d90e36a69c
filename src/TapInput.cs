/*
 * Turns pointer presses into a tap notification. A press counts when it is shorter than
 * maxTapPressTime, was not dragged vertically by more than minDragDistanceY of the screen height,
 * and comes more than tapRepeatDelay after the last posted tap.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TapInput : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler
{
	public string notification = "NotifyTap";

	/// <summary>
	/// Only sends notification if last one was at least delay in the past.
	/// </summary>
	public float tapRepeatDelay = 0.3f;
	public float maxTapPressTime = 0.3f;
	public float minDragDistanceY = 0.05f;

	public bool useDebugSpacebar = false;
	/// <summary>
	/// Holds the press start time from OnPointerDown until OnPointerUp replaces it with the press
	/// duration. For example, down at 5.0 and up at 5.2 gives 0.2, which is under the 0.3 limit.
	/// </summary>
	private float _lastPressLength;
	private float _lastPressTime;
	private float _lastDragPosY;

	private bool _wasDragging;

	void Update()
	{
		if (this.useDebugSpacebar && Input.GetKeyDown(KeyCode.Space))
		{
			BBNotificationServer.instance.postNotification(this.notification);

			Debug.LogError("DEBUG PAUSE");
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_wasDragging = true;

		_lastDragPosY = Input.mousePosition.y / Screen.height;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		_lastPressLength = Time.timeSinceLevelLoad;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (_wasDragging)
		{
			_wasDragging = false;

			// Distance is measured from where the drag began, as a fraction of the screen height.
			// For example, 0.40 to 0.50 gives 0.1, which is above 0.05, so no tap is sent.
			var dif = _lastDragPosY - (Input.mousePosition.y / Screen.height);

			if (Mathf.Abs(dif) > this.minDragDistanceY)
			{
				return;
			}
		}

		_lastPressLength = Time.timeSinceLevelLoad - _lastPressLength;

		if (maxTapPressTime > _lastPressLength)
		{
			this.checkTap();
		}
	}

	public void checkTap()
	{
		float delta = Time.timeSinceLevelLoad - _lastPressTime;

		if (delta > tapRepeatDelay)
		{
			BBNotificationServer.instance.postNotification(this.notification);

			_lastPressTime = Time.timeSinceLevelLoad;
		}
	}
}
