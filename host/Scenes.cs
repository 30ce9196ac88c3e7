// The scenes of the game, built in code with the objects and inspector values the Unity scenes hold.
using UnityEngine;

static class Scenes
{
    /// <summary>
    /// These three names are the only scenes Program accepts, since it checks the scene argument
    /// with Engine.HasScene after this call.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("MainMenu", MainMenuScene);
        Engine.RegisterScene("Editor", EditorScene);
        Engine.RegisterScene("Game", GameScene);
    }

    /// <summary>
    /// Every camera gets an orthographic size of 10, whether or not it is orthographic.
    /// </summary>
    static Camera NewCamera(string name, Vector3 position, bool orthographic)
    {
        Camera camera = new GameObject(name).AddComponent<Camera>();
        camera.transform.position = position;
        camera.orthographic = orthographic;
        camera.orthographicSize = 10f;
        return camera;
    }

    static void MainMenuScene()
    {
        // Only the main menu's camera gets the "MainCamera" tag.
        NewCamera("Main Camera", new Vector3(0f, 0f, -10f), true).tag = "MainCamera";
        new GameObject("MainMenu").AddComponent<MainMenu>();
    }

    static void EditorScene()
    {
        // The camera is a child of the rig, and the EditorCameraMovement on the rig reaches the
        // camera's transform through ourCamera.
        GameObject cameraRig = new GameObject("EditorCamera");
        Camera editCamera = NewCamera("Camera", new Vector3(0f, 0f, -10f), true);
        editCamera.transform.SetParent(cameraRig.transform);
        EditorCameraMovement cameraMovement = cameraRig.AddComponent<EditorCameraMovement>();
        cameraMovement.ourCamera = editCamera.transform;

        GameObject selectionNode = new GameObject("SelectionNode");
        selectionNode.AddComponent<MeshRenderer>();
        selectionNode.AddComponent<SelectionNode>();

        // EditorMode's fields are filled right after AddComponent, as inspector values would be,
        // with the camera and SelectionNode built above.
        EditorMode editor = new GameObject("EditorMode").AddComponent<EditorMode>();
        editor.editCamera = editCamera;
        editor.selectionNode = selectionNode;
        editor.signColorCanvas = new GameObject("SignColorCanvas");
        editor.snapsMaterial = new Material(Shader.Find("Unlit/Transparent")) { name = "Snaps" };

        new GameObject("SignGroupsManager").AddComponent<SignGroupsManager>();
        new GameObject("NewButton").AddComponent<NewButton>();
        new GameObject("Console").AddComponent<global::Console>();
    }

    static void GameScene()
    {
        // Two levels laid out in a grid two wide, so both sit in one row.
        LevelSelectionMenu menu = new GameObject("LevelSelectionMenu").AddComponent<LevelSelectionMenu>();
        menu.gridWidth = 2;
        menu.levelList = new[] { "Meadow", "Ridge" };

        // The two levels' door portals are joined: the player crosses from the meadow to the ridge.
        GameObject link = new GameObject("LinkWorld");
        LinkWorld linkWorld = link.AddComponent<LinkWorld>();
        linkWorld.uniqueID = "MeadowRidge";
        linkWorld.SGMNameA = "Meadow_Group";
        linkWorld.SGMNameB = "Ridge_Group";
        linkWorld.portalAPropID = 7;
        linkWorld.portalBPropID = 4;
        linkWorld.speed = 10f;
        linkWorld.camConfig = new CameraFollow.CameraConfig();
        // The spline is a component of the LinkWorld object itself, so its points are in that
        // object's local space.
        linkWorld.spline = link.AddComponent<BezierSpline>();
    }
}
