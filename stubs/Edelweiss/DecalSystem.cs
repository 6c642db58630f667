// Stand-in for the Edelweiss Decal System (namespace Edelweiss.DecalSystem): plain holders that keep what is set on them and build no decal geometry.
using System.Collections.Generic;
using UnityEngine;

namespace Edelweiss.DecalSystem
{
    /// <summary>One named region of the decal atlas.</summary>
    public class UVRectangle
    {
        public string name = string.Empty;
    }

    /// <summary>A decals container. CurrentUvRectangles is empty unless set (as a scene's asset data would).</summary>
    public class DS_Decals : MonoBehaviour
    {
        public UVRectangle[] CurrentUvRectangles = new UVRectangle[0];

        /// <summary>Nothing is drawn.</summary>
        public void UpdateDecalsMeshes(DecalsMesh decalsMesh) { }
    }

    /// <summary>A projector placed in the scene as a component; keeps its values.</summary>
    public class DS_DecalProjector : MonoBehaviour
    {
        public float meshOffset;
        public float cullingAngle = 90f;
        public int uv1RectangleIndex;
        public int uv2RectangleIndex;
    }

    /// <summary>A projector made in code; keeps the values it was made with.</summary>
    public class DecalProjector
    {
        readonly Vector3 position;
        readonly Quaternion rotation;
        readonly Vector3 scale;
        readonly float cullingAngle;
        readonly float meshOffset;
        readonly int uv1RectangleIndex;
        readonly int uv2RectangleIndex;

        public DecalProjector(Vector3 position, Quaternion rotation, Vector3 scale, float cullingAngle, float meshOffset, int uv1RectangleIndex, int uv2RectangleIndex)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
            this.cullingAngle = cullingAngle;
            this.meshOffset = meshOffset;
            this.uv1RectangleIndex = uv1RectangleIndex;
            this.uv2RectangleIndex = uv2RectangleIndex;
        }
    }

    /// <summary>Keeps its projectors; builds no geometry from the meshes added.</summary>
    public class DecalsMesh
    {
        readonly DS_Decals decals;
        readonly List<DecalProjector> projectors = new List<DecalProjector>();

        public DecalsMesh(DS_Decals decals)
        {
            this.decals = decals;
        }

        public void AddProjector(DecalProjector projector) { projectors.Add(projector); }
        public void RemoveProjector(DecalProjector projector) { projectors.Remove(projector); }
        public void Add(Mesh mesh, Matrix4x4 worldToLocalMatrix, Matrix4x4 localToWorldMatrix) { }
        public void OffsetActiveProjectorVertices() { }
    }

    /// <summary>Cuts nothing: there is no geometry here.</summary>
    public class DecalsMeshCutter
    {
        public void CutDecalsPlanes(DecalsMesh decalsMesh) { }
    }

    public static class ProjectorRotationUtility
    {
        /// <summary>
        /// A rotation that points the projector's local down axis along projectionDirection, its
        /// local forward as near to up as the direction allows.
        /// </summary>
        public static Quaternion ProjectorRotation(Vector3 projectionDirection, Vector3 up)
        {
            Vector3 down = projectionDirection.normalized;
            Vector3 forward = up - Vector3.Dot(up, down) * down;
            if (forward.sqrMagnitude < 1e-8f)
            {
                Vector3 other = Mathf.Abs(down.x) < 0.9f ? Vector3.right : Vector3.forward;
                forward = other - Vector3.Dot(other, down) * down;
            }
            return Quaternion.LookRotation(forward.normalized, -down);
        }
    }
}
