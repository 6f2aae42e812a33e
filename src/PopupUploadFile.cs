/*
 * Upload-file popup that keeps PopupSpe's behaviour unchanged and adds no members.
 */
using UnityEngine;
using UnityEngine.UI;
using Localization;
using UnityEngine.Events;
using static DataManager;

public class PopupUploadFile : PopupSpe
{
    
}
