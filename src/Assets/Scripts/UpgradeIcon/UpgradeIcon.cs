/*
 * Shows exactly one background for a 1-based power level, clamped to the last background; level 5
 * with 3 backgrounds shows the third.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeIcon : MonoBehaviour
{
    public GameObject[] Backgrounds;

    public Image Icon;

    public void SetBackground(int powerLevel)
    {
        // A level of 0 or below gives a negative index, which matches no background, so all are
        // hidden.
        int index = (powerLevel - 1);

        if (index >= Backgrounds.Length)
        {
            index = (Backgrounds.Length - 1);
        }

        for (int i = 0; i < Backgrounds.Length; ++i)
        {
            Backgrounds[i].SetActive(index == i);
        }
    }

    public void SetColor(Color color)
    {
        if (Icon != null)
        {
            Icon.color = color;
        }
    }
}
