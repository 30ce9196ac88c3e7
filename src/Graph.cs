/// <summary>
/// The debug graph's channels, each drawn while it is active.
/// </summary>
public static class Graph
{
    public class Channel
    {
        public bool isActive;
    }

    public static readonly Channel[] channel = { new Channel(), new Channel(), new Channel(), new Channel() };
}
