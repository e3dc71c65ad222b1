/*
 * Raises OnValueChanged when the tile value changes and OnHeightChanged when its snapped position
 * disagrees with TileHeight, then snaps its height to TileHeight times the tile size.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class POIEditorTile : MonoBehaviour {
	public EventHandler OnValueChanged;
	public EventHandler OnHeightChanged;
	[Range(0, 64)] public ushort TileValue;
	[Range(-20, 20)] public short TileHeight;
	[HideInInspector] public int X;
	[HideInInspector] public int Y;
	ushort m_lastTileValue;
	[Range(0, 64)] public ushort MinValue;
	[Range(0, 64)] public ushort MaxValue;
	public bool RandomizeNow;

	short getHeight() {
		// The cast truncates toward zero.
		return (short)(transform.localPosition.y / POICreator.TILE_SIZE);
	}

	public void Init(int x, int y, ushort tile) {
		X = x;
		Y = y;
		TileValue = tile;
		m_lastTileValue = tile;
		TileHeight = getHeight();
	}
	void Update() {
		if (RandomizeNow) {
			RandomizeNow = false;
			// The int upper bound is exclusive, hence + 1 to include MaxValue.
			TileValue = (ushort)UnityEngine.Random.Range(MinValue, MaxValue + 1);
		}
		if (m_lastTileValue != TileValue) {
			m_lastTileValue = TileValue;
			if (OnValueChanged != null)
				OnValueChanged(this, null);
		}
		if (getHeight() != TileHeight && OnHeightChanged != null)
			OnHeightChanged(this, null);
		transform.localPosition = new Vector3(transform.localPosition.x, TileHeight * POICreator.TILE_SIZE, transform.localPosition.z);
	}
}
