/*
 * Header-only five-byte signal that the sender's player is ready to play.
 */
using UnityEngine;

public sealed class ReadyToPlayPackage : SimplePackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.readyToPlayPackage;

    public ReadyToPlayPackage() : base(AvailableDataPackages.readyToPlayPackage) { }
}
