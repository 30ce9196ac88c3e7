using UnityEngine;

/// <summary>
/// Small helpers the props and managers share: arrays used as lists, fast parsing, geometry.
/// </summary>
public static class Utilities
{
    public static T[] AddElementToArray<T>(T[] array, T element)
    {
        T[] newArray = new T[array.Length + 1];
        System.Array.Copy(array, newArray, array.Length);
        newArray[array.Length] = element;
        return newArray;
    }

    /// <summary>Returns the array without the first occurrence of the element.</summary>
    public static T[] RemoveElement<T>(T[] array, T element)
    {
        int index = System.Array.IndexOf(array, element);
        return index == -1 ? array : RemoveElementByIndex(array, index);
    }

    /// <summary>Returns the parameters without the one at the index.</summary>
    public static string[] RemoveElement(string[] array, int index)
    {
        return RemoveElementByIndex(array, index);
    }

    public static T[] RemoveElementByIndex<T>(T[] array, int index)
    {
        T[] newArray = new T[array.Length - 1];
        System.Array.Copy(array, 0, newArray, 0, index);
        System.Array.Copy(array, index + 1, newArray, index, array.Length - index - 1);
        return newArray;
    }

    public static bool ArrayContains<T>(T[] array, T element)
    {
        return System.Array.IndexOf(array, element) != -1;
    }

    /// <summary>Parses the leading integer of a string (an optional minus sign, then digits); 0 when there is none.</summary>
    public static int IntParseFast(string value)
    {
        int result = 0;
        int i = 0;
        value = value.Trim();
        bool negative = value.Length > 0 && value[0] == '-';
        if (negative)
        {
            i++;
        }
        for (; i < value.Length && value[i] >= '0' && value[i] <= '9'; i++)
        {
            result = result * 10 + (value[i] - '0');
        }
        return negative ? -result : result;
    }

    public static void DebugLog(object message)
    {
        Debug.Log(message);
    }

    /// <summary>True when box B lies within box A grown by the dead zone on every side.</summary>
    public static bool BoxBWithinBoxA(Rect a, Rect b, float deadzone)
    {
        return b.xMin >= a.xMin - deadzone && b.xMax <= a.xMax + deadzone &&
               b.yMin >= a.yMin - deadzone && b.yMax <= a.yMax + deadzone;
    }

    public static float DotProduct(Vector3 a, Vector3 b)
    {
        return Vector3.Dot(a, b);
    }

    public static float ManhattanDistance(Vector3 a, Vector3 b)
    {
        return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y) + Mathf.Abs(a.z - b.z);
    }

    public static bool ValuesAlmostEqual(float a, float b, float tolerance)
    {
        return Mathf.Abs(a - b) <= tolerance;
    }
}
