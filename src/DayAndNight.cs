/*
 * Cross-fades paired day and night objects in a loop. Days are shown and nights hidden at start,
 * then every 5 seconds the fades switch direction. Pairs match by index, so Nights needs at least
 * as many entries as Days.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DayAndNight : MonoBehaviour
{
    public List<FadeScript> Nights;
    public List<FadeScript> Days;

    private void Start()
    {
        for (int i = 0; i < Days.Count; i++)
        {
            Days[i].Show();
            Nights[i].Hide();
        }
        StartCoroutine(GeceGunduzDegisimi());
    }

    private IEnumerator GeceGunduzDegisimi()
    {
        yield return new WaitForSeconds(5);
        for (int i = 0; i < Days.Count; i++)
        {
            StartCoroutine(Nights[i].SlowlyShow());
            StartCoroutine(Days[i].SlowlyHide());
        }
        yield return new WaitForSeconds(5);
        for (int i = 0; i < Days.Count; i++)
        {
            StartCoroutine(Days[i].SlowlyShow());
            StartCoroutine(Nights[i].SlowlyHide());
        }
        // Starts a new run of itself to repeat the cycle.
        StartCoroutine(GeceGunduzDegisimi());
    }
}
