// Stand-in for the engine's event system (UnityEngine.EventSystems): the current EventSystem and
// its selection, pointer and submit event data and handlers, and the standalone input module,
// which sends a submit to the selected object when a submit key goes down.
using System.Runtime.CompilerServices;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored, unlike Unity, where the event data keeps it and
        /// answers currentInputModule and selectedObject from it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

        private void OnEnable() { current = this; }

        private void OnDisable()
        {
            if (current == this) current = null;
        }

        private void Update()
        {
            StandaloneInputModule module = GetComponent<StandaloneInputModule>();
            if (module != null && module.isActiveAndEnabled) module.Process();
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        public abstract void Process();
    }

    public class StandaloneInputModule : BaseInputModule
    {
        public override void Process()
        {
            SendMoveEventToSelectedObject();
            SendSubmitEventToSelectedObject();
        }

        /// <summary>No object here navigates with arrows on its own, so no move is sent.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool SendMoveEventToSelectedObject()
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool SendSubmitEventToSelectedObject()
        {
            GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            // Unity takes submit from the input manager's Submit button and also sends cancel.
            // This stub sends only submit, and only when Return, keypad Enter or Space goes down.
            if (selected == null || !(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) ||
                Input.GetKeyDown(KeyCode.Space))) return false;
            // Only the first ISubmitHandler on the selected object is called, where Unity calls
            // every one on that object.
            ISubmitHandler handler = selected.GetComponent<ISubmitHandler>();
            if (handler == null) return false;
            handler.OnSubmit(new BaseEventData(EventSystem.current));
            return true;
        }
    }
}
