/*
 * Ping message made of a type byte, a 4-byte sender id and an 8-byte timeStamp, 13 bytes in all.
 * OnPingReceived echoes it back unchanged, so a returning ping still carries the sender and
 * timeStamp of whoever first sent it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class PingPackage : MultiplayerDataPackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.pingPackage;

    /// <summary>
    /// Nothing here sets it; it travels exactly as the sender wrote it.
    /// </summary>
    public long timeStamp;

    public PingPackage(): base(AvailableDataPackages.pingPackage) { }

    public override byte[] Serialize()
    {
        List<byte> data = new List<byte>(base.SizeOf(packageTypeId) + base.SizeOf(timeStamp));

        data.Add(packageTypeId);

        data.AddRange(BitConverter.GetBytes(sender));
        data.AddRange(BitConverter.GetBytes(timeStamp));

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

            // ToInt64 needs 8 bytes starting at index 5, so an array under 13 bytes throws and
            // decodes as false.
            timeStamp = BitConverter.ToInt64(data, index);
            index += base.SizeOf(timeStamp);

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
