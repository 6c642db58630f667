/*
 * Bakes blob shadows as decal projectors for each ShadowBakingSettings under the "Static" object:
 * the object's old projectors are destroyed, then one floor projector goes under the
 * FloorShadowDecals root and up to four wall projectors under the WallShadowDecals root, sized
 * from mesh and renderer bounds. CheckShadowDecals finds and caches both roots by name and runs
 * before any work. One static UV rectangle index is moved to a rectangle named after the shadow
 * type before each group is built, and every projector in the group copies it. Tilted objects get
 * soft shadow types and are placed from their world bounds.
 */
using System.Collections.Generic;
using System.Linq;
using Edelweiss.DecalSystem;
using UnityEngine;
using UnityHelpers;

public class ShadowBaking : MonoBehaviour
{
    /// <summary>
    /// Cached FloorShadowDecals root; read through the property so CheckShadowDecals can fill it
    /// first, and the parent of every floor projector.
    /// </summary>
    static DS_Decals shadowFloorDecals = null;
    public static DS_Decals ShadowFloorDecals { get { CheckShadowDecals(); return shadowFloorDecals; } }

    static DS_Decals shadowWallDecals = null;
    public static DS_Decals ShadowWallDecals { get { CheckShadowDecals(); return shadowWallDecals; } }

    /// <summary>
    /// Single UV rectangle index shared by floor and wall selection; it carries over between
    /// objects, so each search starts just after the last pick.
    /// </summary>
    static int m_UVRectangleIndex = 0;

    /// <summary>
    /// Destroys the GameObject of every DS_DecalProjector found on or under both decal roots.
    /// </summary>
    public static void CleanProjectors()
    {
        CheckShadowDecals();

        // GetComponent yields null when the named object has no DS_Decals component, which this
        // check catches before any root is touched.
        if (shadowWallDecals == null || shadowFloorDecals == null)
        {
            DDebug.LogError("No shadow decals available!", LogTags.defaultTag);
            return;
        }

        var projectors = shadowWallDecals.gameObject.GetComponentSOnSelfOrInChilds<DS_DecalProjector>();
        foreach (var projector in projectors)
        {
            DestroyImmediate(projector.gameObject);
        }

        var projector2 = shadowFloorDecals.gameObject.GetComponentSOnSelfOrInChilds<DS_DecalProjector>();
        foreach (var projector in projector2)
        {
            DestroyImmediate(projector.gameObject);
        }
    }

    public static void CreateShadowsForAllObjects()
    {
        var root = GameObject.Find("Static");
        var objects = root.GetComponentSOnSelfOrInChilds<ShadowBakingSettings>();

        foreach (var settings in objects)
        {
            CreateShadowsForObject(settings);
        }
    }

    /// <summary>
    /// Collapses each hard, medium or soft rectangle, square or gradient type to its soft variant;
    /// every other value becomes circleSoft.
    /// </summary>
    static ShadowType GetSoftType(ShadowType type)
    {
        switch (type)
        {
            case ShadowType.rectangleHard:
            case ShadowType.rectangleMedium:
            case ShadowType.rectangleSoft:
                return ShadowType.rectangleSoft;

            case ShadowType.squareHard:
            case ShadowType.squareMedium:
            case ShadowType.squareSoft:
                return ShadowType.squareSoft;

            case ShadowType.gradientHard:
            case ShadowType.gradientMedium:
            case ShadowType.gradientSoft:
                return ShadowType.gradientSoft;
        }

        return ShadowType.circleSoft;
    }

