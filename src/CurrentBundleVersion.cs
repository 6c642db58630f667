/*
 * Static build identifiers: version string, bundle id, product name and numeric version code.
 */
using UnityEngine;


public static class CurrentBundleVersion {
	public static readonly string version = "3.9.4";
	public static readonly string bundleId = "mobi.galnovia.gun3";
	public static readonly string productName = "GUN";
	public static readonly int bundleVersionCode = 920;
}
