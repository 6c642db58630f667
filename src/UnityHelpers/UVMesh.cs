/*
 * Holds a source mesh, an original mesh, a text asset and a frame name.
 */
using UnityEngine;

namespace UnityHelpers {
    [ExecuteInEditMode]
    public class UVMesh : MonoBehaviour {
        public Mesh sourceMesh;
        public Mesh originalMesh;

        public TextAsset text;
        public string frame;
    }
}
