/*
 * Runs the level editor as a single MonoBehaviour whose instance is kept in a static field, so
 * static helpers can read and change the shared selection (selectedProps, selectedSignGroup).
 * Awake puts the game manager into editor mode, and Init then loads the prop name lists, sets snap
 * defaults and builds two large grid quads. While editing is enabled and the game mode is editor,
 * Update runs placement, picking, moving, rotating and deleting against that shared selection each
 * frame. OnGUI draws the immediate-mode menus, and it switches between editor and play by saving
 * the working level file or by clearing the scene and reloading that file.
 * UpdateSelectionNodeTarget re-aims the selection marker after the selection changes.
 */
using UnityEngine;
using System.IO;
using System.Text.RegularExpressions;

public class EditorMode : MonoBehaviour {

    public GameObject gameManager;

    // Holds the list of prop names grabbed from the Props Directory
    private string[] prefabPropsD;
    /// <summary>
    /// One name list per prop subgroup, each filled once in Init by Resource.GetPrefabList; S, B
    /// and U follow the Static, Background and Utility calls there.
    /// </summary>
    private string[] prefabPropsS;
    private string[] prefabPropsB;
    private string[] prefabPropsU;

    /// <summary>
    /// The Props button copies the lists above into these. The scroll views in PropCreationListGUI
    /// read only these copies, and that menu opens only after the button has run.
    /// </summary>
    private string[] activePrefabPropsD;
    private string[] activePrefabPropsS;
    private string[] activePrefabPropsB;
    private string[] activePrefabPropsU;

    private string[] allProps;

    // Holds the currently selected Prop from above
    private string activeProp;

    /// <summary>
    /// SignGroups created while loading or making a level. ClearScene destroys the GameObject of
    /// each one and empties the list, so any group that should be cleaned up on the next clear has
    /// to be added here.
    /// </summary>
    private System.Collections.Generic.List<SignGroup> loadedSignGroups;

    /// <summary>
    /// Multiplies the per-frame Mouse X/Y axis values while W is held in ObjectMover. There is no
    /// Time.deltaTime factor, so the distance moved each frame depends only on how far the mouse
    /// moves.
    /// </summary>
    public float propMoveSpeed = 10;
    public float propRotationSpeed = 200;

    /// <summary>
    /// ObjectMover clamps dragged props and groups to these limits while W is held, and only the X
    /// and Y pairs are used there. The grid quads span 0 to 20000 on X and Y, matching them.
    /// </summary>
    public const float PROPMIN_X = 0f;
    public const float PROPMAX_X = 20000f;

    public const float PROPMIN_Y = 0f;
    public const float PROPMAX_Y = 20000f;

    public const float PROPMIN_Z = 0f;
    public const float PROPMAX_Z = 1000f;

    // Camera used while editing
    public Camera editCamera;

    private CameraMode cameraMode;

    /// <summary>
    /// The values are -1 and 1, so CameraModeSwitch can flip the mode by multiplying by -1.
    /// </summary>
    private enum CameraMode {
        editor = -1,
        puzzle = 1
    };

    // Grid Settings
    private bool snapsGridDisplayed;

    /// <summary>
    /// Side length in world units of each grid quad. Init centres the quads at half of it (10000),
    /// so each quad covers 0 to 20000.
    /// </summary>
    private int snapsBGWidth = 20000;
    private int snapsBGHeight = 20000;

    /// <summary>
    /// Two grid quads: one in the XY plane behind the props, and one rotated to lie flat in XZ.
    /// </summary>
    private GameObject snapsSignBG;
    private GameObject snapsBackgroundBG;

    public Material snapsMaterial;
    /// <summary>
    /// Grid step in world units, set only through SetSnaps, which also retiles the grid texture.
    /// ObjectMover takes positions modulo this value, and a float % 0 gives NaN.
    /// </summary>
    private float snaps; //Grid snaps size
    private string snapsString; //For Snaps GUI
    /// <summary>
    /// Degrees turned per E or Q press in ObjectRotater; Init sets it to 90, so four presses make a
    /// full turn.
    /// </summary>
    private int angleSnaps;
    private string angleSnapsString;

    // Angled colliders and raycasting causes the object to flip every time
    // the mouse is still and a new raycast is registered, even after the
    // object is moved. So we set a bool for one raycast per mouse button hit
    private bool rotating;

    public GameObject selectionNode;
    public SignGroup selectedSignGroup;
    /// <summary>
    /// The current prop selection. The Update handlers read its Length and index 0 without a null
    /// check, and ObjectMover, ObjectRotater and PropertiesGUI treat element 0 as the reference
    /// prop.
    /// </summary>
    public Prop[] selectedProps;
    /// <summary>
    /// Prop recorded by GetNextProp between calls; null means nothing is recorded yet.
    /// </summary>
    public Prop lastSelectedProp;

    /// <summary>
    /// Toggled by the Props button, and it controls whether the prop lists are drawn.
    /// </summary>
    private bool selectionMenuEnabled;

    // Used for the Selected Props GUI
    private Vector2 scrollPositionD;
    private Vector2 scrollPositionS;
    private Vector2 scrollPositionB;
    private Vector2 scrollPositionU;

    public string lastLevelName;

    // Load menu
    private bool waitingToLoad;
    /// <summary>
    /// Once Save is pressed this stays true, so MenuBar keeps asking on every OnGUI call until the
    /// answer is exactly "yes" or "no".
    /// </summary>
    private bool waitingToSave;
    private bool loadMenuEnabled;

    // SignColor dropdown
    public GameObject signColorCanvas; // Hacky, I know, but just trying this out

