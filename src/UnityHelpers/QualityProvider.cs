/*
 * Components keep two lists of resource paths, one for full-quality and one for low-quality
 * materials, and at Start load one set with Resources.Load and assign it to the object's Renderer.
 * The set is chosen from the UI camera controller's target scale. Paths can be added at runtime
 * without duplicates, the lists can be cleared, and a default material can replace the loaded
 * ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityHelpers
{
	public class QualityConfig
	{
		public const int qualityDivisor = 2;
	}

	public abstract class QualityProvider : MonoBehaviour 
	{
        public List<string> materials;
		public List<string> materialsLQ;

        void Start()
		{
			ProvideMaterialsWithProperQuality();
		}

        void ProvideMaterialsWithProperQuality()
        {
            var scale = UICameraController.instance.targetScale;
            // Strictly greater, so a scale of exactly 0.5 picks the low-quality set.
            if (scale > 0.5f)
            {
                AttachMaterialsHQ();
            }
            else
            {
                AttachMaterialsLQ();
            }
        }

        public void CleanMaterials()
		{
			materials = null;
			materialsLQ = null;
		}

		/// <summary>
		/// Creates the list on first use; adding a path that is already present does nothing.
		/// </summary>
		public void AddMaterial(string resPath)
		{
			if (materials == null) 
			{
				materials = new List<string>();
			}

			if (!materials.Contains (resPath))
			{
				materials.Add (resPath);
			}
		}

		public void AddMaterialLQ(string resPath)
		{
			if (materialsLQ == null) 
			{
				materialsLQ = new List<string>();
			}
			
			if (!materialsLQ.Contains (resPath))
			{
				materialsLQ.Add (resPath);
			}
		}

        public abstract Material[] GetAttachedMaterials();
        public abstract void DetachMaterials(Material defaultMaterial);

        protected abstract void AttachMaterialsLQ();
        protected abstract void AttachMaterialsHQ();

        /// <summary>
        /// Loads the full-quality set regardless of the target scale.
        /// </summary>
        public void AttachMaterials()
        {
            AttachMaterialsHQ();
        }
	}

    [RequireComponent(typeof(Renderer))]
    public class RendererQualityProvider : QualityProvider
    {
        public override Material[] GetAttachedMaterials()
        {
            return GetComponent<Renderer>().sharedMaterials;
        }

        public override void DetachMaterials(Material defaultMaterial)
        {
            if (GetComponent<Renderer>().sharedMaterials.Length > 0)
            {
                // Swaps in the default only when both path lists hold entries; a renderer with no
                // materials is left as is.
                if (materialsLQ.Count > 0 && materials.Count > 0)
                {
                    GetComponent<Renderer>().sharedMaterial = defaultMaterial;
                }
                else
                {
                    DDebug.LogError("You can not call DetachMaterials before build LQ materials!", LogTags.defaultTag);
                }
            }
        }

        protected override void AttachMaterialsLQ()
        {
            // An empty list leaves the renderer's current materials unchanged.
            if (materialsLQ.Count > 0)
            {
                var mRenderer = GetComponent<Renderer>();
                Material[] loadedMaterials = new Material[materialsLQ.Count];
                for (int i = 0; i < materialsLQ.Count; i++)
                {
                    // Resources.Load gives null for a missing path, and the cast gives null for an
                    // asset that is not a material, so such slots end up null.
                    loadedMaterials[i] = Resources.Load(materialsLQ[i]) as Material;
                }
                mRenderer.sharedMaterials = loadedMaterials;
            }
        }

        protected override void AttachMaterialsHQ()
        {
            if (materials.Count > 0)
            {
                var mRenderer = GetComponent<Renderer>();
                Material[] loadedMaterials = new Material[materials.Count];
                for (int i = 0; i < materials.Count; i++)
                {
                    loadedMaterials[i] = Resources.Load(materials[i]) as Material;
                }
                mRenderer.sharedMaterials = loadedMaterials;
            }
        }
    }
}
