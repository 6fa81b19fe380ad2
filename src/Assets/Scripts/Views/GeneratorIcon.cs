/*
 * Tints only ColoredImage; SetColor leaves MainImage's color unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class GeneratorIcon : MonoBehaviour
{

    #region Variables

    [SerializeField] Image MainImage;

    [SerializeField] Image ColoredImage;

    #endregion

    #region Methods

    public void SetColor(Color color)
    {
        ColoredImage.color = color;
    }

    #endregion

}
