using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The 3D part of the scene: the sphere camera, the 360 sphere with its image, video, sound and
/// hotspot managers, the hotspot marker prefab, and the VR preview with its own canvas.
/// PreviewVR.SpacePanel is set by SceneSpaceEditor, once the space editor exists.
/// </summary>
public static class SceneSphere
{
    /// <summary>
    /// Size of one pixel of a marker, in world units: a marker stands 5 units from the camera
    /// (Utils.GetCenterCameraTo3d), where a 60° view is about 5.8 units high.
    /// </summary>
    private const float MARKER_PIXEL = 0.005f;

    public static void Build(Scene scene)
    {
        // The VR canvas is activated before the PreviewVR root, whose Awake then hides it.
        GameObject canvasVR = BuildCanvasVR(scene);

        GameObject root = scene.Root("Sphere");
        Camera camera = BuildCamera(root.transform);
        SpaceSphere sphere = BuildSphere(scene, root.transform, camera);
        BuildPreviewVR(scene, root.transform, canvasVR, sphere, camera);

        scene.SphereCamera = camera;
        scene.Sphere = sphere;
    }

    #region Camera
    private static Camera BuildCamera(Transform parent)
    {
        GameObject go = Ui.Node(parent, "SphereCamera");
        go.tag = "MainCamera";
        Camera camera = go.AddComponent<Camera>();
        camera.fieldOfView = 60f;
        go.AddComponent<ZoomInOutFOV>();
        return camera;
    }
    #endregion

    #region Sphere
    private static SpaceSphere BuildSphere(Scene scene, Transform parent, Camera camera)
    {
        SpaceSphere sphere = Ui.Add<SpaceSphere>(parent, "SpaceSphere");

        // The mesh holder SpaceSphere hides (Disable) and shows (Display).
        GameObject mesh = Ui.Node(sphere.transform, "Sphere");
        sphere.Sphere = mesh.transform;

        sphere.ImageManager = BuildImageManager(mesh.transform);
        sphere.VideoManager = BuildVideoManager(mesh.transform);
        sphere.HotspotManager = BuildHotspotManager(scene, mesh.transform, sphere, camera);

        AudioManager audio = Ui.Add<AudioManager>(sphere.transform, "AudioManager");
        audio.SpritePlay = Ui.BlankSprite("AudioPlay");
        audio.SpriteStop = Ui.BlankSprite("AudioStop");
        sphere.AudioManager = audio;
        return sphere;
    }

    private static ImageManager BuildImageManager(Transform parent)
    {
        GameObject go = Ui.Node(parent, "ImageManager");
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        Material material = new Material(Shader.Find("Unlit/Texture"));
        material.name = "Sphere360";
        renderer.sharedMaterial = material;

        ImageManager manager = go.AddComponent<ImageManager>();
        Texture2D texture = new Texture2D(2, 1);
        texture.name = "DefaultTexture";
        manager.DefaultTexture = texture;
        return manager;
    }

    private static VideoManager BuildVideoManager(Transform parent)
    {
        GameObject go = Ui.Node(parent, "VideoManager");
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        Material material = new Material(Shader.Find("Unlit/Texture"));
        material.name = "Video360";
        renderer.sharedMaterial = material;

        VideoPlayer player = go.AddComponent<VideoPlayer>();
        player.playOnAwake = false;
        player.renderMode = VideoRenderMode.RenderTexture;

        VideoManager manager = go.AddComponent<VideoManager>();
        manager.Player = player;
        manager.Mat = material;
        // By width, smallest first: the first one at least as wide as the video is used, the
        // last one for anything wider.
        manager.Textures = new List<VideoManager.VideoTexture>
        {
            VideoTexture(1024, 512),
            VideoTexture(2048, 1024),
            VideoTexture(4096, 2048),
        };
        // "Loading : name" and the read error, shown in front of the camera with the video.
        manager.Title = Ui.LegacyLabel(go.transform, "Title");
        manager.Title.gameObject.SetActive(false);
        manager.BackBtn = Ui.Button(go.transform, "BackBtn", "[STOP]");
        return manager;
    }

    private static VideoManager.VideoTexture VideoTexture(int width, int height)
    {
        RenderTexture render = new RenderTexture(width, height, 24);
        render.name = "Video" + width + "x" + height;
        return new VideoManager.VideoTexture { Width = (uint)width, Heigh = (uint)height, Render = render };
    }

    private static HotspotManager BuildHotspotManager(Scene scene, Transform parent, SpaceSphere sphere, Camera camera)
    {
        HotspotManager manager = Ui.Add<HotspotManager>(parent, "HotspotManager");
        manager.SpaceSphere = sphere;
        manager.SphereCamera = camera.gameObject;

        // The world-space canvas the markers are made in; its raycaster is on in the VR preview
        // only (PreviewVR.Raycasters).
        GameObject panel = Ui.Node(manager.transform, "Panel");
        Canvas canvas = panel.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.worldCamera = camera;
        GraphicRaycaster raycaster = panel.AddComponent<GraphicRaycaster>();
        raycaster.enabled = false;
        manager.Panel = panel;

        manager.PrefabHotSpot = BuildHotspotPrefab(scene);
        return manager;
    }
    #endregion

