/*
 * Host clock update sent during play: a type byte, a 4-byte sender, then ping and hostGameTime as
 * 4-byte floats, 13 bytes in all. The client sets its HostGameTime to hostGameTime + ping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class SyncGameTimerPackage : MultiplayerDataPackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.syncGameTimePackage;

    /// <summary>
    /// On the wire ping is written and read before hostGameTime, so swapping either order alone
    /// would mix the two values up.
    /// </summary>
    public float ping;
    public float hostGameTime;

    public SyncGameTimerPackage() : base(AvailableDataPackages.syncGameTimePackage) { }

    public override byte[] Serialize()
    {
        List<byte> data = new List<byte>(base.SizeOf(packageTypeId));

        data.Add(packageTypeId);

        data.AddRange(BitConverter.GetBytes(sender));

        data.AddRange(BitConverter.GetBytes(ping));

        data.AddRange(BitConverter.GetBytes(hostGameTime));

        return data.ToArray();
    }

    public override bool Deserialize(byte[] data)
    {
        try
        {
            int index = 0;
            packageTypeId = data.First();
            index += base.SizeOf(packageTypeId);

            // All fields are decoded before the type is checked. An array under 13 bytes throws
            // and yields false, and a mismatched type byte is still rejected at the end.
            sender = BitConverter.ToInt32(data, index);
            index += base.SizeOf(sender);

            ping = BitConverter.ToSingle(data, index);
            index += base.SizeOf(ping);

            hostGameTime = BitConverter.ToSingle(data, index);
            index += base.SizeOf(hostGameTime);

            if (packageTypeId != (byte)ID)
                return false;

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
