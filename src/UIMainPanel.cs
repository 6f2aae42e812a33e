using UnityEngine;

public class UIMainPanel : UIPanel
{
	// Start is called before the first frame update
	void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Button handlers forward to the shared UIManager rather than opening panels directly.
    /// </summary>
    public void ShowListSpace()
    {
        UIManager.ShowListSpace();
    }

    public void ShowMedias()
    {
        UIManager.ShowMedias();
    }
}
