/*
 * Scales this object's width by the pads' scale at start, while Y and Z stay 1.
 */
using UnityEngine;

public class TrackTriggers : MonoBehaviour
{
	void Start()
	{
		transform.localScale = new Vector3(PadsManager.Instance.padScale, 1, 1);
	}
}
