// Stand-in for LeanTween (LeanTweenType): the easing kinds the game names; notUsed means "no LeanTween easing".
public enum LeanTweenType
{
    notUsed,
    linear,
    easeOutQuad,
    easeInOutCubic,
    easeInSine,
    easeOutSine,
    punch,
}