    private MenuMode menuMode;

    private enum MenuMode {
        editor = -1,
        levelSelect = 1
    };

    public string activeTextBoxID;

    /// <summary>
    /// Assigned in Awake, and every static method here dereferences it, so they only work after
    /// Awake has run.
    /// </summary>
    private static EditorMode instance;
    /// <summary>
    /// Screen size captured in Init. Most GUI rects are multiples of sch, so the layout scales with
    /// screen height.
    /// </summary>
    public static float scw;
    public static float sch;
    public static float editorVersion;
    /// <summary>
    /// When true, Update and OnGUI both return at once, so no editing input or editor GUI runs.
    /// </summary>
    public static bool disableEditor;

    /// <summary>
    /// Scroll offset of the level list in LoadMenuGUI.
    /// </summary>
    private Vector2 scrollPosAdd;

    /// <summary>
    /// The static instance is set first so that static helpers work from here on; then the game
    /// manager is switched to editor mode and Init runs.
    /// </summary>
    private void Awake() {
        instance = this;
        GameManager.InitialGameManager(GameMode.editor);
        Init();
    }

    // Use this for initialization
    public void Init() {
        // Get all the props in the current Props Directory
        prefabPropsD = Resource.GetPrefabList(subGroupID.Dynamic);
        prefabPropsS = Resource.GetPrefabList(subGroupID.Static);
        prefabPropsB = Resource.GetPrefabList(subGroupID.Background);
        prefabPropsU = Resource.GetPrefabList(subGroupID.Utility);

        loadedSignGroups = new System.Collections.Generic.List<SignGroup>();

        // Only the Dynamic list chooses the starting activeProp. If it is empty, activeProp stays
        // null and a debug message is logged instead.
        if (prefabPropsD.Length > 0) {
            // Set the active prop
            activeProp = prefabPropsD[0];
        }
        else {
            Utilities.DebugLog("Assign \"Props\" in the inspector");
        }

        // Puts the selection marker on a named sorting layer so it draws in that layer's order
        // relative to the props.
        selectionNode.GetComponent<MeshRenderer>().sortingLayerName = "Layer20";
        
        // Set other variables
        snapsGridDisplayed = true;
        snaps = 1;
        snapsString = snaps.ToString();
        // SetSnaps(1) sets the texture tiling to 20000 by 20000, which is one texture repeat per
        // world unit on the quads.
        SetSnaps((int)snaps);
        angleSnaps = 90;
        angleSnapsString = angleSnaps.ToString();
        rotating = false;
        lastSelectedProp = null;
        cameraMode = CameraMode.editor;

        selectionMenuEnabled = false;
        waitingToLoad = false;
        waitingToSave = false;
        loadMenuEnabled = false;

        menuMode = MenuMode.editor;

        // Read only here, so the GUI layout keeps the size the screen had at startup.
        scw = Screen.width;
        sch = Screen.height;

        // Set the background
        snapsSignBG = CreateSnapsBackground(snapsSignBG, snapsBGWidth, snapsBGHeight, 1, snapsMaterial);
        // The quad's vertices sit at local z = 1, so this plane lies at z = 1 and spans 0 to 20000
        // on X and Y.
        snapsSignBG.transform.position = new Vector3(snapsBGHeight * .5f, snapsBGHeight * .5f, 0f);

        snapsBackgroundBG = CreateSnapsBackground(snapsBackgroundBG, snapsBGWidth, snapsBGHeight, 1, snapsMaterial);
        // A 90° turn about X lays the quad flat. Placed at (10000, 0, 10000), it spans 0 to 20000
        // on X and Z just below y = 0.
        snapsBackgroundBG.transform.Rotate(new Vector3(90, 0, 0));
        snapsBackgroundBG.transform.position = new Vector3(snapsBGHeight * .5f, 0f, snapsBGHeight * .5f);

        // ObjectPicker casts a zero-length 2D ray, which only finds a collider that contains the
        // start point when queriesStartInColliders is true. Going into play turns both flags off,
        // and returning to editor turns them back on.
        Physics2D.queriesStartInColliders = true;
        Physics2D.queriesHitTriggers = true;

        editorVersion = 2.9f;
    }

    /// <summary>
    /// Needs a non-empty selectedProps. Trace: on the first call, lastSelectedProp is null, so it
    /// records selectedProps[0] (A) and returns null because the two match. If the user then picks
    /// B, the next call returns B, puts A back into slot 0, re-aims the marker and clears the
    /// record. The caller gets the newly picked prop while the editor's selection returns to A.
    /// </summary>
    public static Prop GetNextProp() {

        if (instance.lastSelectedProp == null) {
            instance.lastSelectedProp = instance.selectedProps[0];
        }

        if (instance.selectedProps[0] != instance.lastSelectedProp) {
            Prop getSelected = instance.selectedProps[0];

            instance.selectedProps[0] = instance.lastSelectedProp;
            UpdateSelectionNodeTarget();
            instance.lastSelectedProp = null;
            return getSelected;
        } else {
            return null;
        }
    }

    /// <summary>
    /// Returns the editor's own array reference, so changes to its elements show up in the
    /// selection.
    /// </summary>
    public static Prop[] GetSelectedProps() {
        return instance.selectedProps;
    }

    /// <summary>
    /// Rounds the edit camera's x and y to whole units. Mathf.Round sends .5 to the even neighbour,
    /// so 2.5 becomes 2.
    /// </summary>
    public static Vector2 GetEditorCenter() {
        return new Vector2(Mathf.Round(instance.editCamera.transform.position.x), Mathf.Round(instance.editCamera.transform.position.y));
    }

