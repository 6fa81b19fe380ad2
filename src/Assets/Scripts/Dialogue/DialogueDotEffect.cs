/*
 * Cycles a row of dot images while the object is enabled. After 0.6 s all dots hide, then they
 * reappear one by one every 0.4 s, and the loop repeats; with 3 dots one cycle lasts 0.6 + 3 × 0.4
 * = 1.8 s. ResetLoop shows every dot and restarts the cycle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DialogueDotEffect : MonoBehaviour
{
    [SerializeField]
    private Image[] _DotImages = {};

    private void OnEnable()
    {
        StartCoroutine(Loop());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    public void ResetLoop()
    {
        for (int i = 0; i < _DotImages.Length; ++i)
        {
            _DotImages[i].gameObject.SetActive(true);
        }

        StopAllCoroutines();
        // Unity cannot start a coroutine on an inactive object; OnEnable starts the loop once the
        // object becomes active.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(Loop());
        }
    }

    private IEnumerator Loop()
    {
        while(true)
        {
            yield return new WaitForSeconds(0.6f);

            for (int i = 0; i < _DotImages.Length; ++i)
            {
                _DotImages[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < _DotImages.Length; ++i)
            {
                yield return new WaitForSeconds(0.4f);

                _DotImages[i].gameObject.SetActive(true);
            }
        }
    }
}
