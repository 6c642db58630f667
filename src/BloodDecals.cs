using UnityEngine;
using Edelweiss.DecalSystem;
using System.Collections.Generic;

// Creates blood and bullet decals on hit meshes
public class BloodDecals : MonoBehaviour
{
    public GameObject               decalsPrefab;

    DS_Decals                       m_Decals;
    DecalsMesh                      m_DecalsMesh;
    DecalsMeshCutter                m_DecalsMeshCutter;
    int                             m_UVRectangleIndex = 0;
    public int                      maxBulletDecals         = 80;
    List< DecalProjector >          m_DecalProjectors       = new List< DecalProjector >();
    public float                    decalProjectorOffset    = 0.5f;
    public Vector3                  decalProjectorScale     = new Vector3( 0.2f, 2.0f, 0.2f );
    float                           cullingAngle            = 80.0f;
    public float                    meshOffset              = 0.02f;

    // Increase values of UVRectangleIndex and check index ranges
    void NextUVRectangleIndex()
    {
        m_UVRectangleIndex++;
        if( m_UVRectangleIndex >= m_Decals.CurrentUvRectangles.Length )
        {
            m_UVRectangleIndex = 0;
        }
    }

    // Increase values of UVRectangleIndex until the rectangle name contains the pattern
    void NextUVRectangleIndexWithString( string pattern )
    {
        // The index is advanced before the name is tested, so repeated calls cycle through every
        // rectangle that matches. If no rectangle name contains the pattern, this loop never ends.
        do
        {
            m_UVRectangleIndex++;
            if( m_UVRectangleIndex >= m_Decals.CurrentUvRectangles.Length )
            {
                m_UVRectangleIndex = 0;
            }
        }
        while( !m_Decals.CurrentUvRectangles[m_UVRectangleIndex].name.Contains( pattern ) );
    }

    // This initialization executed by Unity
    void Awake()
    {
        // If the prefab has no DS_Decals, m_DecalsMesh stays null, and any later decal call that
        // reaches the mesh code will fail.
        GameObject decals = Instantiate( decalsPrefab );
        m_Decals = decals.GetComponentInChildren< DS_Decals >();
        if( m_Decals == null )
        {
           DDebug.LogError( "The 'decalsPrefab' does not contain a 'DS_Decals' instance!", LogTags.defaultTag );
        }
        else
        {
            m_DecalsMesh = new DecalsMesh( m_Decals );
            m_DecalsMeshCutter = new DecalsMeshCutter();
        }        
    }

    public void CreateBloodDecal( Vector3 position, Ray ray, RaycastHit hit )
    {
        // Blood decals take the next rectangle in order, whatever its name.
        NextUVRectangleIndex();
        CreateBullet( position, ray, hit );
    }

    public void CreateMetalBullet( Vector3 position, Ray ray, RaycastHit hit )
    {
        NextUVRectangleIndexWithString( "Metal" );
        CreateBullet( position, ray, hit );
    }

    public void CreateWoodenBullet( Vector3 position, Ray ray, RaycastHit hit )
    {
        NextUVRectangleIndexWithString( "Wood" );
        CreateBullet( position, ray, hit );
    }

    public void CreateConcreteBullet( Vector3 position, Ray ray, RaycastHit hit )
    {
        NextUVRectangleIndexWithString( "Concrete" );
        CreateBullet( position, ray, hit );
    }

    public void CreateGenericBullet( Vector3 position, Ray ray, RaycastHit hit )
    {
        NextUVRectangleIndexWithString( "Generic" );
        CreateBullet( position, ray, hit );
    }

    private void CreateBullet( Vector3 position, Ray ray, RaycastHit hit )
    {            
        // Bullet decals
        if( hit.collider == null )
        {
            return;
        }

        Mesh hitMesh = PlayerBulletDecals.GetProperMesh( hit.collider );
        if( hitMesh == null )
        {
            return;
        }

        // Make sure the number of bullet decals is always less than the maximum
        if( m_DecalProjectors.Count >= maxBulletDecals )
        {
            // If the number of bullet decals reached the maximum
            // Remove the oldest bullet decal
            DecalProjector projector = m_DecalProjectors[0];
            m_DecalProjectors.RemoveAt( 0 );
            m_DecalsMesh.RemoveProjector( projector );
        }            

        // The projector starts back along the shot ray. For example, with an offset of 0.5, a hit
        // at (0,0,10) from a ray along +Z gives (0,0,9.5), so the projector volume still reaches
        // the surface.
        Vector3 decalPosition = position - ( decalProjectorOffset * ray.direction.normalized );
        Quaternion decalRotation = ProjectorRotationUtility.ProjectorRotation( -hit.normal, Vector3.up );

        // A random spin about the projector's axis keeps repeated decals from looking the same.
        Quaternion randomRotation = Quaternion.Euler( 0, Random.Range( 0.0f, 360.0f ), 0 );
        decalRotation = decalRotation * randomRotation;


        if( hitMesh != null )
        {
            DecalProjector newDecal = new DecalProjector( decalPosition,
                decalRotation,
                decalProjectorScale,            // Bullet decals have a certain thickness
                cullingAngle,                   // Maximum angle between surface and decal for the decal to be visible
                meshOffset,                     // Small offset in normals direction, to avoid flickering
                m_UVRectangleIndex,             // Set UV rectangle index of the diffuse texture
                m_UVRectangleIndex              // Set UV rectangle index of the normal map
            );

            m_DecalProjectors.Add( newDecal );
            m_DecalsMesh.AddProjector( newDecal );

            Transform meshTransform = PlayerBulletDecals.GetMeshTransform( hit.collider, hitMesh );
            var worldToLocalMatrix = meshTransform.worldToLocalMatrix;
            var localToWorldMatrix = meshTransform.localToWorldMatrix;
            
            m_DecalsMesh.Add( hitMesh, worldToLocalMatrix, localToWorldMatrix );

            


            // The decal planes are cut only after the hit mesh has been added, and the result is
            // pushed to DS_Decals last.
            m_DecalsMeshCutter.CutDecalsPlanes( m_DecalsMesh );
            m_DecalsMesh.OffsetActiveProjectorVertices();
            m_Decals.UpdateDecalsMeshes( m_DecalsMesh );
        }            
    }
}
