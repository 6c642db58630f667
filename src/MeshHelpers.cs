/*
 * Builds a new Mesh from a source mesh's vertices, triangles, UVs, normals, colors and tangents. A
 * null source logs an error and returns null.
 */
using UnityEngine;

public class MeshHelpers : MonoBehaviour
{
	public static Mesh CopyMesh(Mesh source)
	{
		if(source == null)
		{
			DDebug.LogError("Null mesh passed", LogTags.defaultTag);
			return null;
		}

		Mesh mesh = new Mesh();
		mesh.vertices = source.vertices;
		mesh.triangles = source.triangles;
		mesh.uv = source.uv;
		mesh.normals = source.normals;
		mesh.colors = source.colors;
		mesh.tangents = source.tangents;

		return mesh;
	}
}
