// Stand-in for the Unity engine: UnityEvent and the pointer event interfaces.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        // Calls each listener added before the call, in the order they were added.
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