    /// <summary>
    /// Neither setter re-aims the selection marker; UpdateSelectionNodeTarget does that.
    /// </summary>
    public static void SetSelectedProps(Prop[] props) {
        instance.selectedProps = props;
    }

    public static void SetSelectedSignGroup(SignGroup sg) {
        instance.selectedSignGroup = sg;
    }

    /// <summary>
    /// Set the node at the center of the selected props
    /// </summary>
    public static void UpdateSelectionNodeTarget() {
        // A selected sign group takes precedence over any props and is targeted with a zero
        // offset.
        if (instance.selectedSignGroup != null) {
            SelectionNode.SetTarget(instance.selectedSignGroup.transform, Vector3.zero);
        } else if (instance.selectedProps.Length == 0) {
            SelectionNode.SetTarget(null, Vector3.zero);
        } else {
            // Averages the prop positions: props at (0,0,0) and (4,2,0) give a center of (2,1,0).
            // That center is passed together with the transform of selectedProps[0].
            Vector3 position = Vector3.zero;
            Vector3 center   = Vector3.zero;

            for (int i = 0; i < instance.selectedProps.Length; i++) {
                position += instance.selectedProps[i].transform.position;
            }

            center = position / instance.selectedProps.Length;

            SelectionNode.SetTarget(instance.selectedProps[0].transform, center);
        }
    }

    public static void AddLoadedSignGroup(SignGroup sg) {
        instance.loadedSignGroups.Add(sg);
    }

    /// <summary>
    /// The Contains check skips unknown groups; List.Remove drops only the first matching entry.
    /// </summary>
    public static void RemoveLoadedSignGroup(SignGroup sg) {
        if(instance.loadedSignGroups.Contains(sg)) {
            instance.loadedSignGroups.Remove(sg);
        }
    }

    private void Update() {

        if(disableEditor) {
            return;
        }

        // Order within a frame matters: placing (Shift plus left click) replaces the selection
        // before picking, moving and rotating read it, and deleting runs last so the earlier steps
        // still see the props it then removes.
        if (GameManager.GetGameMode() == GameMode.editor) { // In the Editor
            ObjectPlacer();
            ObjectPicker();
            ObjectMover();
            ObjectRotater();
            ObjectDeleter();
            ObjectDuplicator();
        }
    }

    void ObjectMover() {
        // A selected sign group wins over selected props. Holding W drags with the mouse and
        // clamps each step; releasing W snaps the position to the grid.
        if (selectedSignGroup != null) {
            if (Input.GetKey(KeyCode.W)) {
                selectedSignGroup.transform.position = selectedSignGroup.transform.position + new Vector3(InputManager.GetAxis("Mouse X"), InputManager.GetAxis("Mouse Y"), 0f) * propMoveSpeed;
                selectedSignGroup.transform.position = new Vector3(Mathf.Clamp(selectedSignGroup.transform.position.x, PROPMIN_X, PROPMAX_X),
                    Mathf.Clamp(selectedSignGroup.transform.position.y, PROPMIN_Y, PROPMAX_Y),
                    selectedSignGroup.transform.position.z);
            } else if (Input.GetKeyUp(KeyCode.W)) {
                // Snap to the position to Snaps
                Vector3 currentPosition = selectedSignGroup.transform.position;
                Vector3 newPosition = Vector3.zero;

                // Computes an offset to the nearest multiple of snaps. With snaps = 4: y = 9.5
                // gives a remainder of 1.5, not more than 2, so the offset is -1.5 and y becomes
                // 8; y = 11 gives 3, so the offset is +1 and y becomes 12. The remainder keeps the
                // dividend's sign: y = -3 gives -3, below -2, so the offset is -1 and y becomes
                // -4; y = -1 gives +1 and y becomes 0. Mathf.Sign(0) is 1, so exact multiples get
                // a zero offset.
                float yPosition = currentPosition.y % snaps;
                if (Mathf.Sign(yPosition) == 1f) { // If the yPos of the prop is positive
                    if (yPosition > snaps * .5f) { // If the distance from the nearest snaps point is greater than halfway
                        newPosition.y = snaps - yPosition;
                    } else { // yPos is less than halfway, round down to nearest
                        newPosition.y = -yPosition;
                    }
                } else if (yPosition < -(snaps * .5f)) {
                    newPosition.y = -snaps - yPosition;
                } else {
                    newPosition.y = Mathf.Abs(yPosition);
                }

                float xPosition = currentPosition.x % snaps;
                if (Mathf.Sign(xPosition) == 1f) { // If the xPos of the prop is positive
                    if (xPosition > snaps * .5f) { // If the distance from the nearest snaps point is greater than halfway
                        newPosition.x = snaps - xPosition;
                    } else { // xPos is less than halfway, round down to nearest
                        newPosition.x = -xPosition;
                    }
                } else if (xPosition < -(snaps * .5f)) {
                    newPosition.x = -snaps - xPosition;
                } else {
                    newPosition.x = Mathf.Abs(xPosition);
                }

                // The group path snaps only x and y, and it records no default positions.
                selectedSignGroup.transform.position = selectedSignGroup.transform.position + newPosition;
            }
        } else if (selectedProps.Length > 0) {
            // Do / Register Sign Group Move
            if (Input.GetKey(KeyCode.W)) {
                // Every prop gets the same delta but is clamped on its own, so a prop that reaches
                // a limit stops while the others keep moving, and their spacing changes.
                for (int i = 0; i < selectedProps.Length; i++) {
                    selectedProps[i].transform.position = selectedProps[i].transform.position + new Vector3(InputManager.GetAxis("Mouse X"), InputManager.GetAxis("Mouse Y"), 0f) * propMoveSpeed;
                    selectedProps[i].transform.position = new Vector3(Mathf.Clamp(selectedProps[i].transform.position.x, PROPMIN_X, PROPMAX_X),
                        Mathf.Clamp(selectedProps[i].transform.position.y, PROPMIN_Y, PROPMAX_Y),
                        selectedProps[i].transform.position.z);
                }
            } else if (Input.GetKeyUp(KeyCode.W)) {
                // Snap to the position to Snaps
                Vector3 currentPosition = selectedProps[0].transform.position;
                // One offset, worked out from selectedProps[0], is added to every prop, so the
                // relative spacing is kept and only the first prop is sure to land on the grid.
                Vector3 newPosition = Vector3.zero;

                float yPosition = currentPosition.y % snaps;
                if(Mathf.Sign(yPosition) == 1f) { // If the yPos of the prop is positive
                    if (yPosition > snaps * .5f) { // If the distance from the nearest snaps point is greater than halfway
                        newPosition.y = snaps - yPosition;
                    } else { // yPos is less than halfway, round down to nearest
                        newPosition.y = -yPosition;
                    }
                } else if(yPosition < -(snaps * .5f)) {
                    newPosition.y = -snaps - yPosition;
                } else {
                    newPosition.y = Mathf.Abs(yPosition);
                }

                float xPosition = currentPosition.x % snaps;
                if (Mathf.Sign(xPosition) == 1f) { // If the xPos of the prop is positive
                    if (xPosition > snaps * .5f) { // If the distance from the nearest snaps point is greater than halfway
                        newPosition.x = snaps - xPosition;
                    } else { // xPos is less than halfway, round down to nearest
                        newPosition.x = -xPosition;
                    }
                } else if (xPosition < -(snaps * .5f)) {
                    newPosition.x = -snaps - xPosition;
                } else {
                    newPosition.x = Mathf.Abs(xPosition);
                }

                float zPosition = currentPosition.z % snaps;
                if(Mathf.Sign(zPosition) == 1f) { // If the zPos of the prop is positive
                    if(zPosition > snaps * .5f) { // If the distance from the nearest snaps point is greater than halfway
                        newPosition.z = snaps - zPosition;
                    } else { // zPos is less than halfway, round down to nearest
                        newPosition.z = -zPosition;
                    }
                } else if(zPosition < -(snaps * .5f)) {
                    newPosition.z = -snaps - zPosition;
                } else {
                    newPosition.z = Mathf.Abs(zPosition);
                }

                for (int i = 0; i < selectedProps.Length; i++) {
                    selectedProps[i].transform.position = selectedProps[i].transform.position + newPosition;
                    // Default positions are recorded only after the snap on release, from
                    // localPosition, and not during the drag.
                    selectedProps[i].SetDefaultPosition(selectedProps[i].transform.localPosition);
                }
            }
        }
    }

