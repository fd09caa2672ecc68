// Stands in for Ez.Msg (EzMsg), the component messaging library: sends a message to the components of an object.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Ez.Msg
{
	public static class EzMsg
	{
		/// <summary>Calls the handler on each component of the object that is a T and runs the IEnumerable it returns.</summary>
		public static void Send<T>(this GameObject gameObject, Func<T, IEnumerable> handler) where T : IEventSystemHandler
		{
			foreach (var component in gameObject.GetComponents<T>())
				foreach (var _ in handler(component)) { }
		}
	}
}