    #region Marker prefab
    /// <summary>
    /// The marker HotspotManager clones for each hotspot (UISpaceSlot_Sphere; the clone is named
    /// after its hotspot by InitSlot):
    /// root (slot, BoxCollider picked by RTGManager, LookAtTarget, own AudioManager)
    ///   Child (hotspot rotation, turned by the Rotate gizmo)
    ///     Content (size in pixels, scale = one pixel)
    ///       MediaImage, MediaVideo, MediaText, AudioIcon (one shown by InitSlot)
    ///       ClickBtn (runs the ON_CLICK actions in the VR preview)
    ///     Highlight (selected), EditorFrame (edit mode only)
    /// </summary>
    private static GameObject BuildHotspotPrefab(Scene scene)
    {
        GameObject root = Ui.Node(scene.Prefabs, "Hotspot");
        BoxCollider collider = root.AddComponent<BoxCollider>();
        collider.size = new Vector3(100 * MARKER_PIXEL, 100 * MARKER_PIXEL, 0.01f);
        LookAtTarget look = root.AddComponent<LookAtTarget>();
        look.IsUI = true;
        AudioManager audio = root.AddComponent<AudioManager>();
        audio.SpritePlay = Ui.BlankSprite("AudioPlay");
        audio.SpriteStop = Ui.BlankSprite("AudioStop");
        UISpaceSlot_Sphere slot = root.AddComponent<UISpaceSlot_Sphere>();
        slot.AudioPlayer = audio;

        Transform child = Ui.Node(root.transform, "Child").transform;
        slot.Child = child;

        RectTransform content = (RectTransform)Ui.Node(child, "Content").transform;
        content.localScale = new Vector3(MARKER_PIXEL, MARKER_PIXEL, MARKER_PIXEL);
        slot.Content = content;

        // Image
        GameObject image = Ui.Node(content, "MediaImage", false);
        UIMediaImage mediaImage = image.AddComponent<UIMediaImage>();
        mediaImage.Img = image.AddComponent<RawImage>();
        Stretch(image);
        slot.MediaImage = mediaImage;

        // Video
        GameObject video = Ui.Node(content, "MediaVideo", false);
        VideoPlayer player = video.AddComponent<VideoPlayer>();
        player.playOnAwake = false;
        player.renderMode = VideoRenderMode.RenderTexture;
        UIMediaVideo mediaVideo = video.AddComponent<UIMediaVideo>();
        mediaVideo.Player = player;
        mediaVideo.Image = Ui.RawImage(video.transform, "Image");
        Stretch(mediaVideo.Image.gameObject);
        mediaVideo.PlaySprite = Ui.BlankSprite("Play");
        mediaVideo.PauseSprite = Ui.BlankSprite("Pause");
        mediaVideo.BtnPlay = Ui.Button(video.transform, "BtnPlay", null, mediaVideo.PlayPause);
        mediaVideo.BtnPlay.image.sprite = mediaVideo.PlaySprite;
        Ui.Button(video.transform, "StopBtn", null, mediaVideo.StopPlayer);
        Ui.Button(video.transform, "RewindBtn", null, mediaVideo.Rewind);
        slot.MediaVideo = mediaVideo;

        // Text
        GameObject text = Ui.Node(content, "MediaText", false);
        UIMediaText mediaText = text.AddComponent<UIMediaText>();
        mediaText.Txt = text.AddComponent<Text>();
        Stretch(text);
        slot.MediaText = mediaText;

        // Audio
        Image audioIcon = Ui.Image(content, "AudioIcon");
        audioIcon.sprite = Ui.BlankSprite("AudioIcon");
        audioIcon.gameObject.SetActive(false);
        Stretch(audioIcon.gameObject);
        slot.AudioIcon = audioIcon.gameObject;

        // Drawn over the media: its click runs the hotspot's ON_CLICK actions (UIDefaultSlot.Awake
        // adds the listener).
        Button clickBtn = Ui.Button(content, "ClickBtn");
        clickBtn.image.color = new Color(1f, 1f, 1f, 0f);
        Stretch(clickBtn.gameObject);
        slot.ClickBtn = clickBtn;

        Image highlight = Ui.Image(child, "Highlight");
        highlight.sprite = Ui.BlankSprite("Highlight");
        highlight.raycastTarget = false;
        highlight.gameObject.SetActive(false);
        slot.Highlight = highlight.gameObject;

        Image frame = Ui.Image(child, "EditorFrame");
        frame.sprite = Ui.BlankSprite("EditorFrame");
        frame.raycastTarget = false;
        slot.EditorFrame = frame.gameObject;
        return root;
    }

    /// <summary>
    /// Fills its parent, as the marker's media do inside Content.
    /// </summary>
    private static void Stretch(GameObject go)
    {
        RectTransform rt = (RectTransform)go.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
    }
    #endregion

    #region VR preview
    private static GameObject BuildCanvasVR(Scene scene)
    {
        GameObject canvasVR = scene.Root("CanvasVR");
        canvasVR.AddComponent<Canvas>();
        GraphicRaycaster raycaster = canvasVR.AddComponent<GraphicRaycaster>();
        raycaster.enabled = false;
        scene.CanvasVR = canvasVR.transform;
        return canvasVR;
    }

    private static void BuildPreviewVR(Scene scene, Transform parent, GameObject canvasVR, SpaceSphere sphere, Camera camera)
    {
        PreviewVR preview = Ui.Add<PreviewVR>(parent, "PreviewVR");
        preview.MainCanvas = scene.Canvas.gameObject;
        preview.CanvasVR = canvasVR;
        preview.SpaceName = Ui.Label(canvasVR.transform, "SpaceName");
        // Escape also leaves (PreviewVR.Update).
        Ui.Button(canvasVR.transform, "QuitBtn", "[QUIT_PREVIEW]", preview.QuitVRMode);
        preview.Raycasters = new List<GraphicRaycaster>
        {
            canvasVR.GetComponent<GraphicRaycaster>(),
            sphere.HotspotManager.Panel.GetComponent<GraphicRaycaster>(),
        };
        preview.SpaceSphere = sphere;
        preview.SphereCamera = camera;
        // preview.SpacePanel: set by SceneSpaceEditor.
        scene.PreviewVR = preview;
    }
    #endregion
}