    /// <summary>
    /// Modify all the selected props with the same rotation
    /// </summary>
    void ObjectRotater() {
        // Only selectedProps[0] is turned, and only if it reports CanRotate.
        if (selectedProps.Length <= 0 || !selectedProps[0].CanRotate()) {
            return;
        }

        // E turns by -angleSnaps and Q by +angleSnaps. E wins if both are held. The rotating latch
        // allows one step per press until either key is released.
        if (Input.GetKey(KeyCode.E) && !rotating) {
            selectedProps[0].transform.Rotate(0, 0, -angleSnaps);
            rotating = true;
        } else if (Input.GetKey(KeyCode.Q) && !rotating) {
            selectedProps[0].transform.Rotate(0, 0, angleSnaps);
            rotating = true;
        }

        if (Input.GetKeyUp(KeyCode.E) || Input.GetKeyUp(KeyCode.Q)) {
            rotating = false;
        }
    }

    void ObjectPicker() {
        // Right click. A selected sign group is dropped even when nothing is hit.
        if(InputManager.GetMouseButtonDown(1)) {

            if(selectedSignGroup) {
                selectedSignGroup = null;
            }

            // A point query at the mouse's world position. If it hits anything, every collider
            // within 0.5 units of the hit point is gathered, and the first one tagged "Prop" in
            // the returned order is used.
            RaycastHit2D raycastReturn = Physics2D.Raycast(editCamera.ScreenToWorldPoint(InputManager.mousePosition), Vector2.zero);
            Collider2D[] hitColliders = raycastReturn.collider != null ? Physics2D.OverlapCircleAll(raycastReturn.point, 0.5f) : new Collider2D[0];
            for (int i = 0; i < hitColliders.Length; i++) {
                if (hitColliders[i].tag == "Prop") {
                    // With Left Shift held, clicking toggles that prop in or out of the selection;
                    // without Shift, the selection is replaced by that one prop.
                    if (Input.GetKey(KeyCode.LeftShift)) {
                        if (Utilities.ArrayContains(selectedProps, hitColliders[i].gameObject.GetComponent<Prop>())) {
                            for (int j = 0; j < selectedProps.Length; j++) {
                                if(selectedProps[j] == hitColliders[i].gameObject.GetComponent<Prop>()) {
                                    selectedProps = Utilities.RemoveElement(selectedProps, selectedProps[j]);
                                }
                            }

                        } else {
                            selectedProps = Utilities.AddElementToArray(selectedProps, hitColliders[i].gameObject.GetComponent<Prop>());
                        }

                    } else {
                        selectedProps = new Prop[1];
                        selectedProps[0] = hitColliders[i].gameObject.GetComponent<Prop>();
                    }

                    UpdateSelectionNodeTarget();
                    // Only one prop is handled per click. If no "Prop" collider is found, the
                    // selection and marker stay as they were.
                    break;
                }
            }
        }
    }

