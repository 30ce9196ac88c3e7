using System.Collections;
using UnityEngine;

/// <summary>
/// A sign group's world animation: its sequences played one after the other.
/// </summary>
public class WorldSequence : MonoBehaviour
{
    public Sequence[] sequences = new Sequence[0];

    public void Function()
    {
        StartCoroutine(Play());
    }

    IEnumerator Play()
    {
        for (int i = 0; i < sequences.Length; i++)
        {
            yield return StartCoroutine(sequences[i].Play());
        }
    }
}
