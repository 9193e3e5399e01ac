/*
 * Runs panel open and close effects one at a time. Each request gets a fresh handler chosen by
 * effect type and filled with the option, the delegate and the operation. If no handler is current
 * it starts at once; otherwise it waits in a first-in, first-out list. A handler calls next when
 * its tween ends, and the following one starts 0.1 seconds later; a queued close is skipped when
 * its panel is gone or inactive. While a handler is current LayerManager.enable is false, and the
 * query methods report whether a prefab is opening or closing.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelEffectUtil
{
    /// <summary>
    /// Created lazily by getInstance; every handler's completion callback reaches the same instance
    /// through it.
    /// </summary>
    private static PanelEffectUtil instance;
    /// <summary>
    /// Waiting handlers in arrival order; index 0 is started next.
    /// </summary>
    private List<IPanelEffectHandler> handlers = new List<IPanelEffectHandler>();
    private IPanelEffectHandler _currentHandler;

    public static PanelEffectUtil getInstance() {
        if (instance == null) {
            instance = new PanelEffectUtil();
        }
        return instance;
    }

    /// <summary>
    /// LayerManager.enable flips only on the change from idle to busy and from busy to idle; when
    /// delayToNext swaps one handler for another it stays false.
    /// </summary>
    private IPanelEffectHandler currentHandler {
        get {
            return _currentHandler;
        }
        set {
            if (_currentHandler == null && value != null) {
                LayerManager.getInstance().enable = false;
            } else if (_currentHandler != null && value == null) {
                LayerManager.getInstance().enable = true;
            }
            _currentHandler = value;
        }
    }

    public void handlerPanelOpenEffect(ResourceLoadOption option, PanelDisplayExcutor displayExcutor) {

        // An open for a prefab that is already opening, or queued to open, is dropped; closes have
        // no such check.
        if (isEffectPanelOpenning(option.prefab, true)) {
            return;
        }

        IPanelEffectHandler handler = getHandler(option.openEffect);
        handler.displayExcutor = displayExcutor;
        handler.effectOperation = PanelEffectOperation.open;
        handler.option = option;
        excuteOpenHandler(handler);

    }

    /// <summary>
    /// While an effect runs, the new handler is queued rather than started, so only the current
    /// handler's tween is begun from here.
    /// </summary>
    private void excuteOpenHandler(IPanelEffectHandler handler) {
        if (currentHandler != null) {
            handlers.Add(handler);
        } else {
            currentHandler = handler;
            currentHandler.open();
        }
    }

    public void handlerPanelCloseEffect(ResourceLoadOption option, PanelDisplayExcutor displayExcutor) {
        IPanelEffectHandler handler = getHandler(option.closeEffect);
        handler.option = option;
        handler.displayExcutor = displayExcutor;
        handler.effectOperation = PanelEffectOperation.close;
        excuteCloseHandler(handler);
    }

    private void excuteCloseHandler(IPanelEffectHandler handler) {
        
        if (currentHandler != null) {
            handlers.Add(handler);
        } else {
            currentHandler = handler; 
            currentHandler.close();
        }
    }

    /// <summary>
    /// Returns a new instance on each call, so queued handlers share no state; a type not listed
    /// here returns null.
    /// </summary>
    private IPanelEffectHandler getHandler(PanelEffectType effectType) {	
        IPanelEffectHandler handler = null;
        switch (effectType) {
            case PanelEffectType.alphaFadeOut:
                handler = new PanelEffectFadeHandler();
                break;
            case PanelEffectType.alphaFadeIn:
                handler = new PanelEffectFadeHandler();
                break;
            case PanelEffectType.scaleUp:
                handler = new PanelEffectScaleHandler();
                break;
            case PanelEffectType.scaleDown:
                handler = new PanelEffectScaleHandler();
                break;
            case PanelEffectType.blackFadeInOut:
                handler = new PanelEffectBlackFadeInOutHandler();
                break;
            case PanelEffectType.blurScale:
                handler = new PanelEffectBlurHandler();
                break;
            case PanelEffectType.movebottom:
                handler = new PanelEffectMoveHandler();
                break;
            case PanelEffectType.movetop:
                handler = new PanelEffectMoveHandler();
                break;
            case PanelEffectType.moveright:
                handler = new PanelEffectMoveHandler();
                break;
            case PanelEffectType.moveleft:
                handler = new PanelEffectMoveHandler();
                break;
            case PanelEffectType.slideleft:
                handler = new PanelEffectSlideHandler();
                break;
            case PanelEffectType.slidetop:
                handler = new PanelEffectSlideHandler();
                break;
            case PanelEffectType.slidebottom:
                handler = new PanelEffectSlideHandler();
                break;
            case PanelEffectType.slideright:
                handler = new PanelEffectSlideHandler();
                break;
        }
        return handler;
    }

    public void next() {
        // currentHandler stays set during the delay, so requests that arrive meanwhile are queued
        // and LayerManager stays disabled.
        if (handlers.Count > 0) {
            //延迟执行效果， 防止不同动效同时执行导致动画错乱问题
            common.TimerUtils.getInstance().setCountdown(0.1f, new common.CountdownOverHandler(delayToNext), null, 1f, 1);
        } else {
            // Setting null here re-enables LayerManager through the setter.
            currentHandler = null;
        }
    }

    private void delayToNext() {

        if (handlers.Count > 0) {
            currentHandler = handlers[0];
            handlers.RemoveAt(0);
            if (currentHandler.effectOperation == PanelEffectOperation.open) {
                currentHandler.open();
            } else {
                GameObject go = currentHandler.option.gameObject;
                // A queued close whose panel was destroyed or deactivated is dropped without
                // running its delegate, and next() then either schedules the following handler
                // after another 0.1 seconds or goes idle.
                if (go == null || !go.activeSelf) {
                    currentHandler.displayExcutor = null;
                    currentHandler.option = null;
                    next();
                    return;
                }
                currentHandler.close();
            }
        } else {
            currentHandler = null;
        }
    }

    /// <summary>
    /// Drops every queued open for the prefab but leaves the current handler alone. Decrementing i
    /// and length after RemoveAt keeps the scan on the element that moved into slot i.
    /// </summary>
    public void removeOpenHandler(string prefabName) {
        if (handlers.Count > 0) {
            int i = 0;
            for (int length = handlers.Count; i < length; i++) {
                IPanelEffectHandler handler = handlers[i];
                if (handler.option.prefab == prefabName && handler.effectOperation == PanelEffectOperation.open) {
                    handlers.RemoveAt(i);
                    i--;
                    length--;
                }
            }
        }
    }

    /// <summary>
    /// Only the current handler is checked, so a queued close returns false.
    /// </summary>
    public bool isEffectPanelClosing(string prefabName) {
        if (currentHandler != null && currentHandler.option != null && currentHandler.option.prefab == prefabName &&
            currentHandler.effectOperation == PanelEffectOperation.close) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// When the current handler is for this prefab, its operation decides the answer and the queue
    /// is not scanned. If the prefab is closing now and an open is queued, the result is false even
    /// with includeWaiting.
    /// </summary>
    public bool isEffectPanelOpenning(string prefabName, bool includeWaiting = false) {
        if (currentHandler != null && currentHandler.option != null && currentHandler.option.prefab == prefabName) {
            return currentHandler.effectOperation == PanelEffectOperation.open;
        } else if (includeWaiting && handlers.Count > 0) {
            int i = 0;
            for (int length = handlers.Count; i < length; i++) {
                IPanelEffectHandler handler = handlers[i];
                if (handler.option.prefab == prefabName && handler.effectOperation == PanelEffectOperation.open) {
                    return true;
                }
            }
        }
        return false;
    }

}
