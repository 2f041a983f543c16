// Stand-in for the publishing SDK core (TabTale.Plugins.PSDK): app life-cycle events and the ready call.
using System;
using UnityEngine;

namespace TabTale.Plugins.PSDK
{
    public enum AppLifeCycleResumeState
    {
        ALCRS_RESUME, ALCRS_RESTART_APP
    }

    public class PsdkSingleton<T> where T : class, new()
    {
        static T instance;
        public static T Instance { get { return instance ?? (instance = new T()); } }
    }

    public class PsdkEventSystem : PsdkSingleton<PsdkEventSystem>
    {
        public event Action<AppLifeCycleResumeState> onResumeEvent;

        // Host hook: the app came back to the foreground (a plain resume or a restart).
        public void RaiseResumeEvent(AppLifeCycleResumeState state)
        {
            if (onResumeEvent != null) onResumeEvent(state);
        }
    }

    public class PSDKMgr : PsdkSingleton<PSDKMgr>
    {
        public bool IsAppReady { get; private set; }

        public void AppIsReady()
        {
            IsAppReady = true;
            Debug.Log("PSDK: app is ready");
        }
    }
}
