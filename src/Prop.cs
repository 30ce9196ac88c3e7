using UnityEngine;

/// <summary>
/// Base of every prop a level is made of: its IDs, sign group and level, default position,
/// activation, graphics, saved parameters and editor properties.
/// </summary>
public abstract class Prop : Objectt
{
    [Header("Prop")]
    public int signGroupID;
    public bool saveProp = true;
    public BoxCollider2D selectionCollider;
    public SpriteRenderer[] spriteUnhideDuringPuzzle = new SpriteRenderer[0];
    public GameObject[] hideDuringPlay = new GameObject[0];

    protected bool isActivated;
    protected bool isCompleted;
    protected bool canRotate = true;

    private Level level;
    private Vector3 defaultPosition;

    public int SignGroupID
    {
        get { return signGroupID; }
    }

    public virtual void Initialize()
    {
        isActivated = false;
        isCompleted = false;
    }

    public virtual void OnAfterLoad()
    {
    }

    public virtual void Activate(bool activate)
    {
        isActivated = activate;
    }

    /// <summary>Hides the graphics that only the editor shows (hide is true while playing).</summary>
    public virtual void HideGraphic(bool hide)
    {
        for (int i = 0; i < hideDuringPlay.Length; i++)
        {
            hideDuringPlay[i].SetActive(!hide);
        }
    }

    /// <summary>Shows the graphics of puzzle mode (hide is false while in puzzle mode).</summary>
    public virtual void HidePuzzleGraphics(bool hide)
    {
        for (int i = 0; i < spriteUnhideDuringPuzzle.Length; i++)
        {
            spriteUnhideDuringPuzzle[i].enabled = !hide;
        }
    }

    public abstract void Reset();

    public virtual void OnDestroyProp()
    {
        isActivated = false;
        isCompleted = false;
        level = null;
        StopAllCoroutines();
        CancelInvoke();
    }

    public virtual void SetParameters(string[] data)
    {
    }

    /// <summary>The prop's parameters for the level file: its prop ID and sign group, then what the prop adds.</summary>
    public virtual string GetInfo()
    {
        return LevelSave.propIDIdentifier + propID.ToString() + LevelSave.paramSepChar + signGroupID;
    }

    public virtual void PropertiesGUI(float scw, float sch)
    {
        GUI.Label(new Rect(0, sch * 0.09f, sch * 0.4f, sch * 0.05f), "No properties");
    }

    /// <summary>Values a linking prop (Trigger, ButtonProp) keeps for this prop, edited in its properties.</summary>
    public virtual int[] ValuesGUI(float scw, float sch, int[] values)
    {
        GUI.Label(new Rect(0, 0, sch * 0.4f, sch * 0.05f), "No values");
        return values;
    }

    public virtual int[] InitLinkValues()
    {
        return new int[0];
    }

    public virtual Transform ConnectionPoint()
    {
        return transform;
    }

    public virtual Transform ConnectionPoint(int[] values)
    {
        return ConnectionPoint();
    }

    public virtual void Function(Objectt caller)
    {
    }

    public virtual void Function(Objectt caller, int[] values)
    {
        Function(caller);
    }

    public void SetSignGroupID(int id)
    {
        signGroupID = id;
    }

    public virtual void OverrideSignGroupID(int id)
    {
        signGroupID = id;
    }

    /// <summary>Moves the prop into another sign group of its level.</summary>
    public void ChangeSignGroup(int id, bool setDefaultSG)
    {
        SignGroup[] signGroups = level.signGroups;
        signGroups[signGroupID].RemoveProp(this);
        signGroupID = id;
        signGroups[id].AddProp(this, setDefaultSG);
        transform.SetParent(signGroups[id].transform);
    }

    public void SetLevel(Level level)
    {
        this.level = level;
    }

    public string GetLevel()
    {
        return level != null ? level.name : null;
    }

    /// <summary>The position, in its sign group, the prop goes back to when reset.</summary>
    public void SetDefaultPosition(Vector3 position)
    {
        defaultPosition = position;
    }

    public void ResetToDefaultPosition()
    {
        transform.localPosition = defaultPosition;
    }

    public void ChangeSortingLayer(int layerID)
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingLayerID = layerID;
        }
    }

    public bool CanRotate()
    {
        return canRotate;
    }

    /// <summary>Shakes the puzzle graphics to show the prop was reset.</summary>
    public void ShakePuzzleGraphic()
    {
        if (spriteUnhideDuringPuzzle.Length > 0 && gameObject.activeInHierarchy)
        {
            StartCoroutine(Shake(spriteUnhideDuringPuzzle[0].transform));
        }
    }

    System.Collections.IEnumerator Shake(Transform graphic)
    {
        Vector3 start = graphic.localPosition;
        float startTime = Time.time;
        while (Time.time - startTime < 0.3f)
        {
            graphic.localPosition = start + new Vector3(Mathf.Sin((Time.time - startTime) * 60f) * 0.1f, 0f, 0f);
            yield return null;
        }
        graphic.localPosition = start;
    }
}
