/*
 * Shows and hides its object through the alpha of the CanvasGroup on it, at once or over
 * fadeDuration seconds.
 */
using System.Collections;
using UnityEngine;

public class FadeScript : MonoBehaviour
{
    [SerializeField] private float fadeDuration = 1f;

    public void Show()
    {
        GetComponent<CanvasGroup>().alpha = 1;
    }

    public void Hide()
    {
        GetComponent<CanvasGroup>().alpha = 0;
    }

    public IEnumerator SlowlyShow()
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        while (canvasGroup.alpha < 1)
        {
            canvasGroup.alpha += Time.deltaTime / fadeDuration;
            yield return null;
        }
    }

    public IEnumerator SlowlyHide()
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        while (canvasGroup.alpha > 0)
        {
            canvasGroup.alpha -= Time.deltaTime / fadeDuration;
            yield return null;
        }
    }
}
