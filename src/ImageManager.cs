using UnityEngine;

/// <summary>
/// Display images
/// </summary>
public class ImageManager : MonoBehaviour
{
    public Texture DefaultTexture;

    public SpaceSphere SpaceSphere { get; set; }

    /// <summary>
    /// Id of next space when the current media was ended
    /// </summary>
    private int mOnEndedIdSpace;
    private float mCurrentTimer;
    private float mDuration;
    private Material mMainMat;

    // Start is called before the first frame update
    void Start()
    {
        mMainMat = GetComponent<MeshRenderer>().material;
    }

    void Update()
    {
        // While the preview is disabled the timer pauses rather than resets.
        if (!PreviewVR.Get.enabled) return;

        // A duration of zero or less never advances to another space; GoNextSpace uses -1 to stop
        // after one jump.
        if(mDuration > 0f)
        {
            // Next space when this media has ended
            mCurrentTimer += Time.deltaTime;
            if (mCurrentTimer >= mDuration)
            {
                GoNextSpace();
            }
        }
    }

    /// <summary>
    /// We need to reset things
    /// </summary>
    private void OnDisable()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Display image from the trigger/media
    /// </summary>
    /// <param name="media"></param>
    /// <param name="onEnded"></param>
    /// <param name="duration"></param>
    public void Display(DataSql.Media media, int onEnded, int duration)
    {
        gameObject.SetActive(true);

        // Display can run before Start when the object was inactive, so the material is fetched
        // here.
        if (mMainMat == null)
        {
            mMainMat = GetComponent<MeshRenderer>().material;
        }

        if(media.IdLibrary == 1)
        {
            DownloadManager.Get.LoadMat_Default(media.Url, mMainMat, true, null);
        }
        else
        {
            var file = new DownloadManager.File(media.Name, media.Url);
            DownloadManager.Get.LoadMat(file, mMainMat, true, null);
        }
        // Counted with Time.deltaTime, so in seconds: 5 moves on after about 5 seconds of enabled
        // frames.
        mDuration = duration;
        mCurrentTimer = 0f;
        mOnEndedIdSpace = onEnded;
    }

    /// <summary>
    /// Display default texture if the trigger doesn't have any image
    /// </summary>
    /// <param name="onEnded"></param>
    /// <param name="duration"></param>
    public void DisplayDefaultImage(int onEnded, int duration)
    {
        gameObject.SetActive(true);

        mMainMat = GetComponent<MeshRenderer>().material;
        mMainMat.mainTexture = DefaultTexture;
        mDuration = duration;
        mCurrentTimer = 0f;
        mOnEndedIdSpace = onEnded;
    }

    /// <summary>
    /// Go to the next space when this media has ended
    /// </summary>
    private void GoNextSpace()
    {
        mDuration = -1;	// Prevent the next space multiple time
                        // if the sphere is moving (waiting sphere)
        if (PreviewVR.Get.enabled)
        {
            // Zero or less means no linked space.
            if (mOnEndedIdSpace > 0)
            {
                SpaceSphere.Display(mOnEndedIdSpace, true);
            }
            else
            {
                SpaceSphere.ReturnToMainSphere();
            }
        }
    }
}