    void ObjectPlacer() {
        // Shift plus left click. This is a 3D raycast, so it can hit the BoxColliders on the grid
        // quads.
        if (InputManager.GetMouseButtonDown(0) && Input.GetKey(KeyCode.LeftShift)) {
            Ray pointer = editCamera.ScreenPointToRay(InputManager.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(pointer, out hit)) {
                selectedProps = new Prop[1];
                selectedSignGroup = null;
                // The prop is placed at the hit point rounded to whole units on x and y with z =
                // 0, ignoring snaps: a hit at (12.6, 3.4) gives (13, 3, 0). It goes into the
                // current sign group, replaces the selection and clears any group selection.
                selectedProps[0] = Level.CreatePropCurrentLevel(activeProp, new Vector3(Mathf.Round(hit.point.x), Mathf.Round(hit.point.y), 0), SignGroupsManager.GetCurrentSignGroup());
                selectedProps[0].SetDefaultPosition(selectedProps[0].transform.localPosition);
                UpdateSelectionNodeTarget();
                DynamicObject.Initialize();
            }
        }
    }

    void ObjectDeleter() {
        // X deletes every selected prop. The marker is cleared first, and afterwards the selection
        // is left empty. A selected sign group is left as it was.
        if (selectedProps.Length > 0 && Input.GetKeyDown(KeyCode.X)) {
            SelectionNode.SetTarget(null, Vector3.zero);
            for (int i = 0; i < selectedProps.Length; i++) {
                Level.DeletePropCurrentLevel(selectedProps[i]);
            }
            selectedProps = new Prop[0];
        }
    }

    void ObjectDuplicator() {
    }

    void ObjectSelectAll() {
        // This is called from OnGUI, so it runs on every GUI event while A is held. It does not
        // re-aim the marker.
        if (Input.GetKey(KeyCode.A)) {
            selectedProps = Level.GetCreatedPropsCurrentLevel();
        }
    }

    public static void ClearSelected() {
        instance.selectedProps = new Prop[0];
        instance.selectedSignGroup = null;
    }

    /// <summary>
    /// Empties the selection and resets sign groups, unloads levels if any are loaded, then
    /// destroys each tracked SignGroup. Object.Destroy takes effect at the end of the frame, but
    /// the list is cleared right away.
    /// </summary>
    public static void ClearScene() {

        instance.selectedProps = new Prop[0];
        instance.selectedSignGroup = null;
        SignGroupsManager.ResetSignGroups();

        // Clear the Props
        if (Level.GetLevelCount() > 0) {
            GameManager.UnloadAllLevels();
        }

        for (int i = 0; i < instance.loadedSignGroups.Count; i++) {
            Destroy(instance.loadedSignGroups[i].gameObject);
        }
        instance.loadedSignGroups.Clear();
    }

    /// <summary>
    /// Builds a width × height quad centred on its origin at local z = depth. The snapsBG argument
    /// is overwritten, so only the returned object matters.
    /// </summary>
    private GameObject CreateSnapsBackground(GameObject snapsBG, int width, int height, int depth, Material material) {
        snapsBG = new GameObject("SnapsBackground");

        Mesh m = snapsBG.AddComponent<MeshFilter>().mesh;
        MeshRenderer mr = snapsBG.AddComponent<MeshRenderer>();

        // The vertices are top-left, top-right, bottom-left and bottom-right. Both triangles wind
        // clockwise seen from the -z side, which Unity draws as the front face.
        Vector3[] vertices = new Vector3[4]
        {
            new Vector3(-(width * .5f), height * .5f, depth),
            new Vector3(width * .5f, height * .5f, depth),
            new Vector3(-(width * .5f), -(height * .5f), depth),
            new Vector3(width * .5f, -(height * .5f), depth)
        };

        int[] tris = new int[6]
        {
            // lower left triangle
            0, 1, 2,
            // upper right triangle
            1, 3, 2
        };

        // u runs 1 to 0 from left to right and v runs 0 to 1 from top to bottom, so the texture is
        // mirrored on both axes; the tiling from SetSnaps is applied on top.
        Vector2[] uv = new Vector2[4]
        {
            new Vector2(1f, 0f),
            new Vector2(0f, 0f),
            new Vector2(1f, 1f),
            new Vector2(0f, 1f)
        };

        m.vertices = vertices;
        m.triangles = tris;
        m.uv = uv;
        m.RecalculateNormals();

        mr.material = material;

        // Added after the mesh is set. This collider gives ObjectPlacer's Physics.Raycast a
        // surface to hit.
        snapsBG.AddComponent<BoxCollider>();

        return snapsBG;
    }
    
    private void SetSnaps(int newSnapsValue) {
        snaps = newSnapsValue;
        // One texture repeat per grid cell: snaps = 4 gives 20000 / 4 = 5000 repeats on each axis.
        // Both quads were given snapsMaterial.
        snapsMaterial.mainTextureScale = new Vector2(snapsBGWidth / snaps, snapsBGHeight / snaps);
    }

    /// <summary>
    /// The int is cast straight to Sign.SignColor; an integer with no matching member becomes an
    /// unnamed enum value.
    /// </summary>
    public void SetSignsColor(int color) {
        Level.SetSignsColorCurrentLevel((Sign.SignColor)color);
    }

