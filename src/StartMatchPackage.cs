/*
 * Host-to-client start signal made of a type byte, a 4-byte sender and a 4-byte float delay, 9
 * bytes in all. The client waits delay seconds after receiving it before its match starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class StartMatchPackage : MultiplayerDataPackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.startMatchPackage;

    /// <summary>
    /// Seconds, computed by the host in WaitForGameToStart as max(1 - ping, 0), so it is never
    /// negative when sent from there.
    /// </summary>
    public float delay;

    public StartMatchPackage() : base(AvailableDataPackages.startMatchPackage) { }

    public override byte[] Serialize()
    {
        List<byte> data = new List<byte>(base.SizeOf(packageTypeId) + base.SizeOf(delay));

        data.Add(packageTypeId);

        data.AddRange(BitConverter.GetBytes(sender));
        data.AddRange(BitConverter.GetBytes(delay));

        return data.ToArray();
    }

    public override bool Deserialize(byte[] data)
    {
        try
        {
            int index = 0;
            packageTypeId = data.First();
            index += base.SizeOf(packageTypeId);

            if (packageTypeId != (byte)ID)
                return false;

            sender = BitConverter.ToInt32(data, index);
            index += base.SizeOf(sender);

            // Needs 9 bytes; a shorter array throws and decodes as false.
            delay = BitConverter.ToSingle(data, index);
            index += base.SizeOf(delay);

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
