// Stand-in for UnityEngine.Events and UnityEngine.UI: run-time listeners only. Not Unity.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
	}

	public class UnityEvent : UnityEventBase
	{
		private readonly List<UnityAction> _listeners = new List<UnityAction>();

		/// <summary>
		/// This stub has no RemoveListener, unlike Unity's UnityEvent, so a listener stays until
		/// the event itself is dropped.
		/// </summary>
		public void AddListener(UnityAction call) => _listeners.Add(call);

		public void Invoke()
		{
			foreach (UnityAction listener in _listeners.ToArray())
				listener();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> listener in _listeners.ToArray())
				listener(arg0);
		}
	}
}

namespace UnityEngine.UI
{
	public class Button : MonoBehaviour
	{
		public Events.UnityEvent onClick { get; private set; } = new Events.UnityEvent();
	}

	public class Image : MonoBehaviour
	{
		public Color color { get; set; }
	}
}
