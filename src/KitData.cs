/*
 * Catalog record for one kit, filled by JsonUtility from JSON with these field names.
 * colorBackground is an "r;g;b" string that Kit parses.
 */
using System;

[Serializable]
public class KitData
{
	public int id;
	public string name;
	public string authorName;
	public string musicTitle;
	public string colorBackground;
	public int maxScore;
	public int difficult;
	public int price;

	public bool isDeleted;
	public bool isPremium;
	public float bpm;
	public float bpmMetronome;

    public int coins;

	public int order;
	public float speed;
}
