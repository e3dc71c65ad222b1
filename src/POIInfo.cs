/*
 * Runtime description of a point of interest built from a POIInfoMB, sharing its Grid array, with
 * cells read through an optional rotation.
 */
using UnityEngine;

public class POIInfo {


	public ushort SizeX;
	public ushort SizeY;

	public POIInfoMB.Field[] Grid;
	public enum EPathMode {
		Nothing = 0,
		AttachToPath = 1,
		GenerateNewPath = 2
	}
	public EPathMode PathMode;
	public Vector2 PathPoint;

	public POIInfo() {
		SizeX = 0;
		SizeY = 0;
		Grid = new POIInfoMB.Field[0];
	}

	public POIInfo(POIInfoMB poiinfo) {
		SizeX = (ushort)Mathf.Max(1, poiinfo.SizeX);
		SizeY = (ushort)Mathf.Max(1, poiinfo.SizeY);
		Grid = poiinfo.Grid;
		PathMode = poiinfo.PathMode;
		PathPoint = poiinfo.PathPoint;
	}

	public bool ChangesBlocks {
		get {
			return SizeX > 0 && SizeY > 0;
		}
	}

	public ushort getBlockAt(int dx, int dy, int rotation) {
		// An index outside the grid throws; it is caught, logged and read as 0, and heights are
		// scaled by 0.75.
		try {
			return Grid[getPoint(dx, dy, rotation)].Value;
		} catch {
			Debug.LogError("getBlockAt: " + dx + "|" + dy + "|" + rotation + "|" + getPoint(dx, dy, rotation) + "/" + Grid.Length + " (" + SizeX + "x" + SizeY + ")");
		}
		return 0;
	}

	public float getHeightAt(int dx, int dy, int rotation) {
		try {
			return Grid[getPoint(dx, dy, rotation)].Height * 0.75f;
		} catch {
			Debug.LogError("getHeightAt: " + dx + "|" + dy + "|" + rotation + "|" + getPoint(dx, dy, rotation) + "/" + Grid.Length + " (" + SizeX + "x" + SizeY + ")");
		}
		return 0;
	}

	int getPoint(int dx, int dy, int rotation) {
		var pos = CUtils.TransformPointWithRotation(new Index2D(dx, dy), rotation);
		// Offsets are centred: with SizeX = 2 and SizeY = 1 the grid is 5 by 3 and (0,0) maps to
		// (0+1)*5+0+2 = 7, the middle cell.
		return (pos.Y + SizeY) * (SizeX * 2 + 1) + pos.X + SizeX;
	}

}
