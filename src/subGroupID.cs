/// <summary>
/// The groups the prop prefabs are filed in, under Resources/Props/.
/// </summary>
public enum subGroupID
{
    Dynamic,
    Static,
    Background,
    Utility
}
