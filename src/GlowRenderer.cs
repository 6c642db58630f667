/*
 * Blurs a given render texture in place by recording a command buffer on a camera: the texture is
 * copied into a downsampled temporary, ping-ponged between two temporaries through blurMaterial
 * for the requested passes, and copied back. Instance is set by each Awake and cleared when that
 * instance is destroyed.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class GlowRenderer : MonoBehaviour
{

    public static GlowRenderer Instance;

    [SerializeField]
    private Shader blurShader;

    private Material blurMaterial;

    private CommandBuffer commandBuffer;

    private void Awake()
    {
        Instance = this;
        blurMaterial = new Material(blurShader);
        commandBuffer = new CommandBuffer();
    }

    private void OnDestroy()
    {
        commandBuffer.Dispose();
        if (Instance == this)
        {
            Destroy(Instance);
            Instance = null;
        }
    }

    public void RenderGlow(RenderTexture textureToGlow, Camera cam, int downsampleFactor, int iterations, float blurMinSpread, float blurSpread)
    {
        // Removing before adding keeps the same buffer from being attached to this camera event
        // more than once across repeated calls.
        cam.RemoveCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, commandBuffer);
        cam.AddCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, commandBuffer);

        RenderTargetIdentifier destinationRenderTargetId = new RenderTargetIdentifier(textureToGlow);

        RenderTargetIdentifier blurRed = new RenderTargetIdentifier(Shader.PropertyToID("_GlowBlur1"));
        RenderTargetIdentifier blurBlue = new RenderTargetIdentifier(Shader.PropertyToID("_GlowBlur2"));


        // Clearing drops the commands recorded by the previous call, since the whole chain is
        // rebuilt each time.
        commandBuffer.Clear();
        commandBuffer.SetRenderTarget(destinationRenderTargetId);

        // Integer division: a 1920 by 1080 texture with factor 4 gives 480 by 270; a factor of 0
        // throws.
        int width = textureToGlow.width / downsampleFactor;
        int height = textureToGlow.height / downsampleFactor;

        commandBuffer.GetTemporaryRT(Shader.PropertyToID("_GlowBlur1"), width, height, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
        commandBuffer.GetTemporaryRT(Shader.PropertyToID("_GlowBlur2"), width, height, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
        commandBuffer.Blit(destinationRenderTargetId, blurRed);

        bool redOutput = true;

        for (int i = 0; i < iterations; i++)
        {
            // The offset grows per pass; with minimum 1 and spread 0.5 the passes use 1, 1.5, 2
            // and so on.
            float spread = blurMinSpread + (blurSpread * i);
            commandBuffer.SetGlobalFloat("_GlowBlurOffset", spread);
            if (redOutput)
                commandBuffer.Blit(blurRed, blurBlue, blurMaterial);
            else
                commandBuffer.Blit(blurBlue, blurRed, blurMaterial);

            redOutput = !redOutput;
        }

        // After the loop redOutput names the target written last: three passes go red to blue,
        // blue to red, red to blue, leaving it false so blue is copied back; zero passes copy back
        // the plain downsampled red.
        commandBuffer.Blit(redOutput ? blurRed : blurBlue, destinationRenderTargetId);
        commandBuffer.ReleaseTemporaryRT(Shader.PropertyToID("_GlowBlur1"));
        commandBuffer.ReleaseTemporaryRT(Shader.PropertyToID("_GlowBlur2"));
    }
}
