/*
 * Shows prefix, remaining seconds and postfix, lowering the count once per real second using
 * unscaled time so a zero timeScale doesn't stop it. Setting seconds clears countdownComplete,
 * letting the same label count again.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class CountdownLabel : MonoBehaviour
{
    public Text label;
    public string prefix;
    public string postfix;
    int _seconds;

    public event Action OnCountdownComplete;
    public int seconds
    {
        get
        {
            return _seconds;
        }
        set
        {
            _seconds = value;
            countdownComplete = false;
        }
    }
    public bool countdownComplete {get; private set;}

    void Start()
    {
        SetLabel(seconds);
        
        StartCoroutine(this.StartCountdown());
    }

    IEnumerator StartCountdown()
    {
        while(true)
        {
            var elapsed = 0f;
            // Time beyond one second is dropped each tick, so the countdown runs slightly slow.
            while (elapsed < 1f)
            {
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
            
            if(seconds > 0)
            {
                seconds--;
                SetLabel(seconds);
            }
            
            // Fires once on reaching zero (again only after seconds is set), and countdownComplete
            // is only set when a subscriber exists.
            if(seconds <= 0 && !countdownComplete && OnCountdownComplete != null)
            {
                OnCountdownComplete();
                countdownComplete = true;
            }
        }
    }

    void SetLabel(int value)
    {
        // A negative count is clamped to zero before display.
        if(seconds < 0)
        {
            seconds = 0;
        }
        label.text = prefix + seconds + postfix;
    }
}
