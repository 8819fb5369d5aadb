/*
 * Runs a twinkle loop on child toggle buttons named "Shine". Each one is set to "Dim", waits a
 * random 0 to 1 second, then shines. When its shine transition ends it dims 0.2 seconds later, and
 * when the dim ends it shines again after another random wait. Transition-end delegates on
 * transition lists 0 and 1 drive the cycle; disabling removes them and enabling starts it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
public class HoneyComb : MonoBehaviour
{
    void ShineTheCombs()
    {
        // Stopping coroutines and removing the delegates first means repeated enables do not stack
        // waits or duplicate end delegates.
        StopAllCoroutines();
        OnDisable();
        UIStateToggleBtn[] combs = GetComponentsInChildren<UIStateToggleBtn>();
        for (int i = 0; i < combs.Length; i++)
        {
            if (combs[i].name.Equals("Shine"))
            {
                combs[i].GetTransitions(0).list[0].RemoveTransitionEndDelegate(ShineFinished);
                combs[i].GetTransitions(1).list[0].RemoveTransitionEndDelegate(DimFinished);
                combs[i].SetToggleState("Dim", true);
                StartCoroutine(FirstLight(combs[i]));
            }
        }
    }

    /// <summary>
    /// Delegates are added only after the random delay, so each comb joins the cycle at its own
    /// moment. A comb stays dormant if the object went inactive during the wait.
    /// </summary>
    IEnumerator FirstLight(UIStateToggleBtn item)
    {
        float wait = Random.Range(0f, 1f);
        float time = 0;
        while (time < wait)
        {
            time += Time.deltaTime;
            yield return null;
        }
        if (gameObject.activeInHierarchy)
        {
            item.GetTransitions(0).list[0].AddTransitionEndDelegate(ShineFinished);
            item.GetTransitions(1).list[0].AddTransitionEndDelegate(DimFinished);
            item.SetToggleState("Shine");
        }
    }
   
    IEnumerator Dim(UIStateToggleBtn item)
    {
        if (item.name.Equals("Shine"))
        {
            float wait = 0.2f;
            float time = 0;
            while (time < wait)
            {
                time += Time.deltaTime;
                yield return null;
            }
            if (gameObject.activeInHierarchy)
            {
                item.SetToggleState("Dim");
            }
        }
    }
    IEnumerator WaitAndShine(UIStateToggleBtn item)
    {
        if (item.name.Equals("Shine"))
        {
            float wait = Random.Range(0f, 1f);
            float time = 0;
            while (time < wait)
            {
                time += Time.deltaTime;
                yield return null;
            }
            if (gameObject.activeInHierarchy)
            {
                
                item.SetToggleState("Shine");
            }
        }
    }
  
   

    void ShineFinished(EZTransition transition)
    {
        if (gameObject.activeInHierarchy)
        {
            // The toggle is found from the finished transition's subject, so one pair of handlers
            // serves every comb.
            StartCoroutine(Dim(transition.MainSubject.GetComponentInChildren<UIStateToggleBtn>()));
        }
    }
    void DimFinished(EZTransition transition)
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(WaitAndShine(transition.MainSubject.GetComponentInChildren<UIStateToggleBtn>()));
        }
    }
    void OnDisable()
    {
        // Delegates are removed from every child toggle, not only those named "Shine".
        UIStateToggleBtn[] combs = GetComponentsInChildren<UIStateToggleBtn>();
        for (int i = 0; i < combs.Length; i++)
        {
            combs[i].GetTransitions(0).list[0].RemoveTransitionEndDelegate(ShineFinished);
            combs[i].GetTransitions(1).list[0].RemoveTransitionEndDelegate(DimFinished);
        }
    }
    void OnEnable()
    {
        ShineTheCombs();
    }
}
