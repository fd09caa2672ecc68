using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PadsManager : MonoBehaviour
{
	public static PadsManager Instance;

	public Pad padPrefab;
	public Transform perfectArea;

	public float padScale = 1;
	public float columnWidth = 1.4f;

	// Distance (world units) travelled in a second at the kit's speed 1
	public float speed = 6;
	// Pads appear this far above the perfect area and finish this far below it
	public float spawnDistance = 12;
	public float deadlineDistance = 4;

	// Judged best first: the best precision whose threshold holds the press wins
	public List<PadHitPrecision> precisions = new List<PadHitPrecision>()
	{
		new PadHitPrecision() { id = "perfect", satisfaction = 1, threshold = 0.07f, score = 100 },
		new PadHitPrecision() { id = "good", satisfaction = 0.5f, threshold = 0.14f, score = 50 },
		new PadHitPrecision() { id = "bad", satisfaction = 0, threshold = 0.2f, score = 0 }
	};

	[Header("Debug")]
	public bool PausePadsOnPerfectTime;

	public Action<Pad> onPadStart;
	public Action<Pad> onPadFinish;

	private List<Pad> pads = new List<Pad>();
	private int nextTile;
	private bool highlightPads;

	public float PadSpeed
	{
		get { return speed * MainManager.Instance.GameKit.Speed; }
	}

	public float Deadline
	{
		get { return perfectArea.localPosition.y - deadlineDistance; }
	}

	public float MusicTime
	{
		get { return LevelController.Instance.MusicTime; }
	}

	public bool HighlightPads
	{
		get { return highlightPads; }
		set
		{
			highlightPads = value;
			foreach (Pad pad in pads)
			{
				if (value)
					pad.Highlight();
				else
					pad.Unhighlight();
			}
		}
	}

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		LevelData level = LevelController.Instance.Level;
		if (level == null)
			return;

		// Spawn the pads that will reach the perfect area within the spawn distance
		while (nextTile < level.tiles.Count && (level.tiles[nextTile].time - MusicTime) * PadSpeed <= spawnDistance)
		{
			SpawnPad(level.tiles[nextTile], nextTile);
			nextTile++;
		}
	}

	/// <summary>
	/// Creates the pad of a tile in its column
	/// </summary>
	private void SpawnPad(TileData tile, int index)
	{
		Pad pad = Instantiate(padPrefab, perfectArea.parent);
		pad.tileData = tile;
		pad.index = index;
		pad.column = tile.column;
		pad.style = Pad.StyleFromTileData(tile);
		pad.gameObject.SetActive(true);
		pad.Reset();

		Vector3 position = pad.transform.localPosition;
		position.x = (tile.column - 1.5f) * columnWidth * padScale;
		pad.transform.localPosition = position;
		pad.PositionOnOffset((tile.time - MusicTime) * PadSpeed);

		if (highlightPads)
			pad.Highlight(false);

		pads.Add(pad);

		if (onPadStart != null)
			onPadStart(pad);
	}

	/// <summary>
	/// Called when a pad leaves the track (passed the deadline or coin caught)
	/// </summary>
	public void OnPadFinished(Pad pad)
	{
		if (!pads.Remove(pad))
			return;

		if (onPadFinish != null)
			onPadFinish(pad);

		Destroy(pad.gameObject);
	}

	/// <summary>
	/// Presses the nearest pad of the column that can still be hit
	/// </summary>
	public void OnPressColumn(int column)
	{
		Pad pad = pads
			.Where(x => x.column == column && !x.wasPressed && CalculatePadPrecision(x) != null)
			.OrderBy(x => Mathf.Abs(x.TimeToPerfect))
			.FirstOrDefault();

		if (pad != null)
			pad.Press();
	}

	/// <summary>
	/// The best precision whose threshold holds the pad's distance to its perfect time, or null
	/// </summary>
	public PadHitPrecision CalculatePadPrecision(Pad pad)
	{
		float time = Mathf.Abs(pad.TimeToPerfect);

		return precisions
			.Where(x => time <= x.threshold)
			.OrderByDescending(x => x.satisfaction)
			.FirstOrDefault();
	}

	/// <summary>
	/// Whether the pad went past its perfect time further than any precision reaches
	/// </summary>
	public bool IsPadPassingBy(Pad pad)
	{
		return -pad.TimeToPerfect > precisions.Max(x => x.threshold);
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}
}
