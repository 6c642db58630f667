/*
 * Base for the network packages. Each package starts with a one-byte type id and a 4-byte sender
 * id, and subclasses append their own fields after those. GetPackageType reads only the first
 * byte, so the receiver can choose which class to decode with. SimplePackage covers packages that
 * carry nothing beyond that header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

public abstract class MultiplayerDataPackage
{
    /// <summary>
    /// package id   sizeof(byte)
    /// </summary>
    public byte packageTypeId;
    public int sender;

    public abstract byte[] Serialize();
    public abstract bool Deserialize(byte[] data);

    public MultiplayerDataPackage(AvailableDataPackages packageTypeId)
    {
        // Sender stays 0 when no match instance exists yet; otherwise it takes the instance's
        // LocalPlayerId.
        var pvp = MultiplayerMatch.Instance;

        if (pvp != null)
        {
            this.sender = pvp.LocalPlayerId;
        }
        this.packageTypeId = (byte)packageTypeId;
    }

    /// <summary>
    /// Marshal.SizeOf on a boxed primitive gives its unmanaged size (1 for byte, 4 for int and
    /// float, 8 for long), matching what BitConverter writes.
    /// </summary>
    protected int SizeOf(object obj)
    {
        return Marshal.SizeOf(obj);
    }

    public static readonly DateTime referenceTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);

    /// <summary>
    /// Milliseconds elapsed since referenceTime, measured with local-time DateTime.Now.
    /// </summary>
    public static long TimeStamp { get { return (long)DateTime.Now.Subtract(referenceTime).TotalMilliseconds; } }

    /// <summary>
    /// Null or empty data yields invalidPackage. Any other first byte is cast as is, so unknown
    /// values land in the default branch of the receiver's switch.
    /// </summary>
    public static AvailableDataPackages GetPackageType(byte[] data)
    {
        if (data != null && data.Length > 0)
        {
            return (AvailableDataPackages)data.First();
        }
        return AvailableDataPackages.invalidPackage;
    }
}

public class SimplePackage : MultiplayerDataPackage
{
    private AvailableDataPackages id;

    public SimplePackage(AvailableDataPackages id): base(id) { this.id = id; }

    public override byte[] Serialize()
    {
        List<byte> data = new List<byte>(base.SizeOf(packageTypeId));
        data.Add(packageTypeId);
        data.AddRange(BitConverter.GetBytes(sender));

        return data.ToArray();
    }

    /// <summary>
    /// Needs at least 5 bytes; a shorter array throws inside the try and yields false.
    /// </summary>
    public override bool Deserialize(byte[] data)
    {
        try
        {
            int index = 0;
            packageTypeId = data.First();
            index += base.SizeOf(packageTypeId);

            sender = BitConverter.ToInt32(data, index);
            index += base.SizeOf(sender);

            if (packageTypeId != (byte)this.id)
                return false;

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
