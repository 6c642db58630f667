// Stand-in for the Unity engine (UnityEngine.Rendering): CommandBuffer and render targets; records nothing to a GPU.
using System;

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeDepthTexture = 0,
        AfterDepthTexture = 1,
        BeforeDepthNormalsTexture = 2,
        AfterDepthNormalsTexture = 3,
        BeforeGBuffer = 4,
        AfterGBuffer = 5,
        BeforeLighting = 6,
        AfterLighting = 7,
        BeforeFinalPass = 8,
        AfterFinalPass = 9,
        BeforeForwardOpaque = 10,
        AfterForwardOpaque = 11,
        BeforeImageEffectsOpaque = 12,
        AfterImageEffectsOpaque = 13,
        BeforeSkybox = 14,
        AfterSkybox = 15,
        BeforeForwardAlpha = 16,
        AfterForwardAlpha = 17,
        BeforeImageEffects = 18,
        AfterImageEffects = 19,
        AfterEverything = 20
    }

    public struct RenderTargetIdentifier
    {
        readonly int m_NameID;
        readonly Texture m_Texture;

        public RenderTargetIdentifier(int nameID) { m_NameID = nameID; m_Texture = null; }
        public RenderTargetIdentifier(string name) { m_NameID = Shader.PropertyToID(name); m_Texture = null; }
        public RenderTargetIdentifier(Texture tex) { m_NameID = -1; m_Texture = tex; }

        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
    }

    public class CommandBuffer : IDisposable
    {
        int m_Count;

        public CommandBuffer() { }

        public string name { get; set; }

        public void Clear() { m_Count = 0; }
        public void Dispose() { m_Count = 0; }
        public void Release() { m_Count = 0; }

        public void SetRenderTarget(RenderTargetIdentifier rt) { m_Count++; }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            // Unity reads a negative width or height as the camera's pixel size divided by its
            // magnitude (-1 full size, -2 half). This stub throws for any size that is not above
            // zero.
            if (width <= 0 || height <= 0) throw new ArgumentException("RenderTexture size must be positive");
            m_Count++;
        }
        public void ReleaseTemporaryRT(int nameID) { m_Count++; }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { m_Count++; }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { m_Count++; }
        public void SetGlobalFloat(string name, float value) { m_Count++; }
        public void SetGlobalFloat(int nameID, float value) { m_Count++; }
    }
}