    public static void CreateShadowsForObject(ShadowBakingSettings settings)
    {
        CheckShadowDecals();

        if (shadowWallDecals == null || shadowFloorDecals == null)
        {
            DDebug.LogError("No shadow decals available!", LogTags.defaultTag);
            return;
        }

        // Old projectors of this object are destroyed and the lists replaced, so rebaking the same
        // object does not stack shadows.
        foreach (var proj in settings.shadowFloorProjectors)
        {
            DestroyImmediate(proj);
        }
        settings.shadowFloorProjectors = new List<GameObject>();

        foreach (var proj in settings.shadowWallProjectors)
        {
            DestroyImmediate(proj);
        }
        settings.shadowWallProjectors = new List<GameObject>();

        // Placement and tilt come from the parent transform, while mesh and renderer bounds come
        // from this object, which must have a parent, a MeshFilter and a MeshRenderer.
        var objectTransform = settings.gameObject.transform.parent;
        var objectMeshFilter = settings.gameObject.GetComponent<MeshFilter>();
        var meshRenderer = settings.gameObject.GetComponent<MeshRenderer>();

        var shadowType = settings.type;
        var wallType = settings.wallType;

        bool isSlanted = false;
        {
            var euler = objectTransform.rotation.eulerAngles;
            // Any X or Z Euler angle above 5 degrees counts as slanted here, values near 360
            // included, whereas the projector builders test only the 5 to 355 range.
            if (euler.x > 5 || euler.z > 5 || euler.x > 355 || euler.z > 355) isSlanted = true;
        }

        if (isSlanted)
        {
            shadowType = GetSoftType(shadowType);
            wallType = GetSoftType(wallType);
        }

        //floor
        NextFloorUVRectangleIndexWithString(shadowType.ToString());

        // The UV index is chosen before the floor projector is built because CreateFloorProjector
        // copies the current m_UVRectangleIndex.
        settings.shadowFloorProjectors.Add(
            CreateFloorProjector(settings,
                objectTransform,
                objectMeshFilter.sharedMesh.bounds,
                meshRenderer.bounds));

        // A second search, now in the wall decals' rectangles, starts from the floor pick and sets
        // the index every wall projector below copies.
        NextWallUVRectangleIndexWithString(wallType.ToString());

        // fourDecals builds projectors at both X sides and both Z sides even for slanted objects;
        // the other two layouts build none when slanted, and any other value builds no wall
        // projector.
        if (settings.wallDecals == WallShadowDecals.fourDecals)
        {
            //wall X
            settings.shadowWallProjectors.Add(
            CreateWallProjectorX(settings,
                objectTransform,
                objectMeshFilter.sharedMesh.bounds,
                meshRenderer.bounds,
                -1));
            settings.shadowWallProjectors.Add(
            CreateWallProjectorX(settings,
                objectTransform,
                objectMeshFilter.sharedMesh.bounds,
                meshRenderer.bounds,
                1));

            //wall Y
            settings.shadowWallProjectors.Add(
            CreateWallProjectorZ(settings,
                objectTransform,
                objectMeshFilter.sharedMesh.bounds,
                meshRenderer.bounds,
                -1));
            settings.shadowWallProjectors.Add(
            CreateWallProjectorZ(settings,
                objectTransform,
                objectMeshFilter.sharedMesh.bounds,
                meshRenderer.bounds,
                1));
        }
        else
        if (settings.wallDecals == WallShadowDecals.twoDecals)
        {
            if (!isSlanted)
            {
                //wall X
                settings.shadowWallProjectors.Add(
                CreateWallProjectorX(settings,
                    objectTransform,
                    objectMeshFilter.sharedMesh.bounds,
                    meshRenderer.bounds,
                    -1));
                settings.shadowWallProjectors.Add(
                CreateWallProjectorX(settings,
                    objectTransform,
                    objectMeshFilter.sharedMesh.bounds,
                    meshRenderer.bounds,
                    1));
            }
        }
        else
        if (settings.wallDecals == WallShadowDecals.oneUltraSurround)
        {
            if (!isSlanted)
            {
                // Surround layout: a single projector with sign -1, built only for level objects.
                settings.shadowWallProjectors.Add(
                CreateWallProjectorSurround(settings,
                    objectTransform,
                    objectMeshFilter.sharedMesh.bounds,
                    meshRenderer.bounds,
                    -1));
            }
        }
    }

