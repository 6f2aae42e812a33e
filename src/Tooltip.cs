/*
 * Keeps a TextMeshPro tooltip at the mouse cursor every frame, sliding its pivot so it leans away
 * from the nearer screen side, and lets callers set its text.
 */
using TMPro;
using UnityEngine;

public class Tooltip : MonoBehaviour
{
    public TMP_Text Text;
    RectTransform mRectTransform;

    void Awake()
    {
        mRectTransform = GetComponent<RectTransform>();
    }

    void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {
        Vector2 pos = Input.mousePosition;
        // At x=480 on a 1920-wide screen this gives 0.25, so a quarter of the tooltip sits left of
        // the cursor; a pivot y of 0 puts the tooltip above it.
        float pivotX = pos.x / Screen.width;
        mRectTransform.pivot = new Vector2(pivotX, 0);
        transform.position = pos;
    }


    public void SetText(string content)
    {
        Text.text = content;
    }
}
