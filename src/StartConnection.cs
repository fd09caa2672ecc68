using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Defines no behaviour; Unity still calls its empty Start and Update.
/// </summary>
public class StartConnection : MonoBehaviour 
{
	public StartConnection()
	{}

	// Use this for initialization
	void Start () 
	{	
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
