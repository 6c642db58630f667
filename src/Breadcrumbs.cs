/*
 * Keeps a newest-first trail of breadcrumbs and stores it under a Crashlytics key.
 */
using System.Text;
using UnityEngine;

public class Breadcrumbs : MonoBehaviour
{
	private static StringBuilder breadcrumbs = new StringBuilder();

	private const string separator = "<-";
	private const string crashlyticsKey = "Breadcrumbs";

	public static void Leave(string breadcrumb)
	{
        // Leave("A") followed by Leave("B") yields "B<-A<-".
        breadcrumbs.Insert(0, separator);
		breadcrumbs.Insert(0, breadcrumb);
		Fabric.Crashlytics.Crashlytics.SetKeyValue(crashlyticsKey, breadcrumbs.ToString());
	}
}
