using UnityEngine;
using UnityEngine.UI;
using Localization;
using UnityEngine.Events;
using DataManager;

public class PopupUploadFile : PopupSpe
{
    
}
