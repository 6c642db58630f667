/*
 * Places bullet-hole decals on the mesh behind a raycast hit, using the Edelweiss decal system.
 * Awake instantiates the decals prefab and builds one DecalsMesh and one cutter. Each
 * Create*Bullet call first moves to the next UV rectangle whose name contains a material word.
 * CreateBullet then finds a CPU-readable mesh for the hit collider, adds a projector, cuts the
 * decal geometry against that mesh and pushes the result to the DS_Decals renderer. Projectors are
 * kept oldest-first and capped at maxBulletDecals, so once the cap is reached the oldest is
 * dropped for each new hole.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Edelweiss.DecalSystem;
using UnityHelpers;

public class PlayerBulletDecals : MonoBehaviour
{
    public GameObject decalsPrefab;
    /// <summary>
    /// Upper limit on live projectors before the oldest is removed.
    /// </summary>
    public int maxBulletDecals = 80;

    DS_Decals m_Decals = null;
    DecalsMesh m_DecalsMesh;
    DecalsMeshCutter m_DecalsMeshCutter;

    /// <summary>
    /// One cursor shared by all material types, so each material continues from wherever the last
    /// call left it.
    /// </summary>
    int m_UVRectangleIndex = 0;

    List<DecalProjector> m_DecalProjectors = new List<DecalProjector>();

    float decalProjectorOffset = 0.025f;
    /// <summary>
    /// Size of the projector volume. The long Y axis is the projection depth.
    /// </summary>
    Vector3 decalProjectorScale = new Vector3(0.2f, 2f, 0.2f);
    float cullingAngle = 80f;
    float meshOffset = 0.02f;



    void NextUVRectangleIndex()
    {
        ++m_UVRectangleIndex;

        // Wraps to the first rectangle after the last.
        if (m_UVRectangleIndex >= m_Decals.CurrentUvRectangles.Length)
            m_UVRectangleIndex = 0;
    }

    void NextUVRectangleIndexWithString(string pattern)
    {
        // The do-while always advances at least once, so repeated calls with the same pattern
        // cycle through every matching rectangle. For example, with rectangles Metal0, Wood0,
        // Metal1 and index 0, "Metal" gives 2, and the next call wraps to 0. At least one
        // rectangle name must contain the pattern for the loop to end.
        do
        {
            ++m_UVRectangleIndex;

            if (m_UVRectangleIndex >= m_Decals.CurrentUvRectangles.Length)
                m_UVRectangleIndex = 0;
        }
        while (!m_Decals.CurrentUvRectangles[m_UVRectangleIndex].name.Contains(pattern));
    }

    void Awake()
    {
        GameObject decalGO = Instantiate(decalsPrefab);

        m_Decals = decalGO.GetComponentInChildren<DS_Decals>();

        // Without DS_Decals, m_DecalsMesh and the cutter stay null.
        if (m_Decals == null)
        {
            DDebug.LogError("The 'decalsPrefab' does not contain a 'DS_Decals' instance!", LogTags.defaultTag);
            return;
        }

        m_DecalsMesh = new DecalsMesh(m_Decals);
        m_DecalsMeshCutter = new DecalsMeshCutter();
    }

    public void CreateMetalBullet(Vector3 position, Ray ray, RaycastHit hit)
    {
        NextUVRectangleIndexWithString("Metal");
        CreateBullet(position, ray, hit);
    }

    public void CreateWoodenBullet(Vector3 position, Ray ray, RaycastHit hit)
    {
        NextUVRectangleIndexWithString("Wood");
        CreateBullet(position, ray, hit);
    }

    public void CreateConcreteBullet(Vector3 position, Ray ray, RaycastHit hit)
    {
        NextUVRectangleIndexWithString("Concrete");
        CreateBullet(position, ray, hit);
    }

    public void CreateGenericBullet(Vector3 position, Ray ray, RaycastHit hit)
    {
        NextUVRectangleIndexWithString("Generic");
        CreateBullet(position, ray, hit);
    }

    /// <summary>
    /// Searches in a fixed order and returns the first mesh with isReadable set. The order is: a
    /// MeshFilter on the collider's object or children; the collider itself if it is a
    /// MeshCollider, else one on the object or children; a UVMesh's originalMesh; then a
    /// MeshCollider under the parent, then under the grandparent. Returns null if none qualifies.
    /// </summary>
    public static Mesh GetProperMesh(Collider collider)
    {
        MeshFilter mesh = collider.gameObject.GetComponentOnSelfOrInChilds<MeshFilter>();

        if (mesh != null && mesh.sharedMesh != null && mesh.sharedMesh.isReadable)
        { 
            return mesh.sharedMesh;
        }

        MeshCollider meshCollider = collider as MeshCollider;

        if (meshCollider == null)
        {
            meshCollider = collider.gameObject.GetComponentOnSelfOrInChilds<MeshCollider>();
        }

        if (meshCollider != null && meshCollider.sharedMesh != null && meshCollider.sharedMesh.isReadable)
        {
            return meshCollider.sharedMesh;
        }

        UVMesh uvMesh = collider.gameObject.GetComponentOnSelfOrInChilds<UVMesh>();

        // The parent is searched for a UVMesh only when the collider's object is a leaf with a
        // parent.
        if (uvMesh == null && collider.transform.childCount == 0 && collider.transform.parent != null)
        {
            uvMesh = collider.transform.parent.gameObject.GetComponentOnSelfOrInChilds<UVMesh>();
        }

        if (uvMesh != null && uvMesh.originalMesh != null && uvMesh.originalMesh.isReadable)
        { 
            return uvMesh.originalMesh;
        }

        if (collider.transform.parent != null)
        {
            meshCollider = collider.transform.parent.gameObject.GetComponentOnSelfOrInChilds<MeshCollider>();

            if (meshCollider != null && meshCollider.sharedMesh != null && meshCollider.sharedMesh.isReadable)
            { 
                return meshCollider.sharedMesh;
            }
        }

        if (collider.transform.parent != null && collider.transform.parent.parent != null)
        {
            meshCollider = collider.transform.parent.parent.gameObject.GetComponentOnSelfOrInChilds<MeshCollider>();
        
            if (meshCollider != null && meshCollider.sharedMesh != null && meshCollider.sharedMesh.isReadable)
            {
                return meshCollider.sharedMesh;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the transform of the object holding the given mesh, searching the collider, its parent
    /// and grandparent hierarchies. Falls back to the collider's transform.
    /// </summary>
    public static Transform GetMeshTransform(Collider collider, Mesh mesh)
    {
        Transform t = collider.transform;

        // Walks the collider, then its parent, then its grandparent, stopping early at the root.
        // This matches the depth that GetProperMesh searches.
        for (int i = 0; i < 3 && t != null; ++i, t = t.parent)
        {
            foreach (MeshFilter f in t.GetComponentsInChildren<MeshFilter>())
                if (f.sharedMesh == mesh) return f.transform;
            foreach (MeshCollider c in t.GetComponentsInChildren<MeshCollider>())
                if (c.sharedMesh == mesh) return c.transform;
            foreach (UVMesh u in t.GetComponentsInChildren<UVMesh>())
                if (u.originalMesh == mesh) return u.transform;
        }

        return collider.transform;
    }

    void CreateBullet(Vector3 position, Ray ray, RaycastHit hit)
    {
        // Hits without a collider or without a readable mesh leave no decal.
        if (hit.collider == null)
            return;

        Mesh mesh = GetProperMesh(hit.collider);

        if (mesh == null)
            return;

        // Drops the oldest projector first, so the count stays at maxBulletDecals.
        if (m_DecalProjectors.Count >= maxBulletDecals)
        {
            DecalProjector oldProjector = m_DecalProjectors[0];
            m_DecalProjectors.RemoveAt(0);
            m_DecalsMesh.RemoveProjector(oldProjector);
        }

        // Subtracting offset times -normal moves the point off the surface along the normal. For
        // example, a hit at (0,0,0) with normal (0,1,0) gives (0,0.025,0).
        Vector3 modifiedPos = position - decalProjectorOffset * -hit.normal;
        // Points the projector into the surface, with world up as the reference axis for its
        // orientation.
        Quaternion rot = ProjectorRotationUtility.ProjectorRotation(-hit.normal, Vector3.up);
        // A random turn of 0–360 degrees about the projector's Y axis gives each hole a different
        // orientation.
        Quaternion rndRot = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
        rot *= rndRot;

        // The same UV rectangle index is passed for both UV arguments.
        DecalProjector projector = new DecalProjector(modifiedPos, rot, decalProjectorScale, cullingAngle, meshOffset, m_UVRectangleIndex, m_UVRectangleIndex);
        m_DecalProjectors.Add(projector);
        m_DecalsMesh.AddProjector(projector);

        // The hit mesh is in local space, so its transform's matrices are needed to place it
        // relative to the world-space projectors.
        Transform meshTransform = GetMeshTransform(hit.collider, mesh);
        Matrix4x4 worldToLocalMatrix = meshTransform.worldToLocalMatrix;
        Matrix4x4 localToWorldMatrix = meshTransform.localToWorldMatrix;

        // Order matters here: the target geometry is added, then cut to the projector volumes,
        // then pushed off the surface by meshOffset, then uploaded to the renderer.
        m_DecalsMesh.Add(mesh, worldToLocalMatrix, localToWorldMatrix);
        m_DecalsMeshCutter.CutDecalsPlanes(m_DecalsMesh);
        m_DecalsMesh.OffsetActiveProjectorVertices();
        m_Decals.UpdateDecalsMeshes(m_DecalsMesh);
    }
}
