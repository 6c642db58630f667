/*
 * Carries the sender's display name from SendHelloPackage to OnHelloPackageReceived. On the wire
 * it is a type byte, a 4-byte sender id, a 4-byte name length, then that many UTF-8 bytes; both
 * integers use BitConverter's machine byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public sealed class HelloPackage : MultiplayerDataPackage
{
    private const AvailableDataPackages ID = AvailableDataPackages.helloPackage;

    public MultiplayerMatch.OpponentData opponent = new MultiplayerMatch.OpponentData();

    public HelloPackage() : base(AvailableDataPackages.helloPackage) { }

    public override byte[] Serialize()
    {
        List<byte> data = new List<byte>();

        int nameLength;
        // The length counts encoded bytes, not characters: a two-letter name whose second letter
        // needs two UTF-8 bytes gives 3.
        var nameBytes = Encoding.UTF8.GetBytes(opponent.name);
        nameLength = nameBytes.Length;

        data.Add(packageTypeId);

        data.AddRange(BitConverter.GetBytes(sender));

        data.AddRange(BitConverter.GetBytes(nameLength));
        data.AddRange(nameBytes);

        return data.ToArray();
    }

    public override bool Deserialize(byte[] data)
    {
        try
        {
            int index = 0;
            packageTypeId = data.First();
            index += base.SizeOf(packageTypeId);

            // A wrong type byte stops decoding before any other field is read.
            if (packageTypeId != (byte)ID)
                return false;

            sender = BitConverter.ToInt32(data, index);
            index += base.SizeOf(sender);

            var nameLength = BitConverter.ToInt32(data, index);
            index += base.SizeOf(nameLength);
            // A length running past the end of data makes GetString throw, which the catch turns
            // into false.
            opponent.name = Encoding.UTF8.GetString(data, index, nameLength);
            index += nameLength;

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
