/*
 * Shapes a point of interest in the editor: it keeps the POIInfoMB grid sized to SizeX by SizeZ
 * and, while the preview is on, builds one textured quad per grid cell. Each quad carries a
 * POIEditorTile whose value and height edits flow back through the event handlers into POIInfoMB,
 * and value edits also recolour the quad's UVs. In play mode the component destroys itself.
 */
using UnityEngine;
using Uniblocks;

[ExecuteInEditMode]
[RequireComponent(typeof(POIInfoMB))]
[RequireComponent(typeof(ObjectSizeMB))]
public class POICreator : MonoBehaviour {
	public static float TILE_SIZE = .75f; 
	public Material GroundMaterial;
	public GameObject[] BlockPrefabs;
	public ushort SizeX;
	public ushort SizeZ;
	public bool ShowGroundPreview;
	Transform ParentGround;
	int textureSize = 32;
	int texturePadding;
	bool m_groundShowing;
	ushort m_lastSizeX;
	ushort m_lastSizeY;
	POIInfoMB m_poiInfo;
	public POIInfo.EPathMode PathMode;
	public Vector2 PathPoint;
	void Start() {
		if (Application.isPlaying) {
			Destroy(this);
			return;
		}
		m_poiInfo = GetComponent<POIInfoMB>();
	}

	/// <summary>
	/// Path settings are pushed every frame, but the grid is resized and the preview rebuilt only
	/// when a size or the preview toggle changes; without a ground material nothing is resized.
	/// </summary>
	public void Update () {
		if (SizeX < 1) SizeX = 1;
		if (SizeZ < 1) SizeZ = 1;
		m_poiInfo.PathMode = PathMode;
		m_poiInfo.PathPoint = PathPoint;
		if (GroundMaterial == null) return;
		if (m_lastSizeX != SizeX || m_lastSizeY != SizeZ || m_groundShowing != ShowGroundPreview) {
			m_lastSizeX = SizeX;
			m_lastSizeY = SizeZ;
			m_groundShowing = ShowGroundPreview;
			m_poiInfo.Resize(SizeX, SizeZ);
			if (ShowGroundPreview)
				recreateGround();
			else
				removeGround();
		}
	}
	void recreateGround() {
		if (ParentGround == null) {
			ParentGround = new GameObject("_tempGroundParent").transform;
			ParentGround.SetParent(transform);
			ParentGround.transform.localPosition = Vector3.zero;
		}
		// Unparenting each child lowers childCount at once so the loop ends; DestroyImmediate is
		// used because Destroy cannot run in edit mode.
		while (ParentGround.childCount > 0) {
			var go = ParentGround.GetChild(0);
			go.parent = null;
			DestroyImmediate(go.gameObject);
		}
		// The grid is centred on the object: SizeX = 2 gives 5 columns placed from -1.5 to 1.5
		// with a tile size of 0.75.
		int blocksInRowMax = SizeX * 2 + 1;
		int blocksInRowMay = SizeZ * 2 + 1;
		for (int y = 0; y < blocksInRowMay; y++)
			for (int x = 0; x < blocksInRowMax; x++)
				createQuad(x, y, m_poiInfo.getGridAt(x, y), m_poiInfo.getHeightAt(x, y));
	}
	void removeGround() {
		if (ParentGround != null)
			DestroyImmediate(ParentGround.gameObject);
	}
	GameObject createQuad(int posx, int posy, ushort id, short height) {
		var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
		quad.transform.SetParent(ParentGround);
		quad.transform.localRotation = Quaternion.Euler(90, 90, 0);
		quad.transform.localScale = POICreator.TILE_SIZE * Vector3.one;
		var tile = quad.AddComponent<POIEditorTile>();
		// Position must be set before Init, since Init reads the tile height back from
		// localPosition.y.
		updateQuadPosition(quad, posx, posy, height);
		tile.Init(posx, posy, id);
		tile.OnValueChanged += OnTileValueChanged;
		tile.OnHeightChanged += OnTileHeightChanged;
		var mr = quad.GetComponent<MeshRenderer>();
		mr.material = GroundMaterial;
		var mf = quad.GetComponent<MeshFilter>();
		// Each quad gets its own mesh copy so changing its UVs does not alter the mesh shared by
		// the other quads.
		mf.sharedMesh = Instantiate(mf.sharedMesh);
		updateQuad(quad, id);
		return quad;
	}
	void OnTileValueChanged(object sender, System.EventArgs args) {
		var tile = sender as POIEditorTile;
		if (tile == null) return;
		m_poiInfo.setGridAt(tile.X, tile.Y, tile.TileValue);
		updateQuad(tile.gameObject, tile.TileValue);
	}
	void OnTileHeightChanged(object sender, System.EventArgs args) {
		var tile = sender as POIEditorTile;
		if (tile == null) return;
		m_poiInfo.setHeightAt(tile.X, tile.Y, tile.TileHeight);
	}
	void updateQuad(GameObject quad, ushort id) {
		// The fallback is the last cell of a 32 by 32 atlas: 1023 % 32 = 31 and 1023 / 32 = 31.
		int texturePosx = (textureSize * textureSize - 1) % textureSize;
		int texturePosy = (textureSize * textureSize - 1) / textureSize;
		float tileSize = 1f / textureSize;
		// Id 0 or an id beyond BlockPrefabs keeps the fallback cell; otherwise the first texture
		// coordinate of the prefab's Voxel picks the cell.
		if (id == 0 || id >= BlockPrefabs.Length) {
			id = (ushort)(textureSize * textureSize);
		} else {
			var voxel = BlockPrefabs[id].GetComponent<Voxel>();
			texturePosx = (int)voxel.VTexture[0].x;
			texturePosy = (int)voxel.VTexture[0].y;
		}
		float padding = tileSize * texturePadding;
		Vector2[] uvs = new Vector2[4];
		// Each corner lies on the cell rectangle of width 1/32, inset by the padding.
		uvs[0] = new Vector2(tileSize * texturePosx + padding, tileSize * (texturePosy + 1) - padding);
		uvs[1] = new Vector2(tileSize * (texturePosx + 1) - padding, tileSize * texturePosy + padding);
		uvs[2] = new Vector2(tileSize * texturePosx + padding, tileSize * texturePosy + padding);
		uvs[3] = new Vector2(tileSize * (texturePosx + 1) - padding, tileSize * (texturePosy + 1) - padding);
		var mf = quad.GetComponent<MeshFilter>();
		mf.sharedMesh.uv = uvs;
	}
	void updateQuadPosition(GameObject quad, int x, int y, short height) {
		quad.transform.localPosition = new Vector3((x - SizeX) * POICreator.TILE_SIZE, height * POICreator.TILE_SIZE, (y - SizeZ) * POICreator.TILE_SIZE);
	}
	public void OnDrawGizmos() {
		// Draws a blue sphere at PathPoint, read as an XZ offset from the object, unless the path
		// mode is Nothing.
		if (PathMode == POIInfo.EPathMode.Nothing) return;
		float sizeBox = 0.5f;
		Gizmos.color = Color.blue;
		Gizmos.DrawSphere(transform.position + new Vector3(PathPoint.x, 0, PathPoint.y), sizeBox);
	}
}
