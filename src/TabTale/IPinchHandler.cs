using UnityEngine.EventSystems;

namespace TabTale
{
    // Told by MultitouchInputModule when a two-finger pinch starts and ends on it or a child.
    public interface IPinchHandler : IEventSystemHandler
    {
        void OnStartPinch();
        void OnEndPinch();
    }
}
