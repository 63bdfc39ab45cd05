// Stand-in for the Unity engine: UnityEvent and UnityAction (runtime listeners), and the EventSystems pointer-click types.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Listeners added in code are runtime listeners: not serialised, so a copy made by Instantiate starts with none.</summary>
    [Serializable]
    public abstract class UnityEventBase<TAction> where TAction : Delegate
    {
        [NonSerialized] private readonly List<TAction> calls = new List<TAction>();

        public void AddListener(TAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();

        /// <summary>Each listener runs even if an earlier one throws; the exception is logged.</summary>
        protected void Raise(Action<TAction> invoke)
        {
            foreach (var call in calls.ToArray()) Lifecycle.Guard(() => invoke(call));
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() => Raise(call => call());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) => Raise(call => call(arg0));
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; private set; }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }
}
