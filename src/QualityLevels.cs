/*
 * Maps Unity's integer quality-level index to the Quality enum and back, with indices 0 to 4
 * following enum order and any other value falling back to Low. SetQualityLevel applies a level to
 * QualitySettings and stores the same index in preferences, so currentQualityLevel reports it
 * afterwards.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class QualityLevels : UnityEngine.Object
{

    public enum Quality
    {
        Low,
        Medium,
        High,
        Ultra,
        Custom,
    }

    public static Quality currentQualityLevel
    {
        get
        {
            // Indices outside 0 to 4 read as Low, so any extra project level cannot be told apart
            // from Low here.
            return IndexToQuality(QualitySettings.GetQualityLevel());
        }
    }
    
    public static void SetQualityLevel(Quality q)
    {
        QualitySettings.SetQualityLevel(QualityToIndex(q));
        // The same index is stored under this key, and Save is called right after the write.
        PlayerPrefsWrapping.PlayerPrefsWrapper.SetInt("LAKE_GRAPHICS_LEVEL_INDEX", QualityToIndex(q));
        PlayerPrefsWrapping.PlayerPrefsWrapper.Save();
    }

    static Quality IndexToQuality(int index)
    {
        Quality q = Quality.Low;
        // Example: index 3 gives Ultra, while index 7 or -1 hits the default branch and gives Low.
        switch (index)
        {
            case 0:
                q = Quality.Low;
                break;
            case 1:
                q = Quality.Medium;
                break;
            case 2:
                q = Quality.High;
                break;
            case 3:
                q = Quality.Ultra;
                break;
            case 4:
                q = Quality.Custom;
                break;
            default:
                q = Quality.Low;
                break;
        }

        return q;
    }

    public static int QualityToIndex(Quality q)
    {
        int i = 0;

        // The default branch is reached only by a cast value outside the enum, and it maps to 0.
        switch(q)
        {
            case Quality.Low:
                i = 0;
                break;
            case Quality.Medium:
                i = 1;
                break;
            case Quality.High:
                i = 2;
                break;
            case Quality.Ultra:
                i = 3;
                break;
            case Quality.Custom:
                i = 4;
                break;
            default:
                i = 0;
                break;
        }

        return i;
    }
}