    /// <summary>
    /// Builds a level floor decal: an untilted object is centred on its pivot and sized from mesh
    /// bounds, a tilted one is centred on its world bounds and sized from them.
    /// </summary>
    static GameObject CreateFloorProjector(ShadowBakingSettings settings, Transform objectTransform, Bounds localBounds, Bounds globalBounds)
    {
        GameObject projGO = new GameObject("Floor");
        DS_DecalProjector proj = projGO.AddComponent<DS_DecalProjector>();
        proj.meshOffset = 0.02f;

        bool needCorrectOffset = false;
        Vector3 position = objectTransform.position;
        Vector3 euler = objectTransform.rotation.eulerAngles;
        Vector3 scale;

        // With shadowSize 1.5, size is 0.5; mesh bounds of 2 by 1 (proportion 2) give
        // 2*(1+0.5/2)=2.5 by 1*1.5=1.5, and 1 by 2 (proportion 0.5) give 1.5 by 2*(1+0.5*0.5)=2.5,
        // so the long side grows less.
        float size = settings.shadowSize - 1;
        float multiplier = 1;
        float proportion;
        // Tilt test used by all projector builders: an X or Z Euler angle strictly between 5 and
        // 355 degrees.
        if (euler.x > 5 && euler.x < 355 || euler.z > 5 && euler.z < 355)
        {
            needCorrectOffset = true;
        }

        if (!needCorrectOffset)
        {
            // Lifts the decal slightly above the pivot: 0.015 when the pivot is at or below 0.015,
            // 0.025 otherwise.
            if (objectTransform.position.y <= 0.015f) position.y += 0.015f;
            else position.y += 0.025f;

            proportion = (localBounds.size.x / localBounds.size.z);
            if (proportion > 1)
            {
                scale = new Vector3(localBounds.size.x * (1 + size / proportion), settings.shadowThickness, localBounds.size.z * settings.shadowSize);
            }
            else scale = new Vector3(localBounds.size.x * settings.shadowSize, settings.shadowThickness, localBounds.size.z * (1 + size * proportion));
        }
        else
        {
            position.x = globalBounds.center.x;
            position.z = globalBounds.center.z;
            // A world-bounds bottom at or below 0.015 pins the decal to height 0.015; otherwise it
            // sits 0.015 above that bottom.
            if (globalBounds.center.y - globalBounds.extents.y <= 0.015f) position.y = 0.015f; //correct offset for floor
            else
            {
                position.y += 0.015f;
                position.y = globalBounds.center.y - globalBounds.extents.y + 0.015f; //correct offset for floor
            }


            // Pitch and roll are dropped so the decal stays level and keeps only the object's yaw.
            euler.x = 0f;
            euler.z = 0f;
            proportion = (globalBounds.size.x / globalBounds.size.z);
            if (proportion > 1)
            {
                scale = new Vector3(globalBounds.size.x * (1 + size / proportion), settings.shadowThickness, globalBounds.size.z * settings.shadowSize);
            }
            else scale = new Vector3(globalBounds.size.x * settings.shadowSize, settings.shadowThickness, globalBounds.size.z * (1 + size * proportion));
        }


        projGO.transform.position = position;
        projGO.transform.rotation = Quaternion.Euler(euler);
        // Translate defaults to local space, so the optional offset is applied along the
        // yaw-rotated axes.
        projGO.transform.Translate(settings.optionalPositionOffset);
        scale *= multiplier;
        projGO.transform.localScale = scale;
        // Assigning parent keeps the world placement set above; the projector then sits under the
        // floor root that CleanProjectors clears.
        projGO.transform.parent = shadowFloorDecals.transform;
        proj.uv1RectangleIndex = m_UVRectangleIndex;
        proj.uv2RectangleIndex = m_UVRectangleIndex;

        return projGO;
    }