    private void OnGUI() {

        if (disableEditor) {
            return;
        }

        // Nothing here is drawn while the game state is puzzleMode.
        if(GameManager.GetGameState() == GameState.puzzleMode) {
            return;
        }

        // Display the current version
        GUI.Label(new Rect(scw - sch * .1f, sch * .05f, sch * .1f, sch * .05f), "v" + editorVersion.ToString());

        // Copyright display
        GUI.Label(new Rect(scw - sch * .25f, sch * .1f, sch * .25f, sch * .05f), "Copyright 2015 Fenrilia Arts LLC");

        // Change GameMode Button
        GameMode otherGameMode;
        // The button is labelled with the mode it switches to.
        if (GameManager.GetGameMode() == GameMode.editor) {
            otherGameMode = GameMode.play;
        } else {
            otherGameMode = GameMode.editor;
        }

        if (GUI.Button(new Rect(scw * .5f - sch * .1f, sch * .1f, sch * .2f, sch * .05f), otherGameMode.ToString())) {
            // Play to editor: the 2D query flags and the edit camera are restored, and ClearScene
            // runs before the working file is reloaded, so the play-time level and groups are gone
            // first.
            if (GameManager.GetGameMode() == GameMode.play) {

                // Turn on the edit camera
                Physics2D.queriesStartInColliders = true;
                Physics2D.queriesHitTriggers = true;
                editCamera.enabled = true;

                // Turn off all the runner things
                GameManager.SetGameMode(GameMode.editor);
                ClearScene();

                // Load the workingLevelFile
                GameManager.levelLoadConfig levelConfig = new GameManager.levelLoadConfig();
                levelConfig.activateProps = false;
                levelConfig.hidePropGraphics = false;
                levelConfig.setAsCurrentLevel = true;
                levelConfig.setAsWorkingFile = true;

                // Push the props to the current level
                LevelObject newLevel = LevelSave.LoadFile(LevelSave.workingLevelFileName, levelConfig.setAsWorkingFile);
                // One empty SignGroup is made per stored name, paired by index with
                // signGroupOrigins. Each is tracked in loadedSignGroups so the next ClearScene
                // destroys it.
                levelConfig.signGroupList = new SignGroup[newLevel.levelData.signGroupNames.Length];
                for (int i = 0; i < newLevel.levelData.signGroupNames.Length; i++) {
                    levelConfig.signGroupList[i] = SignGroup.CreateEmptySignGroup(newLevel.levelData.signGroupNames[i], i, newLevel.levelData.signGroupOrigins[i]);
                    loadedSignGroups.Add(levelConfig.signGroupList[i]);
                }

                GameManager.LoadLevel(newLevel, levelConfig);

                // Since we're outside the "Can I change the EditorColor" if
                // statement, the safest thing to do is turn it on, then off at
                // the end if userCanModifySignsColor is false
                signColorCanvas.SetActive(true);

            } else {
                // Editor to play only happens when the current level has props. The level is saved
                // to file before the mode changes, and returning to the editor reloads that file.
                if (Level.GetPropCountCurrentLevel() > 0) {

                    // Turn off the edit camera
                    Physics2D.queriesStartInColliders = false;
                    Physics2D.queriesHitTriggers = false;
                    editCamera.enabled = false;

                    LevelSave.SaveLevelFile(Level.GetPropsToSaveCurrentLevel(), Level.GetLevelDataCurrentLevel());
                    
                    GameManager.SetGameMode(GameMode.play);

                    // Since we're outside the "Can I change the EditorColor" if
                    // statement, the safest thing to do is turn it on, then off at
                    // the end if userCanModifySignsColor is false
                    signColorCanvas.SetActive(false);
                }
            }
        }
        
        // Checked again because the button above may have just changed the mode during this same
        // OnGUI call.
        if(GameManager.GetGameMode() == GameMode.editor) {

            MyEditorGUI.DisplayEditorGUIs();

            MenuBar();
            SnapsGridDisplayedGUI();
            PropCreationListGUI();
            PropertiesGUI();
            LoadMenuGUI();
            CameraModeSwitch();
            ObjectSelectAll();
        }
    }

    private void CameraModeSwitch() {
        if(GUI.Button(new Rect(scw - sch * .6f, 0f, sch * .3f, sch * .05f), cameraMode.ToString())) {
            // Multiplying by -1 flips between the two values: editor (-1) becomes puzzle (1). The
            // button shows the current mode's name.
            cameraMode = (CameraMode)(-1 * ((int)cameraMode));
            if (cameraMode == CameraMode.editor) {
                editCamera.enabled = true;
                PuzzleCamera.ExitSetupMode();
            } else {
                editCamera.enabled = false;
                PuzzleCamera.EnterSetupMode();
            }
        }
    }

