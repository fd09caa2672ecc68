// Stands in for Firebase Analytics (Firebase.Analytics): events are written to the log and kept in a list.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
	public class Parameter
	{
		// The stand-in's own: readable name and value.
		public readonly string Name;
		public readonly object Value;

		public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
		public Parameter(string parameterName, double parameterValue) { Name = parameterName; Value = parameterValue; }
		public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
	}

	public static class FirebaseAnalytics
	{
		/// <summary>The stand-in's own: every event logged, with its parameters.</summary>
		public static readonly List<(string name, Parameter[] parameters)> Logged = new List<(string, Parameter[])>();

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			Logged.Add((name, parameters));
			Debug.Log("Firebase event " + name + string.Concat(parameters.Select(p => " " + p.Name + "=" + p.Value)));
		}
	}
}