    /// <summary>
    /// Builds the wall decal for one X side, sign -1 or 1; scale is mesh X size times wallSize,
    /// shadowThickness and wallHeight.
    /// </summary>
    static GameObject CreateWallProjectorX(ShadowBakingSettings settings, Transform objectTransform, Bounds localBounds, Bounds globalBounds, float sign)
    {
        GameObject projGO = new GameObject("Wall X " + sign);
        DS_DecalProjector proj = projGO.AddComponent<DS_DecalProjector>();
        proj.meshOffset = 0.02f;

        Vector3 position = objectTransform.position;
        Vector3 scale = new Vector3(localBounds.size.x * settings.wallSize, settings.shadowThickness, settings.wallHeight);

        Vector3 euler = objectTransform.rotation.eulerAngles;
        bool correctByBorders = false;
        {
            // A tilted object moves the start point to the bottom centre of its world bounds and
            // later doubles the thickness.
            if (euler.x > 5 && euler.x < 355 || euler.z > 5 && euler.z < 355)
            {
                position.x = globalBounds.center.x;
                position.z = globalBounds.center.z;
                position.y = globalBounds.center.y - globalBounds.extents.y;
                correctByBorders = true;
            }
        }

        projGO.transform.position = position;
        euler.x = 0;
        euler.z = 0;
        projGO.transform.rotation = Quaternion.Euler(euler);
        projGO.transform.Translate(settings.optionalPositionOffset);
        // Adds a 90-degree pitch and a yaw of sign*90+90: sign -1 gives 0 degrees, sign 1 gives
        // 180, so the two calls face opposite sides.
        projGO.transform.rotation = projGO.transform.rotation * Quaternion.Euler(90f, sign * 90 + 90, 0);
        // In the turned local frame, pushes out by half the mesh Z size plus 0.05 and shifts by
        // -0.25 plus customWallYOffset.
        projGO.transform.Translate(0f, localBounds.size.z / 2 + 0.05f, -0.25f + settings.customWallYOffset);

        if (correctByBorders) scale.y *= 2;

        projGO.transform.localScale = scale;
        projGO.transform.parent = shadowWallDecals.transform;
        proj.uv1RectangleIndex = m_UVRectangleIndex;
        proj.uv2RectangleIndex = m_UVRectangleIndex;

        return projGO;
    }

    /// <summary>
    /// Same steps as the X builder for the Z sides: width from mesh Z size, yaw of sign*90 (-90 or
    /// 90), and push-out by half the mesh X size.
    /// </summary>
    static GameObject CreateWallProjectorZ(ShadowBakingSettings settings, Transform objectTransform, Bounds localBounds, Bounds globalBounds, float sign)
    {
        GameObject projGO = new GameObject("Wall Y " + sign);
        DS_DecalProjector proj = projGO.AddComponent<DS_DecalProjector>();
        proj.meshOffset = 0.02f;

        Vector3 position = objectTransform.position;
        Vector3 scale = new Vector3(localBounds.size.z * settings.wallSize, settings.shadowThickness, settings.wallHeight);

        Vector3 euler = objectTransform.rotation.eulerAngles;
        bool correctByBorders = false;
        {
            if (euler.x > 5 && euler.x < 355 || euler.z > 5 && euler.z < 355)
            {
                position.x = globalBounds.center.x;
                position.z = globalBounds.center.z;
                position.y = globalBounds.center.y - globalBounds.extents.y;
                correctByBorders = true;
            }
        }

        projGO.transform.position = position;
        euler.x = euler.z = 0;
        projGO.transform.position = position;
        projGO.transform.rotation = Quaternion.Euler(euler);
        projGO.transform.Translate(settings.optionalPositionOffset);
        projGO.transform.rotation = projGO.transform.rotation * Quaternion.Euler(90f, sign * 90, 0);
        projGO.transform.Translate(0f, localBounds.size.x / 2 + 0.05f, -0.25f + settings.customWallYOffset);

        if (correctByBorders) scale.y *= 2;

        projGO.transform.localScale = scale;
        projGO.transform.parent = shadowWallDecals.transform;
        proj.uv1RectangleIndex = m_UVRectangleIndex;
        proj.uv2RectangleIndex = m_UVRectangleIndex;

        return projGO;
    }

