/*
 * Declares an empty UITree component and SpaceNode, a serializable record of a space id, the
 * spaces it leads to and the space used on end.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITree : MonoBehaviour
{
  

}

[System.Serializable]
public class SpaceNode
{
    public int IdSpace;
    public List<int> GoToSpace;
    public int OnEndedSpace;

    /// <summary>
    /// -1 marks "no space" for both IdSpace and OnEndedSpace.
    /// </summary>
    public SpaceNode() {

        IdSpace = -1;
        GoToSpace = new List<int>();
        OnEndedSpace = -1;
        
    }

    public SpaceNode(int idSpace, int onEnded) {

        IdSpace = idSpace;
        GoToSpace = new List<int>();
        OnEndedSpace = onEnded;
    }


}
