/*
 * Carries a shot's origin and direction as six floats after the header. The layout is a type byte,
 * a 4-byte sender, then origin x, y, z and direction x, y, z at 4 bytes each, 29 bytes in all.
 * OnRealTimeMessageReceived decodes it and re-dispatches it on EVENT_PACKAGE_RECEIVED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class PlayerShootPackage : MultiplayerDataPackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.playerShootPackage;

    public Vector3 bulletOrigin;

    public Vector3 bulletDirection;

    public PlayerShootPackage() : base(AvailableDataPackages.playerShootPackage) { }

    public override byte[] Serialize()
    {
        // Only the starting capacity; the list grows as bytes are added, so the written array is
        // 29 bytes regardless.
        List<byte> data = new List<byte>(base.SizeOf(packageTypeId) +
            base.SizeOf(bulletOrigin.x) + base.SizeOf(bulletOrigin.y) + base.SizeOf(bulletOrigin.z) +
            base.SizeOf(bulletDirection.x) + base.SizeOf(bulletDirection.y) + base.SizeOf(bulletDirection.z));

        data.Add(packageTypeId);

        data.AddRange(BitConverter.GetBytes(sender));

        // The write order (origin, then direction, each x, y, z) must match the read order in
        // Deserialize.
        data.AddRange(BitConverter.GetBytes(bulletOrigin.x));
        data.AddRange(BitConverter.GetBytes(bulletOrigin.y));
        data.AddRange(BitConverter.GetBytes(bulletOrigin.z));

        data.AddRange(BitConverter.GetBytes(bulletDirection.x));
        data.AddRange(BitConverter.GetBytes(bulletDirection.y));
        data.AddRange(BitConverter.GetBytes(bulletDirection.z));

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

            // Each float read advances index by 4: origin occupies bytes 5 to 16 and direction
            // bytes 17 to 28, so a shorter array throws and decodes as false.
            bulletOrigin.x = BitConverter.ToSingle(data, index);
            index += base.SizeOf(bulletOrigin.x);
            bulletOrigin.y = BitConverter.ToSingle(data, index);
            index += base.SizeOf(bulletOrigin.y);
            bulletOrigin.z = BitConverter.ToSingle(data, index);
            index += base.SizeOf(bulletOrigin.z);

            bulletDirection.x = BitConverter.ToSingle(data, index);
            index += base.SizeOf(bulletDirection.x);
            bulletDirection.y = BitConverter.ToSingle(data, index);
            index += base.SizeOf(bulletDirection.y);
            bulletDirection.z = BitConverter.ToSingle(data, index);
            index += base.SizeOf(bulletDirection.z);

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
