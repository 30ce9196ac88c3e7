/// <summary>
/// Marks the classes and methods meant for debugging.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method)]
public class DebugAttribute : System.Attribute
{
}
