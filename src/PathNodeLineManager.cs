using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the lines of the path links (between AI path nodes) on their nodes.
/// </summary>
public class PathNodeLineManager : MonoBehaviour
{
    private static readonly List<PathLink> pathLinks = new List<PathLink>();

    public static void AddPathLink(PathLink pathLink)
    {
        if (!pathLinks.Contains(pathLink))
        {
            pathLinks.Add(pathLink);
        }
    }

    public static void RemovePathLink(PathLink pathLink)
    {
        pathLinks.Remove(pathLink);
    }

    void LateUpdate()
    {
        PathLink[] links = pathLinks.ToArray();
        for (int i = 0; i < links.Length; i++)
        {
            links[i].UpdateLink();
        }
    }
}
