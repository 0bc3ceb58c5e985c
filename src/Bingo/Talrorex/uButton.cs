using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Bingo.Talrorex
{
    /// <summary>
    /// A Button that also reports itself: onUClick on click and onUDown on pointer-down, under the
    /// same rule as onClick (active and interactable).
    /// </summary>
    public class uButton : Button
    {
        public UnityEvent<uButton> onUClick = new UnityEvent<uButton>();

        public UnityEvent<uButton> onUDown = new UnityEvent<uButton>();

        public override void OnPointerClick(PointerEventData eventData)
        {
            // Checked before the base call, whose onClick listeners may disable the button.
            bool pressable = IsPressable();
            base.OnPointerClick(eventData);
            if (pressable)
            {
                onUClick.Invoke(this);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            bool pressable = IsPressable();
            base.OnPointerDown(eventData);
            if (pressable)
            {
                onUDown.Invoke(this);
            }
        }

        private bool IsPressable()
        {
            return IsActive() && IsInteractable();
        }
    }
}
