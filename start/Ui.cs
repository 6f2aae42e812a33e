/*
 * Creates GameObjects and uGUI and TextMesh Pro widgets in code. Node is the base that every other
 * helper goes through: it sets the active state and parents with local values kept. Widgets are
 * assembled from child labels and images and wired with persistent listeners. Prefabs are kept
 * under a single inactive holder that lives in a static field until Forget drops it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Makes the objects and widgets of the scene, as the Unity editor would hold them in the scene
/// file; wiring a button is what the Inspector's OnClick list does.
/// </summary>
public static class Ui
{
    #region Objects
    public static GameObject Node(Transform parent, string name, bool active = true)
    {
        GameObject go = new GameObject(name);
        // Setting the state before any component is added means a component on an inactive node
        // does not run Awake until the object is activated.
        go.SetActive(active);
        if (parent != null)
        {
            // Passing false keeps the local position, rotation and scale as created instead of
            // adjusting them to keep the world pose; a null parent leaves the object at the scene
            // root.
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    public static T Add<T>(Transform parent, string name, bool active = true) where T : Component
    {
        return Node(parent, name, active).AddComponent<T>();
    }

    /// <summary>
    /// A panel starts hidden, as the scene saves them.
    /// </summary>
    public static T Panel<T>(Transform parent, string name) where T : Component
    {
        // Panels start inactive, so their components' Awake waits until the panel is first shown.
        return Add<T>(parent, name, false);
    }
    #endregion

    #region Widgets
    public static TMP_Text Label(Transform parent, string name, string text = "")
    {
        TextMeshProUGUI label = Add<TextMeshProUGUI>(parent, name);
        label.text = text;
        return label;
    }

    public static Text LegacyLabel(Transform parent, string name, string text = "")
    {
        Text label = Add<Text>(parent, name);
        label.text = text;
        return label;
    }

    public static Image Image(Transform parent, string name)
    {
        return Add<Image>(parent, name);
    }

    public static RawImage RawImage(Transform parent, string name)
    {
        return Add<RawImage>(parent, name);
    }

    public static Button Button(Transform parent, string name, string label = null, UnityAction onClick = null)
    {
        GameObject go = Node(parent, name);
        // The Image gives the button a graphic on its own object.
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        if (label != null)
        {
            // A null label leaves an icon-only button with no "Text" child.
            Label(go.transform, "Text", label);
        }
        if (onClick != null)
        {
            Wire(button, onClick);
        }
        return button;
    }

    public static void Wire(Button button, UnityAction onClick)
    {
        // A persistent listener is stored like an Inspector OnClick entry, rather than added only
        // at runtime.
        button.onClick.AddPersistentListener(onClick);
    }

    public static void Wire<T>(Button button, UnityAction<T> onClick, T argument)
    {
        // The argument is stored with the listener and passed to it on each click.
        button.onClick.AddPersistentListener(onClick, argument);
    }

    public static TMP_InputField Input(Transform parent, string name, string placeholder = "")
    {
        GameObject go = Node(parent, name);
        go.AddComponent<Image>();
        TMP_InputField input = go.AddComponent<TMP_InputField>();
        input.textComponent = Label(go.transform, "Text");
        input.placeholder = Label(go.transform, "Placeholder", placeholder);
        return input;
    }

    public static Toggle Toggle(Transform parent, string name, string label = null, ToggleGroup group = null, UnityAction<bool> onChange = null)
    {
        GameObject go = Node(parent, name);
        Toggle toggle = go.AddComponent<Toggle>();
        // The toggle starts unticked before it joins its group.
        toggle.isOn = false;
        toggle.graphic = Image(go.transform, "Checkmark");
        if (label != null)
        {
            Label(go.transform, "Label", label);
        }
        toggle.group = group;
        if (onChange != null)
        {
            // The listener receives the new isOn value on each change.
            toggle.onValueChanged.AddPersistentListener(onChange);
        }
        return toggle;
    }

    public static TMP_Dropdown Dropdown(Transform parent, string name)
    {
        GameObject go = Node(parent, name);
        go.AddComponent<Image>();
        TMP_Dropdown dropdown = go.AddComponent<TMP_Dropdown>();
        // The caption label shows the text of the selected option.
        dropdown.captionText = Label(go.transform, "Label");
        return dropdown;
    }

    /// <summary>
    /// A holder that is never active: prefabs live there, as assets outside the scene.
    /// </summary>
    public static Transform PrefabRoot()
    {
        // Created lazily once, inactive and at the scene root; later calls return the same holder
        // until Forget.
        if (sPrefabs == null)
        {
            sPrefabs = Node(null, "Prefabs", false).transform;
        }
        return sPrefabs;
    }

    public static void Forget()
    {
        // Only the reference is dropped, so the next PrefabRoot call makes a new holder.
        sPrefabs = null;
    }

    private static Transform sPrefabs;
    #endregion

    #region Sprites
    /// <summary>
    /// A blank sprite, standing in for the project's missing art.
    /// </summary>
    public static Sprite BlankSprite(string name)
    {
        // The sprite covers the whole 8 by 8 texture with its pivot at the centre; both texture
        // and sprite carry the name, which reports print.
        Texture2D texture = new Texture2D(8, 8);
        texture.name = name;
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
    #endregion
}
