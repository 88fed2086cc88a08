/*
 * Builds a mesh of two box-section rails that follows the Cinemachine path on the same object, and
 * places tie prefab instances as children along it, in edit mode as well as play mode. Update
 * caches the components and gives the renderer a default material if it has none. It then compares
 * the path length and every shape setting with the values used for the last build, and only when
 * one differs does it store them and rebuild the mesh, then the ties. OnDestroy removes the
 * generated mesh and all children.
 */
using Cinemachine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[ExecuteAlways]
[RequireComponent(typeof(CinemachinePathBase), typeof(MeshFilter), typeof(MeshRenderer))]
public class RailroadTrack : MonoBehaviour {
    public GameObject tiePrefab;
	/// <summary>
	/// Each rail's facing side sits at ±trackGauge/2 across the path, so this is the gap between
	/// inner faces; 1.067 puts them at x = -0.5335 and 0.5335.
	/// </summary>
	[Min(0)] public float trackGauge = 1.067f;
	[Min(0)] public float trackWidth = 0.065f;
	[Min(0)] public float trackHeight = 0.153f;
	[Min(0)] public float trackInterval = 0.6f;
	public float trackVerticalOffset = 0.05f;
	[Min(0)] public float tieInterval = 0.6f;
	MeshFilter meshFilter;
	MeshRenderer meshRenderer;
	CinemachinePathBase path;
	
	/// <summary>
	/// Scratch buffers shared by every instance; each rebuild clears and refills them before
	/// handing them to the mesh.
	/// </summary>
	static readonly List<Vector3> Vertices = new List<Vector3>();
	static readonly List<Vector2> Uvs = new List<Vector2>();
	static readonly List<int> Triangles = new List<int>();

    GameObject previousTiePrefab;
	/// <summary>
	/// NaN compares unequal even to itself, so the first Update always finds a change and builds.
	/// </summary>
	float previousPathLength = float.NaN;
	float previousTieInterval = float.NaN;
	float previousTrackGauge = float.NaN;
	float previousTrackHeight = float.NaN;
	float previousTrackInterval = float.NaN;
	float previousTrackVerticalOffset = float.NaN;
	float previousTrackWidth = float.NaN;
	Mesh trackMesh;

    /// <summary>Update Mesh and ties only when the parameters changed.</summary>
	void Update() {
		if(path == null) {
			path = GetComponent<CinemachinePathBase>();
			if(path == null)
				// If the component is just added but Cinemachine is not enabled, this if block catches it.
				return;
		}
		if(meshFilter == null) {
			meshFilter = GetComponent<MeshFilter>();
			if(meshFilter == null)
				return;
		}
		if(meshRenderer == null) {
			meshRenderer = GetComponent<MeshRenderer>();
			if(meshRenderer == null)
				return;
			if(meshRenderer.sharedMaterial == null) {
				// A primitive cube carries the default material; it is borrowed and the cube
				// destroyed at once, with DestroyImmediate in edit mode where Destroy is not
				// allowed.
				var tmpCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
				meshRenderer.sharedMaterial = tmpCube.GetComponent<Renderer>().sharedMaterial;
				if(Application.isPlaying)
					Destroy(tmpCube);
				else
					DestroyImmediate(tmpCube);
			}
		}
		var pathLength = path.PathLength;
		if(pathLength == previousPathLength && trackGauge == previousTrackGauge && trackWidth == previousTrackWidth && trackHeight == previousTrackHeight && trackInterval == previousTrackInterval && trackVerticalOffset == previousTrackVerticalOffset && tiePrefab == previousTiePrefab && tieInterval == previousTieInterval)
			return;
		previousPathLength = pathLength;
		previousTrackGauge = trackGauge;
		previousTrackWidth = trackWidth;
		previousTrackHeight = trackHeight;
		previousTrackInterval = trackInterval;
		previousTrackVerticalOffset = trackVerticalOffset;
		previousTiePrefab = tiePrefab;
		previousTieInterval = tieInterval;
		UpdateMesh();
		UpdateTies();
	}
	
	void OnDestroy() {
		meshFilter.sharedMesh = null;
		// Children are copied into an array first so destroying them does not disturb the
		// enumeration over transform.
		var ties = transform.Cast<Transform>().Select(t => t.gameObject).ToArray();
		if(Application.isPlaying) {
			Destroy(trackMesh);
			foreach(var tie in ties)
				Destroy(tie);
		} else {
			DestroyImmediate(trackMesh);
			foreach(var tie in ties)
				DestroyImmediate(tie);
		}
	}
	
