/*
 * Unity component with two notification panels, one for the phone's main screen and one for
 * outside it, each with its own top-bar text. InitNotification records the app's runtime type and
 * hides both panels; ShowNotification sets the matching text, shows one panel and, unless
 * suppressed, asks the phone to pop up.
 */
using TMPro;
using UnityEngine;

namespace Reptile.Phone{
public class Notification : MonoBehaviour{
    /// <summary>
    /// Set only by InitNotification; GetAppType returns null before that call.
    /// </summary>
    private System.Type appType;

    [Header("Main Screen Properties")]
    [SerializeField] protected GameObject appNotificationPanel_Main;
    [SerializeField] protected TextMeshProUGUI topBarText_Main;
    [Space(10)]
    [Header("Outside Screen Properties")]

    [SerializeField] protected GameObject appNotificationPanel_Outside;
    [SerializeField] protected TextMeshProUGUI topBarText_Outside;

    public void InitNotification(App app){
        appType = app.GetType();
        appNotificationPanel_Main.SetActive(false);
        appNotificationPanel_Outside.SetActive(false);
    }

    public System.Type GetAppType(){
        return appType;
    }
    /// <summary>
    /// Only the panel for the chosen screen is activated; the other keeps its current state.
    /// </summary>
    public void ShowNotification(Phone phone, string topBarText, bool showOnMainScreen, bool notificationScreenIsAlreadyActive = false, bool dontPopupOrNotify = false){
        SetNotifyText(topBarText, showOnMainScreen);
        if(showOnMainScreen){
            appNotificationPanel_Main.SetActive(true);
        }else{
            appNotificationPanel_Outside.SetActive(true);
        }

        // When dontPopupOrNotify is true, the panel updates silently without calling phone.PopUp.
        if(!dontPopupOrNotify){
            phone.PopUp(showOnMainScreen, notificationScreenIsAlreadyActive);
        }
    }

    public void HideNotification(bool hideOnMainscreen){
        if(hideOnMainscreen){
            appNotificationPanel_Main.SetActive(false);
        }else{
            appNotificationPanel_Outside.SetActive(false);
        }
    }

    /// <summary>
    /// With the default false, the outside-screen text is written.
    /// </summary>
    public void SetNotifyText(string textToShow, bool isOnMainScreen = false){
        if(isOnMainScreen){
            topBarText_Main.text = textToShow;
        }else{
            topBarText_Outside.text = textToShow;
        }
    }
}
}
