/*
 * Maps a grid-item state, given as an Event value, to one inspector-assigned UnityEvent, so
 * listeners set up in the scene react to that state. Callers pass a value to TriggerEvent, which
 * invokes the field of the same name.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI.Content 
{
    /// <summary>
    /// Takes the events from the script, and passes it to listerers.
    /// </summary>
    public class SpriteGridItemEvents : MonoBehaviour
    {
        /// <summary>
        /// Generic Sprite Grid Item
        /// Identifies what state we should be in
        /// </summary>
        public enum Event
        {
            /// <summary>
            /// None has no field and no case, so triggering it invokes nothing.
            /// </summary>
            None,
            OnRemoved,
            OnEnabled,
            /// <summary>
            /// Two distinct disabled states, one for full slots and one for duplicate behaviour,
            /// each with its own listeners.
            /// </summary>
            OnDisabledSlotsFull,
            OnDisabledDuplicateBehaviour,
            OnDeselect,
            OnSelect,
            OnEmpty,
            OnEquipped, 
            OnUnequipped,
            OnIsDurable,
            OnIsConsumable,
            OnAddSlot,
            OnNewlyCreatedSlot,
            OnRecipeFilterOn,
            OnRecipeFilterOff
        };

        /// <summary>
        /// These fields have no initializer and are invoked without a null check, so each must be
        /// assigned through serialization before it is triggered.
        /// </summary>
        [SerializeField]
        UnityEvent m_OnRemoved;
        [SerializeField]
        UnityEvent m_OnEnabled;
        [SerializeField]
        UnityEvent m_OnDisabledSlotsFull;
        [SerializeField]
        UnityEvent m_OnDisabledDuplicateBehaviour;
        [SerializeField]
        UnityEvent m_OnDeselect;
        [SerializeField]
        UnityEvent m_OnSelect;
        [SerializeField]
        UnityEvent m_OnEmpty;
        [SerializeField]
        UnityEvent m_OnEquipped;
        [SerializeField]
        UnityEvent m_OnUnequipped;
        [SerializeField]
        UnityEvent m_OnIsDurable;
        [SerializeField]
        UnityEvent m_OnIsConsumable;
        [SerializeField]
        UnityEvent m_OnAddSlot;
        [SerializeField]
        UnityEvent m_OnNewlyCreatedSlot;
        [SerializeField]
        UnityEvent m_OnRecipeFilterOn;
        [SerializeField]
        UnityEvent m_OnRecipeFilterOff;

        /// <summary>
        /// Triggers the event by calling the associated UnityEvent
        /// </summary>
        public void TriggerEvent(Event triggerEvent)
        {
            // Exactly one listener set runs per call; case order does not matter because the
            // values are distinct.
            switch (triggerEvent)
            {
                // OnEnabled is the counterpart to both disabled values below.
                case Event.OnEnabled:
                    m_OnEnabled.Invoke();
                    break;
                case Event.OnDisabledSlotsFull:
                    m_OnDisabledSlotsFull.Invoke();
                    break;
                case Event.OnDisabledDuplicateBehaviour:
                    m_OnDisabledDuplicateBehaviour.Invoke();
                    break;
                case Event.OnRemoved:
                    m_OnRemoved.Invoke();
                    break;
                case Event.OnSelect:
                    m_OnSelect.Invoke();
                    break;

                case Event.OnDeselect:
                    m_OnDeselect.Invoke();
                    break;
                case Event.OnEmpty:
                    m_OnEmpty.Invoke();
                    break;
                // Equipped and unequipped are separate events rather than one toggled event, so
                // each needs its own listeners.
                case Event.OnEquipped:
                    m_OnEquipped.Invoke();
                    break;
                case Event.OnUnequipped:
                    m_OnUnequipped.Invoke();
                    break;

                // Durable and consumable are likewise separate events for the item kind.
                case Event.OnIsDurable:
                    m_OnIsDurable.Invoke();
                    break;
                case Event.OnIsConsumable:
                    m_OnIsConsumable.Invoke();
                    break;
                case Event.OnAddSlot:
                    m_OnAddSlot.Invoke();
                    break;
                case Event.OnNewlyCreatedSlot:
                    m_OnNewlyCreatedSlot.Invoke();
                    break;

                // The recipe filter on and off states form a pair with separate listeners.
                case Event.OnRecipeFilterOn:
                    m_OnRecipeFilterOn.Invoke();
                    break;
                case Event.OnRecipeFilterOff:
                    m_OnRecipeFilterOff.Invoke();
                    break;
            }
        }
    } // class 

} // namespace
