// Stand-in for part of the Unity engine: UnityEngine.EventSystems (pointer event data and handler interfaces).
// Written from the game's callers. The stand-in's frame driver sends pointer events (Engine.PointerDown/Up/Click).
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public abstract class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour { }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}
}
