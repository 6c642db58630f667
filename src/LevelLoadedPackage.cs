/*
 * Header-only five-byte signal that the sender has finished loading the level.
 */
using UnityEngine;

public sealed class LevelLoadedPackage : SimplePackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.levelLoadedPackage;

    public LevelLoadedPackage() : base(AvailableDataPackages.levelLoadedPackage) { }
}
