/*
 * Limits live trail decals by listing them in registration order and fading out the oldest once
 * maxTrailCount is exceeded.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class SprayTrailManager : MonoBehaviour
{
    [Header("Trail Settings")]
    [Tooltip("Kolik stop může být maximálně aktivních současně.")]
    public int maxTrailCount = 50;

    [Tooltip("Jak dlouho trvá vyblednutí nejstarších stop (v sekundách).")]
    public float fadeDuration = 1.5f;

    private readonly List<GameObject> activeTrails = new List<GameObject>();

    public void RegisterTrail(GameObject trail)
    {
        if (trail == null) return;

        activeTrails.Add(trail);

        // Pokud překročíme limit, nejstarší stopa se zničí (s vyblednutím)
        if (activeTrails.Count > maxTrailCount)
        {
            // With the default 50, the 51st registration removes the first decal, so the list
            // stays at 50 while the removed one fades outside it.
            GameObject oldest = activeTrails[0];
            activeTrails.RemoveAt(0);
            StartCoroutine(FadeAndDestroy(oldest));
        }
    }

    private IEnumerator FadeAndDestroy(GameObject trail)
    {
        if (trail == null) yield break;

        SpriteRenderer sr = trail.GetComponent<SpriteRenderer>();
        if (sr == null)
        {
            Destroy(trail);
            yield break;
        }

        Color startColor = sr.color;
        float timer = 0f;

        // A fadeDuration of zero or less skips the loop and destroys the decal at once.
        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            // The fade runs from alpha 1 toward 0 regardless of startColor's alpha; halfway
            // through fadeDuration it is 0.5.
            float alpha = timer / fadeDuration;
            Color c = startColor;
            c.a = Mathf.Lerp(1f, 0f, alpha);
            sr.color = c;
            yield return null;
        }

        Destroy(trail);
    }

    /// <summary>
    /// Volitelně: Okamžitě odstraní všechny nyní aktivní stopy.
    /// </summary>
    public void ClearAllTrails()
    {
        foreach (var trail in activeTrails)
        {
            if (trail != null)
                Destroy(trail);
        }
        activeTrails.Clear();
    }
}
