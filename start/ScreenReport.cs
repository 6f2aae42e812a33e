/*
 * Builds a plain-text picture of what the editor currently displays. Text walks every root object
 * that carries a Canvas and writes an indented line for each active object that Describe
 * recognises. It then appends the sphere's background and its markers, the URLs opened and the
 * sounds playing. Addresses are fetched once per call into sAddresses, which Describe and
 * WriteSphere index directly, so both only work inside a Text call. A Selectable is written as a
 * single line that folds in its children, and a script's bracketed header is dropped when nothing
 * beneath it prints.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the screen shows, as text: the visible panels and rows (the editor's own components) with
/// their texts, visible images, fields, buttons, toggles and dropdowns; the sphere with its background and
/// markers; the URLs opened and the sounds playing.
/// </summary>
public static class ScreenReport
{
    /// <summary>
    /// Object-to-address map refilled at the start of every report; each object Describe or
    /// WriteSphere reaches must have an entry here.
    /// </summary>
    private static Dictionary<GameObject, string> sAddresses;

    public static string Text()
    {
        // Refreshed first so the addresses match the hierarchy as it is now, before any object is
        // described.
        sAddresses = Widgets.Addresses();
        StringBuilder sb = new StringBuilder();
        foreach (GameObject root in Widgets.Roots())
        {
            // Only canvas roots are walked here; the 3D sphere and its markers are reported
            // separately by WriteSphere.
            if (root.GetComponent<Canvas>() != null)
            {
                Write(root, 0, sb);
            }
        }
        WriteSphere(sb);
        if (Application.OpenedUrls.Count > 0)
        {
            sb.AppendLine("URLs opened: " + string.Join(" ", Application.OpenedUrls));
        }
        List<string> sounds = AudioSource.Playing.Select(p => p.ToString()).ToList();
        if (sounds.Count > 0)
        {
            sb.AppendLine("Sounds playing: " + string.Join(", ", sounds));
        }
        // TrimEnd removes the newline left by the last AppendLine, so the report never ends with a
        // blank line.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Writes what the object and its children show; a script's header only when something under
    /// it shows.
    /// </summary>
    private static void Write(GameObject go, int depth, StringBuilder sb)
    {
        // An inactive object, and everything under it, shows nothing and adds no lines.
        if (!go.activeInHierarchy)
        {
            return;
        }
        string line = Describe(go);
        // A line in brackets is a script header from Describe; any other non-null line is visible
        // content.
        bool header = line != null && line.StartsWith("[");
        StringBuilder inner = new StringBuilder();
        // Children of a Selectable are already folded into its own line (a button's label, a
        // field's text), so they are not visited again.
        if (!IsWidget(go))
        {
            foreach (Transform child in go.transform)
            {
                // Children go one level deeper only under an object that wrote a line; an object
                // with nothing to show passes its depth through, so a bare Canvas at depth 0 has
                // its buttons written at depth 0.
                Write(child.gameObject, line != null ? depth + 1 : depth, inner);
            }
        }
        // Content lines are always written, headers only when their subtree printed something; the
        // header goes before inner so children follow their parent.
        if (line != null && (!header || inner.Length > 0))
        {
            // Two spaces per level: depth 2 gives four spaces.
            sb.Append(new string(' ', depth * 2)).AppendLine(line);
        }
        sb.Append(inner);
    }

    private static bool IsWidget(GameObject go)
    {
        return go.GetComponent<Selectable>() != null;
    }

    /// <summary>
    /// The order of the checks decides what an object counts as: a field before a button, text
    /// before images, and a script header before a plain Image, so an Image on a panel's root is
    /// never reported on its own.
    /// </summary>
    private static string Describe(GameObject go)
    {
        string address = sAddresses[go];
        TMP_InputField input = go.GetComponent<TMP_InputField>();
        if (input != null)
        {
            // A password field shows one asterisk per character, so "abc" reads "***".
            string shown = input.contentType == TMP_InputField.ContentType.Password ? new string('*', input.text.Length) : input.text;
            return address + ": field \"" + shown + "\"" + (input.interactable ? "" : " (locked)");
        }
        Button button = go.GetComponent<Button>();
        if (button != null)
        {
            // The popups' Yes/No buttons hold legacy Texts.
            string label = string.Join(" ", go.GetComponentsInChildren<TMP_Text>().Select(t => t.text).Concat(go.GetComponentsInChildren<Text>().Select(t => t.text)).Where(t => !string.IsNullOrEmpty(t)));
            // Each RawImage under the button that has a texture adds " image " and its name or
            // size.
            string images = string.Concat(go.GetComponentsInChildren<RawImage>().Where(r => r.texture != null).Select(r => " image " + Picture(r.texture)));
            // The label joins the TMP texts, then the legacy Texts, dropping empty ones.
            return address + ": button" + (button.IsInteractable() ? "" : " (off)") + (label.Length > 0 ? " \"" + label + "\"" : "") + images;
        }
        Toggle toggle = go.GetComponent<Toggle>();
        if (toggle != null)
        {
            string label = string.Join(" ", go.GetComponentsInChildren<TMP_Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)));
            return address + ": toggle " + (toggle.isOn ? "on" : "off") + (toggle.IsInteractable() ? "" : " (off)") + (label.Length > 0 ? " \"" + label + "\"" : "");
        }
        TMP_Dropdown dropdown = go.GetComponent<TMP_Dropdown>();
        if (dropdown != null)
        {
            // The selected option is marked with ">": options A and B with value 1 read "[A |
            // >B]".
            string options = string.Join(" | ", dropdown.options.Select((o, i) => (i == dropdown.value ? ">" : "") + o.text));
            return address + ": dropdown [" + options + "]" + (dropdown.interactable ? "" : " (off)");
        }
        TMP_Text text = go.GetComponent<TMP_Text>();
        if (text != null)
        {
            // Empty text returns null, so it prints nothing and does not make a header count as
            // having content.
            return string.IsNullOrEmpty(text.text) ? null : address + ": \"" + text.text + "\"";
        }
        Text legacy = go.GetComponent<Text>();
        if (legacy != null)
        {
            return string.IsNullOrEmpty(legacy.text) ? null : address + ": \"" + legacy.text + "\"";
        }
        RawImage raw = go.GetComponent<RawImage>();
        if (raw != null && raw.enabled && raw.texture != null)
        {
            return address + ": image " + Picture(raw.texture);
        }
        // Any MonoBehaviour whose type comes from the same assembly as UIPanel marks the object as
        // one of the editor's own components.
        if (go.GetComponents<MonoBehaviour>().Any(b => b.GetType().Assembly == typeof(UIPanel).Assembly))
        {
            return "[" + address + "]";
        }
        Image image = go.GetComponent<Image>();
        // Disabled images, images without a sprite and fully transparent ones are not visible, so
        // they are skipped.
        if (image != null && image.enabled && image.sprite != null && image.color.a > 0f)
        {
            return address + ": image " + image.sprite.name;
        }
        return null;
    }

    /// <summary>
    /// A texture by its name, or by its size when it has none (a picture loaded from a file).
    /// </summary>
    private static string Picture(Texture texture)
    {
        // For example a nameless 2048 by 1024 texture reads "2048x1024".
        return string.IsNullOrEmpty(texture.name) ? texture.width + "x" + texture.height : texture.name;
    }

    private static void WriteSphere(StringBuilder sb)
    {
        // With no SpaceSphere in the scene, no "Sphere:" line is written at all.
        SpaceSphere sphere = Object.FindObjectOfType<SpaceSphere>();
        if (sphere == null)
        {
            return;
        }
        string background = "none";
        MeshRenderer renderer = sphere.ImageManager != null ? sphere.ImageManager.GetComponent<MeshRenderer>() : null;
        // A video with a URL on an active video manager takes precedence over the image
        // background.
        if (sphere.VideoManager != null && sphere.VideoManager.gameObject.activeInHierarchy && sphere.VideoManager.Player != null && !string.IsNullOrEmpty(sphere.VideoManager.Player.url))
        {
            background = "video " + sphere.VideoManager.Player.url;
        }
        else if (sphere.ImageManager != null && sphere.ImageManager.gameObject.activeInHierarchy && renderer != null && renderer.material.mainTexture != null)
        {
            // A downloaded texture has no name: it is the file of the space's media.
            string name = renderer.material.mainTexture.name;
            // The space's media is looked up by its IdMedia only when a Space is set.
            DataSql.Media media = sphere.Space != null ? DataManager.Get.GetMedia(sphere.Space.IdMedia) : null;
            background = "image " + (string.IsNullOrEmpty(name) && media != null ? media.Name : name);
        }
        sb.AppendLine("Sphere: " + background);
        // One line per slot that has hotspot data; slots with no Hotspot are skipped.
        foreach (UIDefaultSlot slot in Object.FindObjectsOfType<UIDefaultSlot>())
        {
            DataSql.Hotspot h = slot.Hotspot;
            if (h == null)
            {
                continue;
            }
            DataSql.Media media = DataManager.Get.GetMedia(h.IdMedia);
            // Text hotspots report their text and its font look; other hotspots report their media
            // name, or "none", plus the video state.
            string content = h.IsText ? "text \"" + h.Text + "\"" + TextLook(slot.MediaText.Txt) : "media " + (media != null ? media.Name : "none") + VideoLook(slot.MediaVideo.Player);
            Vector2 size = slot.GetSize();
            sb.AppendLine("  marker " + sAddresses[slot.gameObject] + ": \"" + h.Name + "\" " + content +
                " at " + Triple(slot.GetPosition()) + " rot " + Triple(Signed(slot.GetRotation())) + " size " + size.x + "x" + size.y +
                " scale " + Triple(slot.GetScale()) + (slot.Visible ? "" : " hidden") +
                (slot.Highlight != null && slot.Highlight.activeSelf ? " highlighted" : "") + Gizmo(slot));
        }
    }

    private static string Triple(Vector3 v)
    {
        // Each value is written with at most two decimals in invariant culture: (1.5, 0, -2.257)
        // gives "(1.5, 0, -2.26)".
        return "(" + string.Join(", ", new[] { v.x, v.y, v.z }.Select(f => f.ToString("0.##", CultureInfo.InvariantCulture))) + ")";
    }

    /// <summary>
    /// Angles as a person reads them: -90 rather than 270.
    /// </summary>
    private static Vector3 Signed(Vector3 angles)
    {
        return new Vector3(Signed(angles.x), Signed(angles.y), Signed(angles.z));
    }

    private static float Signed(float angle)
    {
        // The C# remainder keeps the sign of the angle, so -450 becomes -90; then 270 becomes -90,
        // -200 becomes 160, and 180 stays 180.
        angle = angle % 360f;
        return angle > 180f ? angle - 360f : angle < -180f ? angle + 360f : angle;
    }

    private static string TextLook(Text text)
    {
        // For example " (24px #FFFFFF MiddleCenter)".
        return " (" + text.fontSize + "px #" + ColorUtility.ToHtmlStringRGB(text.color) + " " + text.alignment + ")";
    }

    private static string VideoLook(UnityEngine.Video.VideoPlayer player)
    {
        // A missing or inactive player adds nothing to the line.
        if (player == null || !player.gameObject.activeInHierarchy)
        {
            return "";
        }
        return (player.isLooping ? " loop" : "") + (player.isPlaying ? " playing" : "");
    }

    /// <summary>
    /// The transform gizmo drawn on the marker (the rotation one holds its Child).
    /// </summary>
    private static string Gizmo(UIDefaultSlot slot)
    {
        // The first enabled gizmo aimed at the slot or anything under it wins; IsChildOf also
        // holds for the slot's own transform.
        foreach (RTG.ObjectTransformGizmo gizmo in RTG.RTGizmosEngine.Get.ObjectTransformGizmos)
        {
            if (gizmo.IsEnabled && gizmo.Gizmo.IsEnabled && gizmo.TargetObject != null && gizmo.TargetObject.transform.IsChildOf(slot.transform))
            {
                return " gizmo " + gizmo.GizmoKind;
            }
        }
        return "";
    }
}
