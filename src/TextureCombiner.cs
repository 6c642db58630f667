using UnityEngine;

public class TextureCombiner
{
    /// <summary>
    /// Multiplies same-sized RGB24 or RGBA32 textures pixel by pixel; any mismatch returns null.
    /// Textures must be readable for GetPixel.
    /// </summary>
    public static Texture2D CombineTextures(Texture2D[] textures, bool mipmap = false)
    {
        // FIRST CHECK TO SEE IF ANY TEXTURES EXIST
        if (textures.Length <= 0)
            return null;

        //ELSE SET UP WIDTH AND HEIGHT VALUES FOR FIRST TEXTURE
        int width = textures[0].width;
        int height = textures[0].height;

        //NOW COMPARE THIS TO THE OTHER TEXTURES AND
        //IF ANY ARE NON-MATCHING, RETURN NULL.
        foreach (Texture2D t in textures)
        {
            if (t.width != width || t.height != height)
            {
                DDebug.LogError("Can't combine textures with diffrenet sizes.", LogTags.defaultTag);
                return null;
            }

            if (t.format != TextureFormat.RGB24 && t.format != TextureFormat.RGBA32)
            {
                DDebug.LogError("Can't combine texture with format other than RGB24, RGBA32.", LogTags.defaultTag);
                return null;
            }
        }

        //NOW PERFORM THE PIXEL COMBINE

        //CREATE A NEW TEXTURE THAT WILL RECEIVE THE COMBINED TEXTURES
        Texture2D combinedTexture = new Texture2D(width, height, TextureFormat.RGB24, mipmap);

        //LOOP THROUGH EACH ROW
        for (int y = 0; y < height; y++)
        {
            //LOOP THROUGH EACH PIXEL IN THE ROW AND MULTIPLY THE TEXTURES' PIXELS
            for (int x = 0; x < width; x++)
            {
                // Starting from white means a single texture comes out unchanged.
                Color pixel = new Color();

                pixel.r = 1f;
                pixel.g = 1f;
                pixel.b = 1f;
                pixel.a = 1f;

                foreach (Texture2D t in textures)
                    pixel *= t.GetPixel(x, y);

                combinedTexture.SetPixel(x, y, pixel);
            }
        }

        // Pixels are uploaded only here; the alpha product is dropped because the result is RGB24.
        combinedTexture.Apply();

        return combinedTexture;
    }
}
