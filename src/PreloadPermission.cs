/*
 * Asks for Android read-external-storage permission through up to three native alerts before the
 * "_Start" scene loads additively. If access is already granted, or the "NEVER_ASK_PERMISSIONS"
 * pref is 1, the scene loads at once. Otherwise each alert's OK handler asks for permission. A
 * grant loads the scene, a first denial shows a second explanation and asks again, and a second
 * denial shows a final alert whose OK loads the scene anyway. Texts are Russian when the system
 * language is Russian, English otherwise.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PreloadPermission : MonoBehaviour
{
    public string MessageTitle
    {
        get
        {
            return IsRussian ? @"Внимание!" : "Permission request";
        }
    }

    public string MessageText1
    {
        get
        {
            if (IsRussian)
            {
                return @"Дайте, пожалуйста, разрешение на доступ к внешней памяти, чтобы игра могла считывать данные из файла дополнений";
            }
            else
            {
                return "You are going to get a permission request to access device storage. This way will be able to save data locally.";
            }
        }
    }

    public string MessageText2
    {
        get
        {
            if (IsRussian)
            {
                return @"Если вы не разрешите доступ к внешней памяти, на некоторых устройствах игра не сможет запуститься";
            }
            else
            {
                return "The game cannot store data to your device without access permission.";
            }
        }
    }

    public string MessageText3
    {
        get
        {
            if (IsRussian)
            {
                return @"Если возникнут проблемы с запуском игры, дайте, пожалуйста, доступ к внешней памяти в настройках приложения";
            }
            else
            {
                return "The game cannot operate fully without access permission. You can allow access to the device storage in the application settings";
            }
        }
    }

    public string Ok
    {
        get
        {
            return "Ok";
        }
    }

    private bool IsRussian
    {
        get
        {
            return Application.systemLanguage == SystemLanguage.Russian;
        }
    }


    public void Awake()
    {
        if (!UniAndroidPermission.IsPermitted(AndroidPermission.READ_EXTERNAL_STORAGE) && PlayerPrefs.GetInt("NEVER_ASK_PERMISSIONS", 0) != 1)
        {
            var androidAlert = AndroidAlertMain.Instance;
            androidAlert.OkButtonPressed += OnOkButtonPressed1;
            androidAlert.ShowAlertOk(MessageTitle, MessageText1, Ok);
        }
        else
        {
            LoadStartScene();
        }
    }

    private void LoadStartScene()
    {
        SceneManager.LoadScene("_Start", LoadSceneMode.Additive);
    }

    void OnOkButtonPressed1()
    {
        // Detached before requesting, so later alerts that reuse the shared instance do not fire
        // this step again.
        AndroidAlertMain.Instance.OkButtonPressed -= OnOkButtonPressed1;
        UniAndroidPermission.RequestPremission(AndroidPermission.READ_EXTERNAL_STORAGE, LoadStartScene, OnDenied1);
    }

    private void OnDenied1(bool always)
    {
        // When the denial callback passes true, the second request is skipped and the final path
        // starts at once.
        if (always)
        {
            OnDenied2(true);
        }
        else
        {
            var androidAlert = AndroidAlertMain.Instance;
            androidAlert.OkButtonPressed += OnOkButtonPressed2;
            androidAlert.ShowAlertOk(MessageTitle, MessageText2, Ok);
        }
    }

    void OnOkButtonPressed2()
    {
        AndroidAlertMain.Instance.OkButtonPressed -= OnOkButtonPressed2;
        UniAndroidPermission.RequestPremission(AndroidPermission.READ_EXTERNAL_STORAGE, LoadStartScene, OnDenied2);
    }

    private void OnDenied2(bool always)
    {
        if (always)
        {
            // Saved, so later launches skip the prompts and load straight away.
            PlayerPrefs.SetInt("NEVER_ASK_PERMISSIONS", 1);
            PlayerPrefs.Save();
        }
        var androidAlert = AndroidAlertMain.Instance;
        androidAlert.OkButtonPressed += OnOkButtonPressed3;
        androidAlert.ShowAlertOk(MessageTitle, MessageText3, Ok);
    }

    void OnOkButtonPressed3()
    {
        // Loads the scene even though access was denied.
        LoadStartScene();
    }

}
