/*
 * Holds only public string names and a gamestart flag; the class defines no methods.
 */
using UnityEngine;

public class PreloadChartboost : MonoBehaviour {

	public static string HOME_SCREEN_EVENT = "homeScreenEvent";
	public bool gamestart = true;

	public const string ON_START = "na_starcie";

	public const string AFTER_RUN = "po_grze";
	
}