    /// <summary>
    /// Same placement as the X builder with the given sign, so sign -1 gives yaw 0; its culling
    /// angle is opened to 180 degrees.
    /// </summary>
    static GameObject CreateWallProjectorSurround(ShadowBakingSettings settings, Transform objectTransform, Bounds localBounds, Bounds globalBounds, float sign)
    {
        GameObject projGO = new GameObject("Wall Surround " + sign);
        DS_DecalProjector proj = projGO.AddComponent<DS_DecalProjector>();
        proj.meshOffset = 0.02f;

        Vector3 position = objectTransform.position;
        Vector3 scale = new Vector3(localBounds.size.x * settings.wallSize, settings.shadowThickness, settings.wallHeight);

        Vector3 euler = objectTransform.rotation.eulerAngles;
        bool correctByBorders = false;
        {
            if (euler.x > 5 && euler.x < 355 || euler.z > 5 && euler.z < 355)
            {
                position.x = globalBounds.center.x;
                position.z = globalBounds.center.z;
                position.y = globalBounds.center.y - globalBounds.extents.y;
                correctByBorders = true;
            }
        }

        projGO.transform.position = position;
        euler.x = euler.z = 0;
        projGO.transform.position = position;
        projGO.transform.rotation = Quaternion.Euler(euler);
        projGO.transform.Translate(settings.optionalPositionOffset);
        projGO.transform.rotation = projGO.transform.rotation * Quaternion.Euler(90f, sign * 90f + 90f, 0);
        projGO.transform.Translate(0f, localBounds.size.z / 2 + 0.05f, -0.25f + settings.customWallYOffset);

        if (correctByBorders) scale.y *= 2;

        projGO.transform.localScale = scale;
        projGO.transform.parent = shadowWallDecals.transform;
        proj.uv1RectangleIndex = m_UVRectangleIndex;
        proj.uv2RectangleIndex = m_UVRectangleIndex;
        proj.cullingAngle = 180f;

        return projGO;
    }

    /// <summary>
    /// Finds each decal root by name when its cached field compares equal to null, which with
    /// Unity's null check also covers destroyed roots, then destroys any object named ShadowDecals
    /// on every call, property reads included.
    /// </summary>
    static void CheckShadowDecals()
    {
        if (shadowFloorDecals == null)
        {
            shadowFloorDecals = GameObject.Find("FloorShadowDecals").GetComponent<DS_Decals>();
        }

        if (shadowWallDecals == null)
        {
            shadowWallDecals = GameObject.Find("WallShadowDecals").GetComponent<DS_Decals>();
        }

        GameObject wallShadowDecals = GameObject.Find("ShadowDecals");
        if (wallShadowDecals)
        {
            DestroyImmediate(wallShadowDecals);
        }
    }

    #region UV
    static void NextWallUVRectangleIndexWithString(string pattern)
    {
        if (shadowWallDecals == null) return;
        SelectUvCompatibleString(pattern, shadowWallDecals);
    }

    static void NextFloorUVRectangleIndexWithString(string pattern)
    {
        if (shadowFloorDecals == null) return;
        SelectUvCompatibleString(pattern, shadowFloorDecals);
    }

    /// <summary>
    /// Moves the shared index forward, wrapping to 0, until a rectangle name contains the pattern;
    /// the current index is always skipped first. If no name matches, it stops after one full pass
    /// back on the starting index, and an empty list throws.
    /// </summary>
    static void SelectUvCompatibleString(string pattern, DS_Decals source)
    {
        int attempts = 0;
        do
        {
            // Example: four rectangles, index 2, only rectangle 0 matching: index goes to 3, then
            // wraps to 0 and stops after two attempts. Contains matches substrings, so a type name
            // matches any rectangle name that includes it.
            m_UVRectangleIndex++;
            attempts++;

            if (m_UVRectangleIndex >= source.CurrentUvRectangles.Length)
            {
                m_UVRectangleIndex = 0;
            }
        } while (!source.CurrentUvRectangles[m_UVRectangleIndex].name.Contains(pattern) && attempts < source.CurrentUvRectangles.Length);
    }
    #endregion
}
