// Stand-in for NGUI (BetterList): a growable array whose buffer and size are open to the caller.
using System.Collections.Generic;

public class BetterList<T>
{
    public T[] buffer;
    public int size = 0;

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < size; ++i) yield return buffer[i];
    }

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public void Add(T item)
    {
        if (buffer == null) buffer = new T[32];
        else if (size == buffer.Length) System.Array.Resize(ref buffer, System.Math.Max(buffer.Length << 1, 32));
        buffer[size++] = item;
    }

    /// <summary>Forgets the items; the buffer is kept for reuse.</summary>
    public void Clear()
    {
        size = 0;
    }
}
