/*
 * Scales this transform uniformly so the UI keeps a comparable size on different screens, in edit
 * mode as well as in play mode. ComputeScale resets targetScale to 1 and picks a factor from
 * screen pixels or DPI according to fitTo. It multiplies that factor by scale and, when
 * curveEnabled, by the curve sampled at the screen's size in inches, then caches the result in
 * scale3f. Start computes it once and Update copies the cached vector to localScale each frame, so
 * new settings or resolutions apply only after ComputeScale runs again.
 */
using UnityEngine;

namespace UnityHelpers {
    [ExecuteInEditMode]
    public class UICameraController : MonoSingleton<UICameraController> {

        /// <summary>
        /// pixelsSpace keeps scale 1, screenSpace compares pixels with targetedSize, and
        /// inchesSpace compares DPI with targetedDpi.
        /// </summary>
        public enum mode {
            pixelsSpace,
            screenSpace,
            inchesSpace
        }
        public enum sizes {
            width,
            height,
            diagonal,
            lowerDifference,
            higherDifference
        }
        public enum inches {
            width,
            height,
            diagonal
        }

        public bool simulateInEditMode = false;

        public bool curveEnabled = false;
        public float scale = 1f;
        /// <summary>
        /// X is the screen's physical size in inches along inchesAlong, and Y is the extra
        /// multiplier applied when curveEnabled is set.
        /// </summary>
        public AnimationCurve curve = new AnimationCurve(defaultCurveKeyframes);
        public inches inchesAlong = inches.diagonal;

        public mode fitTo = mode.inchesSpace;
        public Vector2 targetedSize = new Vector2(800f, 480f);
        public sizes fitToScreenSpace = sizes.lowerDifference;
        public float targetedDpi = 252f;
        public float editorDpiForPreview = 121f;

        private Vector3 scale3f = new Vector3(1f, 1f, 1f);

        public float targetScale = 1f;

        void Start() {
            ComputeScale();
            UpdateScale();
        }

        void Update() {
            UpdateScale();
        }

        public void ComputeScale() {
            targetScale = 1f;

            float screenWidth = Screen.width;
            float screenHeight = Screen.height;
            // Screen.dpi is 0 when it is unknown, so 160 is assumed.
            float dpi = (Screen.dpi > 0) ? Screen.dpi : 160f;

            switch (fitTo) {
                case mode.pixelsSpace: break;
                case mode.screenSpace:
                    switch (fitToScreenSpace) {
                        case sizes.width  : targetScale = screenWidth  / targetedSize.x; break;
                        case sizes.height : targetScale = screenHeight / targetedSize.y; break;
                        case sizes.diagonal: targetScale = Mathf.Sqrt((screenWidth*screenWidth + screenHeight*screenHeight) / (targetedSize.x*targetedSize.x + targetedSize.y*targetedSize.y)); break;
                        // Scales by the axis closer to the target: 1920x1080 against 800x480 gives
                        // differences of 1120 and 600, so height wins and the scale is 1080/480 =
                        // 2.25.
                        case sizes.lowerDifference:
                            float wDif = Mathf.Abs(targetedSize.x - screenWidth);
                            float hDif = Mathf.Abs(targetedSize.y - screenHeight);
                            if (wDif > hDif) {
                                targetScale = screenHeight / targetedSize.y;
                            } else {
                                targetScale = screenWidth / targetedSize.x;
                            }
                            break;
                        // Makes the opposite choice: the same 1920x1080 screen scales by width,
                        // 1920/800 = 2.4.
                        case sizes.higherDifference:
                            wDif = Mathf.Abs(targetedSize.x - screenWidth);
                            hDif = Mathf.Abs(targetedSize.y - screenHeight);
                            if (wDif > hDif) {
                                targetScale = screenWidth / targetedSize.x;
                            } else {
                                targetScale = screenHeight / targetedSize.y;
                            }
                            break;
                    }
                    break;
                case mode.inchesSpace:
                    // For example, a 504 DPI screen with targetedDpi 252 gives a scale of 2.
                    targetScale = dpi / targetedDpi;
                    break;
            }

            targetScale *= scale;

            if (curveEnabled) {
                float curveAlong = 2f;
                switch (inchesAlong) {
                    // Any unlisted value falls through to the diagonal, so the initial 2 is always
                    // overwritten.
                    default:
                    case inches.diagonal: curveAlong = Mathf.Sqrt(screenWidth * screenWidth + screenHeight * screenHeight) / dpi; break;
                    case inches.width: curveAlong = screenWidth / dpi; break;
                    case inches.height: curveAlong = screenHeight / dpi; break;
                }
                targetScale *= curve.Evaluate(curveAlong);
            }
            // Cached so that Update can reapply it every frame without recomputing it.
            scale3f = new Vector3(targetScale, targetScale, targetScale);
        }

        private void UpdateScale() {
            // Disabling the component freezes localScale at its last value.
            if (enabled) {
                transform.localScale = scale3f;
            }
        }

        public override void OnDestroy() {
            base.OnDestroy();
        }

        static Keyframe[] defaultCurveKeyframes = new Keyframe[]{
            new Keyframe(1.5f, 0.8f),
            new Keyframe(2f, 0.8f),
            new Keyframe(3.5f, 1f),
            new Keyframe(3.7f, 1f),
            new Keyframe(4, 1f),
            new Keyframe(7.9f, 1.3f),
            new Keyframe(9.7f, 1.4f),
            new Keyframe(11, 1.5f)
        };
    }
}
