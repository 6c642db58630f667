/*
 * Holds path constants built with the platform's separator, and a serializable snapshot of a
 * transform's world pose that can be written onto another object.
 */
using System.IO;
using UnityEngine;

public class Module
{
    public static readonly char sep = Path.DirectorySeparatorChar;

    public static readonly string ResourcesPath = "Assets" + sep + "Resources" + sep;
    public static readonly string ModulesPath = "Info" + sep + "Modules" + sep;
    /// <summary>
    /// With a backslash separator this gives Assets\Resources\Info\Modules\.
    /// </summary>
    public static readonly string AssetDatabasePath = ResourcesPath + ModulesPath;

    [System.Serializable]
    public class TransformData
    {
        [SerializeField]
        public Vector3 position;
        [SerializeField]
        public Vector3 scale;
        [SerializeField]
        public Quaternion rotation;

        public TransformData(Transform transform)
        {
            position = transform.position;
            // lossyScale is world scale, but Apply writes it as localScale. The two sizes match
            // only when the target has no scaled parent.
            scale = transform.lossyScale;
            rotation = transform.rotation;
        }

        public void Apply(GameObject obj)
        {
            Transform objTransform = obj.transform;

            objTransform.position = position;
            objTransform.localScale = scale;
            objTransform.rotation = rotation;
        }
    }
}
