using System.Collections.Generic;

/// <summary>
/// The prop IDs in use: every created prop takes a unique one; loaded levels take theirs offset.
/// </summary>
public static class PropID
{
    static readonly SortedSet<int> takenIDs = new SortedSet<int>();

    /// <summary>Takes and returns the lowest free ID, from 1.</summary>
    public static int GetAvailablePropID()
    {
        int id = 1;
        while (takenIDs.Contains(id))
        {
            id++;
        }
        takenIDs.Add(id);
        return id;
    }

    public static void TakePropID(int id)
    {
        takenIDs.Add(id);
    }

    public static void FreePropID(int id)
    {
        takenIDs.Remove(id);
    }

    public static void FreeAllPropIDs()
    {
        takenIDs.Clear();
    }

    public static int GetHighestPropID()
    {
        return takenIDs.Count > 0 ? takenIDs.Max : 0;
    }
}