    private void MenuBar() {


        // Save Button
        if (GUI.Button(new Rect(0f, sch * .95f, sch * .1f, sch * .05f), "Save") || waitingToSave == true) {
            
            if(waitingToSave == false) {
                waitingToSave = true;
            }

            // Asked again on every OnGUI call while waitingToSave is set. Any answer other than
            // "yes" or "no" keeps waiting.
            string answer = Console.GetUsersAnswer("Save Level?");
            if(answer == "yes") {
                LevelSave.SaveLevelFile(Level.GetPropsToSaveCurrentLevel(), Level.GetLevelDataCurrentLevel());
                waitingToSave = false;
            } else if (answer == "no") {
                waitingToSave = false;
            }
        }

        // Load Button
        string loadString;
        if (!loadMenuEnabled) {
            loadString = "Load";
        } else {
            loadString = "Cancel";
        }

        // The same button opens the list ("Load") and closes it ("Cancel").
        if (GUI.Button(new Rect(sch * .1f, sch * .95f, sch * .1f, sch * .05f), loadString) || waitingToLoad) {
            loadMenuEnabled = !loadMenuEnabled;
        }

        // New Button
        if (GUI.Button(new Rect(sch * .2f, sch * .95f, sch * .1f, sch * .05f), "New")) {
            NewButton.GetNameAndCreateFile();
        }
    }
    // Called from NewLevelButton when user submits an answer
    public static void NewLevelButtonSubmitted(string levelName) {
        // Builds a level in memory with one group "Group" at the origin, a Spawn prop and a
        // SignGroupBounds prop, and an empty SignGroup at index 0 that is tracked for the next
        // ClearScene.
        ClearScene();
        LevelObject level = new LevelObject(levelName, new LevelObject.LevelData(0, new string[] { "Group" }, new Vector3[] { Vector3.zero }));
        level.AddProp("Spawn", Vector3.zero, Vector3.zero, new string[] { });
        level.AddProp("SignGroupBounds", Vector3.zero, Vector3.zero, new string[] { "@1", "0", "4", "4" });

        SignGroup sg = SignGroup.CreateEmptySignGroup("Group", 0, Vector2.zero);
        instance.loadedSignGroups.Add(sg);
        // Arguments are evaluated left to right, so Level.LoadLevel runs before
        // Level.GetLevelDataCurrentLevel is read for the new file.
        LevelSave.CreateNewLevelFile(Level.LoadLevel(level, new SignGroup[] { sg }, false, false, null, null), Level.GetLevelDataCurrentLevel(), levelName); 
    }

    private void LoadMenuGUI() {
        // Display loaded level
        GUI.Label(new Rect(scw - sch * .4f, sch * .95f, sch * .4f, sch * .05f), "Loaded Level:  " + LevelSave.workingLevelFileName);
        
        if (!loadMenuEnabled) {
            return;
        }

        // Read again on every OnGUI call while the menu is open. The content height is 0.05·sch
        // per level, so at sch = 1000, 12 levels make 600 units in a 450-unit view and the list
        // scrolls.
        string[] levels = LevelSave.GetCreatedLevels();

        scrollPosAdd = GUI.BeginScrollView(new Rect(0f, sch * .5f, sch * .4f, sch * .45f), scrollPosAdd, new Rect(0f, 0f, sch * .2f, sch * .05f * levels.Length));
        GUI.Box(new Rect(0f, 0f, sch * .4f, sch * .45f), string.Empty);

        for (int i = 0; i < levels.Length; i++) {
            if (GUI.Button(new Rect(0, i * sch * .05f, sch * .4f, sch * .05f), levels[i])) {

                // Picking a level clears the scene, loads the file as the working file with fresh
                // empty groups, and moves the edit camera to the spawn's x and y, keeping its own
                // z.
                ClearScene();
                GameManager.levelLoadConfig levelConfig = new GameManager.levelLoadConfig();
                levelConfig.activateProps = false;
                levelConfig.hidePropGraphics = false;
                levelConfig.setAsCurrentLevel = true;
                levelConfig.setAsWorkingFile = true;

                // Push the props to the new the current level
                LevelObject newLevel = LevelSave.LoadFile(levels[i], levelConfig.setAsWorkingFile);
                levelConfig.signGroupList = new SignGroup[newLevel.levelData.signGroupNames.Length];
                for (int j = 0; j < newLevel.levelData.signGroupNames.Length; j++) {
                    levelConfig.signGroupList[j] = SignGroup.CreateEmptySignGroup(newLevel.levelData.signGroupNames[j], j, newLevel.levelData.signGroupOrigins[j]);
                    loadedSignGroups.Add(levelConfig.signGroupList[j]);
                }

                GameManager.LoadLevel(newLevel, levelConfig);

                // Set the edit camers position
                Vector3 levelSpawnPosition = Level.GetSpawnCurrentLevel().transform.position;
                editCamera.transform.position = new Vector3(levelSpawnPosition.x, levelSpawnPosition.y, editCamera.transform.position.z);

                loadMenuEnabled = false;
            }
        }
        GUI.EndScrollView();
    }

    private void SnapsGridDisplayedGUI() {
        snapsGridDisplayed = GUI.Toggle(new Rect(scw * .85f, sch * .05f, sch * .2f, sch * .05f), snapsGridDisplayed, "Snaps Grid");
        // GUI.changed is set by any control drawn earlier in this pass. It may re-send the current
        // toggle value, which only sets the renderers to that same state.
        if (GUI.changed && snapsGridDisplayed) {
            EnableSnapsGrid(true);
        } else if (GUI.changed && !snapsGridDisplayed) {
            EnableSnapsGrid(false);
        }
    }

    private void EnableSnapsGrid(bool value) {
        MeshRenderer snapsFrontMR = snapsSignBG.GetComponent<MeshRenderer>();
        MeshRenderer snapsBackMR = snapsBackgroundBG.GetComponent<MeshRenderer>();
        snapsFrontMR.enabled = value;
        snapsBackMR.enabled = value;
    }

    private void SnapsGUI() {
        GUI.Label(new Rect(scw * .85f, sch * .1f, sch * .2f, sch * .05f), "Snaps");
        snapsString = GUI.TextField(new Rect(scw - sch * .1f, sch * .1f, sch * .1f, sch * .05f), snapsString);
        // The typed value is applied only when the current GUI event carries the Return key. Until
        // then it stays pending in snapsString, and only whole numbers reach SetSnaps.
        if (Event.current.keyCode == KeyCode.Return) {
            SetSnaps(Utilities.IntParseFast(snapsString));
        }
    }

