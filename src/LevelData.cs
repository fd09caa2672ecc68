/*
 * Level layout read from JSON: note tiles placed by beat and eighth-beat position, with time and
 * the coin flag worked out at runtime.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LevelData
{
	public float bpm;
	public List<TileData> tiles;
}

[Serializable]
public class TileData
{
	public string color;
	public int column;
	public int position;
	public int beat;

	[NonSerialized]
	public float time;

    [NonSerialized]
    public bool isCoin;

	public void CalculateTime(float bpm)
	{
		// Beats count from 1 and position is in eighths of a beat. Example: bpm 120, beat 3,
		// position 4 gives 0.5 × 2.5 = 1.25 s.
		time = (60 / bpm) * (beat - 1 + (position / 8.0f));
	}
}
