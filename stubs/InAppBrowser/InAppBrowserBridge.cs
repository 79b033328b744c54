// Stand-in for the in-app browser plugin (not the real plugin): the object that passes what a page sends on to listeners.
using System;
using UnityEngine;
using UnityEngine.Events;

public class InAppBrowserBridge : MonoBehaviour
{
    [Serializable]
    public class BrowserJSCallback : UnityEvent<string>
    {
    }

    public BrowserJSCallback onJSCallback = new BrowserJSCallback();

    /// <summary>Reached by SendMessage, as the page's side of the plugin sends a message.</summary>
    public void OnJSCallback(string message)
    {
        onJSCallback.Invoke(message);
    }
}
