/*
 * Switches the material of the atlas used by this object's UISprite between quality levels, as a
 * QualityProvider subclass. The high- and low-quality variants load the material named by the
 * first entry of materials or materialsLQ through Resources.Load and set the atlas pixelSize to 1
 * or 2; each logs an error instead when materials does not hold exactly one entry.
 */
using UnityEngine;

namespace UnityHelpers
{
    [RequireComponent(typeof(UISprite))]
    public class SpriteQualityProvider : QualityProvider
    {
        public override Material[] GetAttachedMaterials()
        {
            UISprite sprite = GetComponent<UISprite>();
            // Returns the atlas material alone, or an empty array when it has none.
            if (sprite.atlas.spriteMaterial != null)
            {
                return new[] { sprite.atlas.spriteMaterial };
            }

            return new Material[0];
        }

        public override void DetachMaterials(Material defaultMaterial)
        {
            UISprite sprite = GetComponent<UISprite>();
            if (sprite.atlas.spriteMaterial != null)
            {
                // Detaching is refused until both name lists are filled.
                if (materialsLQ.Count > 0 && materials.Count > 0)
                {
                    sprite.atlas.spriteMaterial = defaultMaterial;
                }
                else
                {
                    DDebug.LogError("You can not call DetachMaterials before build LQ materials!", LogTags.defaultTag);
                }
            }
        }

        protected override void AttachMaterialsLQ()
        {
            UISprite sprite = GetComponent<UISprite>();

            if (materialsLQ.Count > 0)
            {

                if (materials.Count != 1)
                {
                    DDebug.LogError("UIAtlas should has only 1 material! " + name, LogTags.defaultTag);
                }
                else
                {
                    UIAtlas atlas = sprite.atlas;
                    // These assignments change the atlas object itself, not this sprite alone.
                    atlas.pixelSize = 2;
                    atlas.spriteMaterial = Resources.Load(materialsLQ[0]) as Material;
                }
            }
        }

        protected override void AttachMaterialsHQ()
        {
            UISprite sprite = GetComponent<UISprite>();

            if (materials.Count > 0)
            {
                DDebug.Log("AttachMaterialsHQ", LogTags.defaultTag);

                if (materials.Count != 1)
                {
                    DDebug.LogError("UIAtlas should has only 1 material! " + name, LogTags.defaultTag);
                }
                else
                {
                    UIAtlas atlas = sprite.atlas;
                    atlas.pixelSize = 1;
                    atlas.spriteMaterial = Resources.Load(materials[0]) as Material;
                }
            }
        }
    }
}
