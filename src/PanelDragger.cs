/*
 * Keeps a UI panel under the pointer at the offset where the drag began. Init must supply the
 * panel first, or both handlers return at once. Pointer and panel positions share the parent
 * rectangle's local space.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ArcadeDrawers
{
    // Moves the panel along with the pointer while it is dragged.
    public class PanelDragger : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        private RectTransform _panel;
        private Vector2 _offset;

        public void Init(RectTransform panel)
        {
            _panel = panel;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_panel == null) return;
            RectTransform parentRect = _panel.parent as RectTransform;
            Vector2 pointerInParent;
            if (parentRect != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, eventData.position, eventData.pressEventCamera, out pointerInParent))
            {
                // A panel at (100,50) grabbed at (80,40) gives an offset of (20,10), so the
                // grabbed point stays under the pointer.
                _offset = _panel.anchoredPosition - pointerInParent;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_panel == null) return;
            RectTransform parentRect = _panel.parent as RectTransform;
            Vector2 pointerInParent;
            if (parentRect != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, eventData.position, eventData.pressEventCamera, out pointerInParent))
            {
                // If the pointer can't be mapped into the parent, the panel keeps its last
                // position.
                _panel.anchoredPosition = pointerInParent + _offset;
            }
        }
    }
}
