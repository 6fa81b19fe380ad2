using UnityEngine;

/// <summary>
/// An example class that loads the resources in Resources/PrideRix_Localization.xlsx.
/// </summary>
public class LocalizationIngestion : MonoBehaviour
{
    void Start()
    {
        IngestLocalization();
    }

    public void IngestLocalization()
    {
        // Load in resources folder Resources/PrideRix_Localization.xlsx
        var ingestedExcel = Resources.Load("PrideRix_Localization");

        // Resources.Load takes the path without its extension and returns null when no asset
        // matches.
        if (ingestedExcel != null)
        {
            // The cast yields null rather than throwing when the asset has another type.
            var text = ingestedExcel as TextAsset;
            if (text != null)
            {
                Debug.Log(text.ToString());
            }
            else
            {
                Debug.LogWarning("Not a text asset.");
            }
        }
        else
        {
            Debug.LogWarning("Please put PrideRix_Localization.xlsx in the Resources folder.");
        }
    }
}
