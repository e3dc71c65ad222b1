/*
 * Stores a point of interest's cells, each a block value and a height, as a row-major array of
 * (2*SizeX+1) by (2*SizeY+1) cells centred on the object, and resizes it while keeping the
 * contents centred.
 */
using UnityEngine;
using System.IO;
using System;

public class POIInfoMB : MonoBehaviour {
	[HideInInspector] public ushort SizeX;
	[HideInInspector] public ushort SizeY;
	[HideInInspector] public Field[] Grid;
	[HideInInspector] public POIInfo.EPathMode PathMode;
	[HideInInspector] public Vector2 PathPoint;

	[Serializable] public class Field : ISerializable {
		public ushort Value;
		public short Height;
		public Field() {
		}
		/// <summary>
		/// Reads Value then Height, the same order Serialize writes them.
		/// </summary>
		public Field(MemoryStream ms) {
			Value = CUtils.ReadFromStreamUShort(ms);
			Height = CUtils.ReadFromStreamShort(ms);
		}

		public void Serialize(MemoryStream ms) {
			CUtils.WriteToStream(ms, Value);
			CUtils.WriteToStream(ms, Height);
		}
	}

	public ushort getGridAt(int x, int y) {
		return Grid[y * (SizeX * 2 + 1) + x].Value;
	}

	public void setGridAt(int x, int y, ushort v) {
		Grid[y * (SizeX * 2 + 1) + x].Value = v;
	}

	public short getHeightAt(int x, int y) {
		return Grid[y * (SizeX * 2 + 1) + x].Height;
	}

	public void setHeightAt(int x, int y, short v) {
		Grid[y * (SizeX * 2 + 1) + x].Height = v;
	}

	public POIInfo POIInfo {
		get {
			return new POIInfo(this);
		}
	}

	public void Resize(ushort sizeX, ushort sizeY) {
		if (Grid == null || Grid.Length == 0) {
			Grid = new Field[(sizeX * 2 + 1) * (sizeY * 2 + 1)];
			resetArray(Grid);
		} else {
			var array = new Field[(sizeX * 2 + 1) * (sizeY * 2 + 1)];
			resetArray(array);
			// Growing shifts old cells by the size difference into the new grid, shrinking reads
			// the old grid from that offset; e.g. SizeX 1 to 2 moves old column 0 to new column 1.
			int dSizeX = sizeX - SizeX;
			int dSizeY = sizeY - SizeY;
			int lenX = Mathf.Min(sizeX * 2 + 1, SizeX * 2 + 1);
			int lenY = Mathf.Min(sizeY * 2 + 1, SizeY * 2 + 1);
			for (int y = 0; y < lenY; y ++) {
				for (int x = 0; x < lenX; x++) {
					int index = (y + (dSizeY > 0 ? dSizeY : 0)) * (sizeX * 2 + 1) + x + (dSizeX > 0 ? dSizeX : 0);
					array[index].Value = getGridAt(x - (dSizeX < 0 ? dSizeX : 0), y - (dSizeY  < 0 ? dSizeY : 0));
					array[index].Height = getHeightAt(x - (dSizeX < 0 ? dSizeX : 0), y - (dSizeY  < 0 ? dSizeY : 0));
				}
			}
			Grid = array;
		}
		// Sizes change only after copying, since getGridAt and getHeightAt index with the old
		// SizeX.
		SizeX = sizeX;
		SizeY = sizeY;
	}

	void resetArray(Field[] array) {
		// New cells start with value 1 and height 0.
		for (int i = 0; i < array.Length; i++) {
			array[i] = new Field();
			array[i].Value = 1;
		}
	}
}
