/*
 * In Awake, copies product name, bundle identifier and version from CurrentBundleVersion into the
 * assigned GoogleAnalyticsV4, doing nothing when none is assigned.
 */
using UnityEngine;

public class GoogleAnalyticsDataSupplier : MonoBehaviour
{
	public GoogleAnalyticsV4 googleAnalytics;

	void Awake() {
		if (googleAnalytics != null) {
			googleAnalytics.productName = CurrentBundleVersion.productName;
			googleAnalytics.bundleIdentifier = CurrentBundleVersion.bundleId;
			googleAnalytics.bundleVersion = CurrentBundleVersion.version;
		}
	}
}