    /// <summary>Generate the mesh from the parameters and the CinemachineSmoothPath.</summary>
	void UpdateMesh() {
		if(trackMesh == null) {
			trackMesh = new Mesh() { name = "Rail" };
			trackMesh.MarkDynamic();
		}
		Vertices.Clear();
		Uvs.Clear();
		var pathLength = path.PathLength;
		// Spacing is evened out so no segment is longer than trackInterval: a 10 m path at 0.6
		// gives ceil(16.67) = 17 and an interval of about 0.588.
		var subdivideCount = Mathf.CeilToInt(pathLength / trackInterval);
		var interval = pathLength / subdivideCount;
		// After this increment the loop builds subdivideCount + 1 rings, 19 in the example, at
		// distances up to 18 × 0.588 ≈ 10.59.
		subdivideCount += 1;
		var worldToLocalMatrix = transform.worldToLocalMatrix;
		for(int i = 0; i <= subdivideCount; i++) {
			var distance = i * interval;
			var innerLowerVertex = new Vector3(-trackGauge / 2, trackVerticalOffset, 0);
			var innerUpperVertex = innerLowerVertex + new Vector3(0, trackHeight, 0);
			var outerUpperVertex = innerUpperVertex + new Vector3(-trackWidth, 0, 0);
			var outerLowerVertex = innerLowerVertex + new Vector3(-trackWidth, 0, 0);
			var innerLowerVertex2 = innerLowerVertex;
			var innerUpperVertex2 = innerUpperVertex;
			var outerUpperVertex2 = outerUpperVertex;
			var outerLowerVertex2 = outerLowerVertex;
			// The second rail is a translated copy, not a mirror, so its winding matches; its
			// inner corners land on the far side, at x = 0.5985 for the example gauge and a 0.065
			// width.
			var offset = trackGauge + trackWidth;
			innerLowerVertex2.x += offset;
			innerUpperVertex2.x += offset;
			outerUpperVertex2.x += offset;
			outerLowerVertex2.x += offset;
			// Places the profile at the path point with the path's orientation in world space,
			// then converts it to this object's local space, which mesh vertices use.
			var modelToLocalMatrix = worldToLocalMatrix * Matrix4x4.TRS(
                                        path.EvaluatePositionAtUnit(distance, CinemachinePathBase.PositionUnits.Distance),
                                        path.EvaluateOrientationAtUnit(distance, CinemachinePathBase.PositionUnits.Distance),
                                        Vector3.one
                                    );
			innerLowerVertex = modelToLocalMatrix.MultiplyPoint3x4(innerLowerVertex);
			innerUpperVertex = modelToLocalMatrix.MultiplyPoint3x4(innerUpperVertex);
			outerUpperVertex = modelToLocalMatrix.MultiplyPoint3x4(outerUpperVertex);
			outerLowerVertex = modelToLocalMatrix.MultiplyPoint3x4(outerLowerVertex);
			innerLowerVertex2 = modelToLocalMatrix.MultiplyPoint3x4(innerLowerVertex2);
			innerUpperVertex2 = modelToLocalMatrix.MultiplyPoint3x4(innerUpperVertex2);
			outerUpperVertex2 = modelToLocalMatrix.MultiplyPoint3x4(outerUpperVertex2);
			outerLowerVertex2 = modelToLocalMatrix.MultiplyPoint3x4(outerLowerVertex2);
			// Each ring adds 16 vertices: per rail, four faces as pairs (inner side, top, outer
			// side, bottom), each corner listed twice so neighbouring faces get separate normals
			// and hard edges.
			Vertices.Add(innerLowerVertex);
			Vertices.Add(innerUpperVertex);
			Vertices.Add(innerUpperVertex);
			Vertices.Add(outerUpperVertex);
			Vertices.Add(outerUpperVertex);
			Vertices.Add(outerLowerVertex);
			Vertices.Add(outerLowerVertex);
			Vertices.Add(innerLowerVertex);
			Vertices.Add(innerLowerVertex2);
			Vertices.Add(innerUpperVertex2);
			Vertices.Add(innerUpperVertex2);
			Vertices.Add(outerUpperVertex2);
			Vertices.Add(outerUpperVertex2);
			Vertices.Add(outerLowerVertex2);
			Vertices.Add(outerLowerVertex2);
			Vertices.Add(innerLowerVertex2);
			float normalizedDistance = distance / pathLength;
			for(int j = 0; j < 2; j++)
				for(int k = 0; k < 4; k++) {
					// Rail 0 uses u from 0.5 down to 0 and rail 1 from 1 down to 0.5, each face
					// 0.125 wide; v is distance over path length.
					float lateralUv = j * 0.5f - k * 0.125f + 0.5f;
					Uvs.Add(new Vector2(lateralUv, normalizedDistance));
					Uvs.Add(new Vector2(lateralUv - 0.125f, normalizedDistance));
				}
		}
		if(!path.Looped) {
			// Open paths get end caps: the even index of each pair gives one copy of every corner
			// of the first ring, then of the last, so the caps get normals of their own.
			for(int i = 0; i < 8; i++) {
				var index = i * 2;
				Vertices.Add(Vertices[index]);
				Uvs.Add(Uvs[index]);
			}
			for(int i = 0; i < 8; i++) {
				var index = subdivideCount * 16 + i * 2;
				Vertices.Add(Vertices[index]);
				Uvs.Add(Uvs[index]);
			}
		}
		Triangles.Clear();
		// Each pass joins ring i to ring i + 1 with two triangles per face; with 18 in the example
		// it joins rings 0 to 17, ending at 17 × 0.588 = 10.
		for(int i = 0; i < subdivideCount - 1; i++) {
			var index = i * 16;
			var index2 = index + 16;
			for(int j = 0; j < 16; j += 2) {
				Triangles.Add(index + j);
				Triangles.Add(index + 1 + j);
				Triangles.Add(index2 + j);
				Triangles.Add(index2 + 1 + j);
				Triangles.Add(index2 + j);
				Triangles.Add(index + 1 + j);
			}
		}
		if(!path.Looped) {
			// Cap vertices follow all (subdivideCount + 1) × 16 ring vertices, four per rail per
			// end; start and end caps use opposite winding so they face opposite ways.
			var endVertexStart = (subdivideCount + 1) * 16;
			for(int i = 0; i < 2; i++) {
				var index = endVertexStart + i * 4;
				Triangles.Add(index);
				Triangles.Add(index + 3);
				Triangles.Add(index + 2);
				Triangles.Add(index + 2);
				Triangles.Add(index + 1);
				Triangles.Add(index);
			}
			for(int i = 2; i < 4; i++) {
				var index = endVertexStart + i * 4;
				Triangles.Add(index);
				Triangles.Add(index + 1);
				Triangles.Add(index + 2);
				Triangles.Add(index + 2);
				Triangles.Add(index + 3);
				Triangles.Add(index);
			}
		}
		trackMesh.Clear();
		trackMesh.SetVertices(Vertices);
		trackMesh.SetUVs(0, Uvs);
		trackMesh.SetTriangles(Triangles, 0);
		trackMesh.RecalculateNormals();
		trackMesh.RecalculateTangents();
		meshFilter.sharedMesh = trackMesh;
	}
	
