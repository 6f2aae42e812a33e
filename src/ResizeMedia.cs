/*
 * Provides a scene-wide singleton that shrinks JPG and PNG images above a maximum resolution and
 * checks videos against size-per-second and resolution limits. The path-based image call reads the
 * file and returns non-images unchanged. It also skips resizing when the role check disallows it;
 * otherwise the bytes are decoded, scaled to fit ImageResolutionMax with the aspect ratio kept,
 * and re-encoded in the same format. Video checks load the file into a temporary VideoPlayer,
 * report through a callback once preparation finishes or fails, and then destroy the temporary
 * objects.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Events;

public class ResizeMedia : MonoBehaviour
{
    /// <summary>
    /// Limit in megabytes per minute of video, turned into bytes per second below.
    /// </summary>
    public int VideoSizeMax;
    public Vector2Int ImageResolutionMax;
    public Vector2Int VideoResolutionMax;

    private static ResizeMedia mInstance;
    /// <summary>
    /// For example, VideoSizeMax 120 gives 120 / 60 * 1,000,000 = 2,000,000 bytes per second.
    /// </summary>
    private float mVideoBytesPerSecondsMax { get { return VideoSizeMax / 60f * 1000000f; } }
    public static ResizeMedia Get
    {
        get
        {
            if (mInstance == null)
            {
                Debug.LogError("ResizeMedia not initializated");
            }

            return mInstance;
        }
    }

    /// <summary>
    /// Keeps the first instance and destroys later duplicates. Only a root object is kept across
    /// scene loads, because DontDestroyOnLoad applies to root objects.
    /// </summary>
    private void Awake()
    {
        if (mInstance != null && mInstance != this)
        {
            GameObject.Destroy(gameObject);
            return;
        }
        if (mInstance == null)
        {
            mInstance = this;
        }

        if (transform.parent == null)
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    public byte[] ConvertAndResize(byte[] data, string ext)
    {
        // LoadImage resizes this 0x0 texture to the decoded image's dimensions.
        Texture2D temp = new Texture2D(0, 0);
        temp.LoadImage(data);
        if (IsNeedResize(temp))
        {
            Vector2Int newRes = GetTargetResolution(temp);
            Texture2D resize = ScaleTexture(temp, newRes.x, newRes.y);
            // EncodeTexture returns null for any extension other than .jpg or .png, so the
            // returned data is null in that case.
            data = EncodeTexture(ext, resize);
            Destroy(resize);
            Destroy(temp);
            return data;
        }

        Destroy(temp);
        return data;

    }

    public byte[] ConvertAndResize(string path)
    {
        byte[] data = System.IO.File.ReadAllBytes(path);
        // Empty unless the extension is .jpg or .png, so other files, including .jpeg, are
        // returned as read.
        string ext = IsTexture(path);

        if (string.IsNullOrEmpty(ext))
        {
            return data;
        }

        // Resizing also depends on the current role; without that permission the original bytes
        // are returned.
        if (!RolesManager.Get.CanAutoResize())
        {
            return data;
        }

        return ConvertAndResize(data, ext);
    }

    /// <summary>
    /// Calls back with (valid, is 2:1 wide); the check runs only after Prepare completes, and a
    /// video that fails to prepare is not valid.
    /// </summary>
    public void IsCorrectVideo(string path, UnityAction<bool, bool> callback)
    {
        System.IO.FileInfo fi = new System.IO.FileInfo(path);

        GameObject tempVideo = new GameObject("Tmp video for " + path);
        VideoPlayer player = tempVideo.AddComponent<VideoPlayer>();
        player.renderMode = VideoRenderMode.RenderTexture;
        // A 1x1 render target is enough: it lets the player prepare and expose the video's texture
        // size without rendering at full size.
        player.targetTexture = new RenderTexture(1, 1, 0);
        player.source = VideoSource.Url;
        player.url = path;

        player.prepareCompleted += (VideoPlayer source) =>
        {
            // Average bytes per second is the file length divided by the duration in seconds. For
            // example, 30,000,000 bytes over 10 s gives 3,000,000, which fails a 2,000,000 limit.
            if (fi.Length / source.length > mVideoBytesPerSecondsMax)
            {
                callback(false, false);
            }
            else if (source.texture.width > VideoResolutionMax.x || source.texture.height > VideoResolutionMax.y)
            {
                callback(false, false);
                
            }
            else
            {
                // The second value is true only for an exact 2:1 frame, such as 4096x2048.
                callback(true, source.texture.height * 2 == source.texture.width);
            }
            // Both exit paths destroy the render texture and the temporary object after calling
            // back.
            Destroy(source.targetTexture);
            Destroy(tempVideo);
        };
        player.errorReceived += (VideoPlayer source, string message) =>
        {
            callback(false, false);
            Destroy(source.targetTexture);
            Destroy(tempVideo);
        };

        player.Prepare();

    }

    private byte[] EncodeTexture(string ext, Texture2D texture)
    {
        ext = ext.ToLower();
        if (ext == ".jpg")
        {
            return texture.EncodeToJPG();
        }

        if (ext == ".png")
        {
            return texture.EncodeToPNG();
        }
        return null;
    }

    /// <summary>
    /// Divides both sides by the larger of the width and height overshoot ratios, so the result
    /// fits both limits and keeps the aspect ratio. A side that is within its limit contributes a
    /// ratio of 0.
    /// </summary>
    private Vector2Int GetTargetResolution(Texture2D texture)
    {
        Vector2Int targetRes = new Vector2Int();
        float AttributionLargeur = 0;
        float AttributionHauteur = 0;

        if (texture.width > ImageResolutionMax.x)
        {
            AttributionLargeur = (float)texture.width / ImageResolutionMax.x;
            // 1000 / 512.0f 
        }
        if (texture.height > ImageResolutionMax.y)
        {
            AttributionHauteur = (float)texture.height / ImageResolutionMax.y;
            // 650 / 256.0f
        }
        //est-ce que la largeur demande une trop grande attribution
        if (AttributionLargeur > AttributionHauteur)
        {
            targetRes.x = Mathf.RoundToInt(texture.width / AttributionLargeur);
            targetRes.y = Mathf.RoundToInt(texture.height / AttributionLargeur);
            // 1000/1.9531 ,650 / 1.9531
            // 512             332,85
        }
        else
        {
            targetRes.x = Mathf.RoundToInt(texture.width / AttributionHauteur);
            targetRes.y = Mathf.RoundToInt(texture.height / AttributionHauteur);
            //1000 / 2.5403 ,650 / 2.5403
            //393,95       256
        }

        return targetRes;
    }

    private bool IsNeedResize(Texture2D texture)
    {
        if (texture.width > ImageResolutionMax.x || texture.height > ImageResolutionMax.y)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the target-size texture by bilinear sampling. incX simplifies to 1/targetWidth, so
    /// pixel px reads source column px % targetWidth and row px / targetWidth, each scaled into the
    /// 0..1 range.
    /// </summary>
    private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
        Color[] rpixels = result.GetPixels(0);
        float incX = (1.0f / source.width) * ((float)source.width / targetWidth);
        float incY = (1.0f / source.height) * ((float)source.height / targetHeight);
        for (int px = 0; px < rpixels.Length; px++)
        {
            // Integer division already gives the row, so Floor has no further effect.
            rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth), incY * Mathf.Floor(px / targetWidth));
        }
        result.SetPixels(rpixels, 0);
        // Apply uploads the new pixels and regenerates the mipmaps requested in the constructor.
        result.Apply();
        return result;
    }

    private string IsTexture(string path)
    {
        string ext = System.IO.Path.GetExtension(path);
        ext = ext.ToLower();
        if (ext == ".jpg" || ext == ".png")
        {
            return ext;
        }
        return "";
    }
}
