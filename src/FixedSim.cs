/// <summary>
/// What takes part in the fixed-step simulation of play mode.
/// </summary>
public interface FixedSim
{
    void UpdateSim();
}
