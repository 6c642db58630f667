using UnityEngine;

/*
 * Rescales a sprite to fit a rectangle (given as UIWidget).
 * The sprite will fill the rectangle's width (not DEformed) as close as possible.
 * 
 * If you want to position it, set your target x / y first then call FitSpriteInside.
 * 
 * No rotation support.
 */

public static class UISpriteScaler 
{	
    public static void FitSpriteInside(UISprite spriteToRescale, UIWidget rectToFitIn)
	{
        if (rectToFitIn == null || spriteToRescale == null)
			return;

        // Free aspect lets MakePixelPerfect restore the native size; BasedOnWidth then keeps that
        // ratio while the anchors set the width.
        spriteToRescale.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        spriteToRescale.MakePixelPerfect();
        spriteToRescale.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
        // Only left and right anchors are copied, so the height follows the width and the vertical
        // position is not changed.
        spriteToRescale.leftAnchor.target = rectToFitIn.leftAnchor.target;
        spriteToRescale.leftAnchor.absolute = rectToFitIn.leftAnchor.absolute;
        spriteToRescale.rightAnchor.target = rectToFitIn.rightAnchor.target;
        spriteToRescale.rightAnchor.absolute = rectToFitIn.rightAnchor.absolute;
        // Rebinds the anchors to the new targets before updating the layout.
        spriteToRescale.ResetAnchors(true);
        spriteToRescale.UpdateAnchors();
    }

    static void ClearAnchors(UIWidget widget)
    {
        widget.leftAnchor = null;
        widget.rightAnchor = null;
        widget.topAnchor = null;
        widget.bottomAnchor = null;
    }
}
