/*
 * Spring prop that launches the player with its stored force on each simulation tick the player is
 * grounded on it, playing its animation and sound. The force is set with a slider and saved and
 * loaded as a float.
 */
using UnityEngine;

public class JumpPad : Actionable
{
    float force;
    public float maxForce;
    public Animation anim;
    public float xVariantMax;
    public float xVariantMin;
    [FMODUnity.EventRef]
    public string sound;

    public override void Initialize()
    {
        force = 15;
        xVariantMax = 8;
        xVariantMin = 2;
        selectionCollider = GetComponent<BoxCollider2D>();
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        // Slider range 5 to maxForce, rounded to two decimals: 12.3456 becomes 1234.56, then 1235,
        // then 12.35.
        force = ((int)Mathf.Round(GUI.HorizontalSlider(new Rect(sch * 0.2f, sch * 0.21f, sch * 0.2f, sch * 0.025f), force, 5, maxForce) * 100)) / 100f;
        GUI.Label(new Rect(0, sch * 0.21f, sch * 0.2f, sch * 0.1f), "Force: " + force);
    }

    public override void SetParameters(string[] data)
    {
        force = float.Parse(data[0]);
    }

    public override string GetInfo()
    {
        return base.GetInfo() + LevelSave.paramSepChar + force;
    }

    public override void Reset()
    {
    }

    public override void UpdateSim()
    {
        // Fires only when the collider nearest the player's feet is this object and the player is
        // grounded.
        if (PlayerMotor.ClosestToFeetInstanceID() == gameObject.GetInstanceID() && PlayerMotor.IsGrounded())
        {
            PlayerMotor.Jump(force);
            anim.Play();
            FMODUnity.RuntimeManager.PlayOneShotAttached(sound, gameObject);
        }
    }
}
