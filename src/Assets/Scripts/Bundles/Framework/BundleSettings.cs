/*
 * Exposes the configured bundle source type, which falls back to S3 when no Data asset exists.
 */
using UnityEngine;

public class BundleSettings : DataSingleton<BundleSettings>
{
    public Bundles.BundleManager.BundleSourceType Source { get { return source; } }

    [SerializeField]
    private Bundles.BundleManager.BundleSourceType source = Bundles.BundleManager.BundleSourceType.S3;
}
