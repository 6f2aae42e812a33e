using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Helpers shared by the editor's scripts. This class is in the global namespace, so in the
/// global-namespace files it hides DataSql.Utils even where "using DataSql;" is present: the JSON
/// helpers those files call are therefore offered here too.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Distance from the camera at which a new hotspot is placed. The sphere's radius is 10, so the
    /// hotspot stands halfway between the camera and the panorama, as the other generated hotspots
    /// do (z = +5 / -5).
    /// </summary>
    private const float CENTER_CAMERA_DISTANCE = 5f;

    #region String

    public static string Base64Encode(string plainText)
    {
        if (plainText == null)
            return "";
        return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
    }

    /// <summary>
    /// Returns "" when the text is not valid Base64, e.g. a hand-edited Config.json.
    /// </summary>
    public static string Base64Decode(string base64Text)
    {
        if (string.IsNullOrEmpty(base64Text))
            return "";
        try
        {
            return Encoding.UTF8.GetString(System.Convert.FromBase64String(base64Text));
        }
        catch (FormatException e)
        {
            Debug.LogError("Utils.Base64Decode - invalid text: " + e.Message);
            return "";
        }
    }

    /// <summary>
    /// "Scène été" gives "Scene ete". Null and empty texts are returned as they are.
    /// </summary>
    public static string RemoveDiacritics(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        string normalized = text.Normalize(NormalizationForm.FormD);
        StringBuilder stb = new StringBuilder(normalized.Length);
        foreach (char c in normalized)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                stb.Append(c);
        }
        return stb.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Either array may be null (FileBrowserManager passes a null video list when video is not
    /// allowed); the result is never null.
    /// </summary>
    public static string[] Concat(string[] a, string[] b)
    {
        if (a == null)
            a = new string[0];
        if (b == null)
            b = new string[0];

        string[] result = new string[a.Length + b.Length];
        a.CopyTo(result, 0);
        b.CopyTo(result, a.Length);
        return result;
    }

    #endregion

    #region Number

    /// <summary>
    /// 1.23456 with 2 decimals gives 1.23; halves are rounded away from zero.
    /// </summary>
    public static float Round(float value, int decimals)
    {
        return (float)Math.Round((double)value, decimals, MidpointRounding.AwayFromZero);
    }

    #endregion

    #region Collection

    /// <summary>
    /// Values in the dictionary's order; a null dictionary gives an empty list.
    /// </summary>
    public static List<T> ConvertToList<T>(Dictionary<int, T> dico)
    {
        if (dico == null)
            return new List<T>();
        return new List<T>(dico.Values);
    }

    #endregion

    #region File

    public static void CreateFolder(string path)
    {
        if (string.IsNullOrEmpty(path))
            return;
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Writes the object as JSON (UTF-8), creating the file's folder first (Config/ for
    /// MainManager).
    /// </summary>
    public static void ToJsonFile<T>(T data, string path)
    {
        try
        {
            CreateFolder(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonUtility.ToJson(data), Encoding.UTF8);
        }
        catch (Exception e)
        {
            Debug.LogError("Utils.ToJsonFile - exception " + e);
        }
    }

    /// <summary>
    /// Invalid JSON is logged and gives default(T).
    /// </summary>
    public static T FromJsonString<T>(string text)
    {
        try
        {
            return JsonUtility.FromJson<T>(text);
        }
        catch (Exception e)
        {
            Debug.LogError("Utils.FromJsonString - exception " + e);
            return default(T);
        }
    }

    /// <summary>
    /// Media type from the file name's extension. A .jpg/.png is IMAGE360 when it is twice as wide
    /// as high (an equirectangular panorama), else IMAGE. Every .mp4 is reported as VIDEO360: the
    /// folder sync (Archi.UploadAppli.SaveNewMedia) lowers it to VIDEO when the file is not meant as
    /// 360. An unknown extension is reported as IMAGE.
    /// </summary>
    public static DataSql.eMediaType GetType(byte[] data, string url)
    {
        string extension = Path.GetExtension(url);
        extension = extension == null ? "" : extension.ToLowerInvariant();

        switch (extension)
        {
            case ".jpg":
            case ".jpeg":
            case ".png":
                return Is2By1Image(data) ? DataSql.eMediaType.IMAGE360 : DataSql.eMediaType.IMAGE;
            case ".mp4":
                return DataSql.eMediaType.VIDEO360;
            case ".mp3":
            case ".wav":
                return DataSql.eMediaType.AUDIO;
            default:
                Debug.LogWarning("Utils.GetType - unknown extension, counted as an image: " + url);
                return DataSql.eMediaType.IMAGE;
        }
    }

    #endregion

    #region Unity

    /// <summary>
    /// True for null and for a Unity object that has been destroyed (it then compares equal to
    /// null), e.g. a row destroyed before its download callback arrives.
    /// </summary>
    public static bool IsNullOrDestroyed(object obj)
    {
        if (obj == null)
            return true;

        UnityEngine.Object unityObject = obj as UnityEngine.Object;
        if (!ReferenceEquals(unityObject, null))
            return unityObject == null;

        return false;
    }

    /// <summary>
    /// Shows the object, typically the synchro message, for the given time, then hides it.
    /// </summary>
    public static IEnumerator WaitAndClose(GameObject obj, int seconds)
    {
        yield return new WaitForSeconds(seconds);
        if (obj)
            obj.SetActive(false);
    }

    /// <summary>
    /// The world point straight ahead of the camera's centre, CENTER_CAMERA_DISTANCE away.
    /// </summary>
    public static Vector3 GetCenterCameraTo3d(Camera camera)
    {
        Transform cameraTransform = camera.transform;
        return cameraTransform.position + cameraTransform.forward * CENTER_CAMERA_DISTANCE;
    }

    /// <summary>
    /// True when the mouse is over a UI element that receives raycasts.
    /// </summary>
    public static bool IsPointerOverUIElement()
    {
        if (EventSystem.current == null)
            return false;

        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        return results.Count > 0;
    }

    #endregion

    #region Private

    private static bool Is2By1Image(byte[] data)
    {
        if (data == null || data.Length == 0)
            return false;

        Texture2D texture = new Texture2D(2, 2);
        bool is360 = false;
        if (texture.LoadImage(data))
            is360 = texture.width == 2 * texture.height;
        UnityEngine.Object.Destroy(texture);
        return is360;
    }

    #endregion
}
