// Stand-in for NGUI (UISlider): a progress bar the player can drag; keeps its value.
public class UISlider : UIProgressBar
{
}
