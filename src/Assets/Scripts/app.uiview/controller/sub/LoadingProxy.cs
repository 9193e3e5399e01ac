/*
 * Lazily created singleton that supplies the loading settings (0.1 s delay, 10 s timeout, an empty
 * ignore list and null cares) and forwards show, timeout and hide to the LoadingView singleton.
 */
using UnityEngine;
using common;

public class LoadingProxy : ILoadingProxy {
    /// <summary>
    /// LoadingView compares commands against this string to choose the disconnected state.
    /// </summary>
    public const string DISCONNECT = "DISCONNECT";

    public float delay {
        get {			
            return 0.1f;
        }
    }

    public float timeout {
        get { return 10; }
    }

    public string[] ignores {
        get {
            return new string[] { };
        }
    }

    public string[] cares {
        get {
            return null;
        }
    }

    public void show(string cmd) {
        LoadingView.getInstance().show(cmd);
    }

    public void showTimeout(string cmd) {
        LoadingView.getInstance().showTimeout(cmd);
    }

    public void hide() {
        LoadingView.getInstance().hide();
    }

    private static LoadingProxy instance;

    public static LoadingProxy getInstance() {
        if (instance == null) {
            instance = new LoadingProxy();
        }
        return instance;
    }
}
