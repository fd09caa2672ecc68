// Stands in for AppMetrica (Yandex analytics): events are written to the log and kept in a list.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppMetrica
{
	public static readonly AppMetrica Instance = new AppMetrica();

	/// <summary>The stand-in's own: every event reported, with its parameters (null when none).</summary>
	public static readonly List<(string name, Dictionary<string, object> parameters)> Reported = new List<(string, Dictionary<string, object>)>();

	public void ReportEvent(string message, Dictionary<string, object> parameters = null)
	{
		Reported.Add((message, parameters));
		Debug.Log("AppMetrica event " + message + (parameters == null ? "" : string.Concat(parameters.Select(p => " " + p.Key + "=" + p.Value))));
	}
}
