/*
 * Declares an AIPathNode subtype that adds no members of its own.
 */
using UnityEngine;

public class AIBrain : AIPathNode
{
}
