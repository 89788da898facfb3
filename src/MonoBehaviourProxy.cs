using System;
using UnityEngine;

/// <summary>
/// Scene-wide MonoBehaviour that lets plain classes run coroutines and hook the frame loop
/// (Update, LateUpdate) and the return of the application to the foreground.
/// Created on first use when the scene does not hold one.
/// </summary>
public class MonoBehaviourProxy : MonoBehaviour
{
    private static MonoBehaviourProxy instance;

    public event Action UpdateEvent;

    public event Action LateUpdateEvent;

    public event Action ApplicationResumeEvent;

    public static MonoBehaviourProxy Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<MonoBehaviourProxy>();

                if (instance == null)
                {
                    GameObject proxyObject = new GameObject("MonoBehaviourProxy");
                    DontDestroyOnLoad(proxyObject);
                    instance = proxyObject.AddComponent<MonoBehaviourProxy>();
                }
            }

            return instance;
        }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private void Update()
    {
        if (UpdateEvent != null)
        {
            UpdateEvent();
        }
    }

    private void LateUpdate()
    {
        if (LateUpdateEvent != null)
        {
            LateUpdateEvent();
        }
    }

    private void OnApplicationPause(bool paused)
    {
        if (!paused && ApplicationResumeEvent != null)
        {
            ApplicationResumeEvent();
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
