using System;
using UnityEngine;

/// <summary>
/// Player settings kept in PlayerPrefs. Changing the blur setting tells the listeners at once.
/// </summary>
public class SettingsController : MonoSingleton<SettingsController>
{
    private const string ENABLEBLUR = "EnableBlur";

    public event Action<bool> onChangeBlurState;

    public static bool EnableBlur
    {
        get { return PlayerPrefs.GetInt(ENABLEBLUR, 1) == 1; }
        set
        {
            PlayerPrefs.SetInt(ENABLEBLUR, value ? 1 : 0);

            Action<bool> handler = MonoSingleton<SettingsController>.Instance.onChangeBlurState;
            if (handler != null)
            {
                handler(value);
            }
        }
    }
}