    private void AngleSnapsGUI() {
        GUI.Label(new Rect(scw * .85f, sch * .15f, sch * .2f, sch * .05f), "AngleSnaps");
        angleSnapsString = GUI.TextField(new Rect(scw - sch * .1f, sch * .15f, sch * .1f, sch * .05f), angleSnapsString);
        if (Event.current.keyCode == KeyCode.Return) {
            // Same Return-key rule as SnapsGUI: only the parsed integer becomes angleSnaps.
            angleSnaps = Utilities.IntParseFast(angleSnapsString);
        }
    }

    private void PropCreationListGUI() {

        // Display Active Prop
        GUI.Label(new Rect(0f, 0f, sch * .3f, sch * .05f), "ActiveProp: " + activeProp);

        // Open a list of all the current Props in the Props Directory
        if (GUI.Button(new Rect(sch * .3f, 0f, sch * .2f, sch * .04f), "Props")) {
            // Copied on every click, so the lists shown are the ones loaded in Init.
            activePrefabPropsD = prefabPropsD;
            activePrefabPropsS = prefabPropsS;
            activePrefabPropsB = prefabPropsB;
            activePrefabPropsU = prefabPropsU;
            selectionMenuEnabled = !selectionMenuEnabled;
        }

        if (selectionMenuEnabled) {

            // Display PropGroup Types
            GUI.Label(new Rect(0f, sch * .1f, sch * .235f, sch * .05f), "Dynamic");
            GUI.Label(new Rect(sch * .235f, sch * .1f, sch * .235f, sch * .05f), "Static");
            GUI.Label(new Rect(sch * .47f, sch * .1f, sch * .235f, sch * .05f), "Utiltiy");

            // Dynamic Group
            scrollPositionD = GUI.BeginScrollView(new Rect(0f, sch * .15f, sch * .235f, sch * .8f), scrollPositionD, new Rect(0f, 0f, sch * .2f, sch * .05f * activePrefabPropsD.Length));
            for (int i = 0; i < activePrefabPropsD.Length; i++) {
                if (GUI.Button(new Rect(0, i * sch * .05f, sch * .2f, sch * .05f), activePrefabPropsD[i])) {
                    activeProp = activePrefabPropsD[i];
                }
            }
            GUI.EndScrollView();

            // Static Group
            scrollPositionS = GUI.BeginScrollView(new Rect(sch * .235f, sch * .15f, sch * .235f, sch * .8f), scrollPositionS, new Rect(0f, 0f, sch * .2f, sch * .05f * activePrefabPropsS.Length));
            for (int i = 0; i < activePrefabPropsS.Length; i++) {
                if (GUI.Button(new Rect(0, i * sch * .05f, sch * .2f, sch * .05f), activePrefabPropsS[i])) {
                    activeProp = activePrefabPropsS[i];
                }
            }
            GUI.EndScrollView();

            // Utility Props
            scrollPositionU = GUI.BeginScrollView(new Rect(sch * .47f, sch * .15f, sch * .235f, sch * .8f), scrollPositionU, new Rect(0f, 0f, sch * .2f, sch * .05f * activePrefabPropsU.Length));
            for (int i = 0; i < activePrefabPropsU.Length; i++) {
                if (GUI.Button(new Rect(0, i * sch * .05f, sch * .2f, sch * .05f), activePrefabPropsU[i])) {
                    activeProp = activePrefabPropsU[i];
                }
            }
            GUI.EndScrollView();
        }
    }

    private void PropertiesGUI() {

        // With exactly one prop selected, a panel in the lower right shows its name, IDs, position
        // and, if it can rotate, its rotation. The prop then draws its own fields inside the same
        // group, which makes their rects relative to that panel.
        if (selectedProps.Length == 1) {
                GUI.BeginGroup(new Rect(scw - sch * .5f, sch * .5f, sch * .5f, sch * .5f));

                GUI.Box(new Rect(0f, 0f, sch * .5f, sch * .5f), string.Empty);
                GUI.Label(new Rect(0f, 0f, sch * .4f, sch * .05f), selectedProps[0].name + "   PID: " + selectedProps[0].propID.ToString());

                if(GUI.Button(new Rect(sch * .3f, 0f, sch * .2f, sch * .05f), "   SGID: " + selectedProps[0].SignGroupID.ToString())) {
                    SignGroupsManager.DisplaySelectionMenu(true);
                }

                GUI.Label(new Rect(0f, sch * .03f, sch * .4f, sch * .05f), "Position: " + selectedProps[0].transform.position);

                if (selectedProps[0].CanRotate()) {
                    GUI.Label(new Rect(0f, sch * .06f, sch * .4f, sch * .05f), "Rotation: " + selectedProps[0].transform.localEulerAngles);
                }

                selectedProps[0].PropertiesGUI(scw, sch);

                GUI.EndGroup();
        }
        else if(selectedProps.Length > 0) {
            GUI.Box(new Rect(scw - sch * .4f, sch * .7f, sch * .4f, sch * .3f), string.Empty);
            GUI.Label(new Rect(scw - sch * .35f, sch * .73f, sch * .4f, sch * .05f), "Selected Props: " + selectedProps.Length.ToString());

            if (GUI.Button(new Rect(scw - sch * .2f, sch * .7f, sch * .2f, sch * .05f), "   SGID: *")) {
                SignGroupsManager.DisplaySelectionMenu(true);
            }
        }
    }
}
