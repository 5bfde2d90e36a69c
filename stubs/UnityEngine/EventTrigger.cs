// Stand-in for the Unity engine (UnityEngine.EventSystems.EventTrigger, IDropHandler): an EventTrigger runs the
// entry (set in the scene) for each pointer event it gets from EngineHost.Click / EngineHost.Drag. Not the real engine; see README.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

	public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7, UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16 }

	/// <summary>
	/// Unlike Unity's EventTrigger, which also takes enter, exit, scroll, selection, move, submit,
	/// cancel and potential-drag events, this stub handles only these seven, so entries for the
	/// other types never run.
	/// </summary>
	public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
	{
		[Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
		[Serializable] public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry entry in triggers.ToArray()) if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
		}

		public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
		public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
		public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
		public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
		public virtual void OnDrop(PointerEventData eventData) { Execute(EventTriggerType.Drop, eventData); }
	}
}