	/// <summary>
	/// Places floor(length / tieInterval) ties, none without a prefab, e.g. 16 at 0, 0.6 … 9.0 on a
	/// 10 m path at 0.6. Extras go first: play-mode Destroy is deferred, so GetChild(i) still
	/// works, while DestroyImmediate shifts the rest down, so index tieCount is removed each time.
	/// Every child is treated as a tie.
	/// </summary>
	void UpdateTies() {
        float trackLength = path.PathLength;
        // 线枕数量
        int tieCount = tiePrefab == null ? 0 : Mathf.FloorToInt(trackLength / tieInterval);
        // 当前子对象（线枕）数
        int lastChildCount = transform.childCount;
        // 删去多余线枕
        for(int i = tieCount; i < lastChildCount; i++)
			if(Application.isPlaying)
				Destroy(transform.GetChild(i).gameObject);
			else
				DestroyImmediate(transform.GetChild(tieCount).gameObject);
        // 增加线枕
        for(int i = lastChildCount; i < tieCount; i++)
            Instantiate(tiePrefab, transform);
		
        // 设置每个线枕的位置和旋转
        for(int i = 0; i < tieCount; i++) {
            // 计算线枕的沿线位置
            float tieDistance = i * tieInterval;
            // 设置每个线枕的位置和旋转
            transform.GetChild(i).SetPositionAndRotation(
                path.EvaluatePositionAtUnit(tieDistance, CinemachinePathBase.PositionUnits.Distance),
                path.EvaluateOrientationAtUnit(tieDistance, CinemachinePathBase.PositionUnits.Distance)
            );
        }
	}
}
