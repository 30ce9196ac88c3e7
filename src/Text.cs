/*
 * Shows a text mesh whose string and start visibility are edited in the editor panel and saved as
 * two fields after the base info. Activate and Reset set the renderer to displayOnStart, and
 * Function makes the text visible whatever that flag says.
 */
using UnityEngine;

public class Text : Prop
{
    MeshRenderer meshRenderer;
    public GameObject sprite;

    TextMesh textMesh;
    bool displayOnStart = true;
    public string text;

    public override void Initialize()
    {
        textMesh = GetComponent<TextMesh>();
        meshRenderer = GetComponent<MeshRenderer>();
        
    }

    public override void Activate(bool activate)
    {
        base.Activate(activate);
        meshRenderer.enabled = displayOnStart;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        this.displayOnStart = GUI.Toggle(new Rect(0 * scw, 0.06f * sch, 0.3f * sch, 0.05f * sch), displayOnStart, "Display On Start");
        // The separator is stripped from typed text so the saved line splits back into the same
        // fields.
        this.text = GUI.TextArea(new Rect(0f, 0.1f * sch, 0.4f * sch, 0.3f * sch), this.text).Replace(LevelSave.paramSepChar.ToString(), string.Empty);
        if (this.text != this.textMesh.text)
            this.textMesh.text = this.text;
        
    }

    public override void SetParameters(string[] data)
    {
        textMesh.text = data[0];
        this.text = data[0];
        // Expects bool text such as True or False, which is what GetInfo writes.
        this.displayOnStart = bool.Parse(data[1]);
    }

    public override string GetInfo()
    {
        char paramSep = LevelSave.paramSepChar;
        return base.GetInfo() + paramSep + text + paramSep + displayOnStart;
    }

    public override void Reset()
    {
        meshRenderer.enabled = displayOnStart;
    }

    public override void Function(Objectt caller)
    {
        meshRenderer.enabled = true;
    }
}
