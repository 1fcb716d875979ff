/*
 * Relays the driver panel's controls to the rest of the game. Levers, switches, buttons, camera
 * controls, turntables and notifications each call an instance raiser, which passes its argument
 * unchanged to every method attached to the matching static event. Nothing is stored here, so a
 * raise reaches only the subscribers attached at that moment, and a listener that attaches later
 * never sees an earlier value. Lever and value events are separate raisers that never call each
 * other, so a component that must update both the panel and the train raises each one itself.
 */
using Jalnovio;
using UnityEngine;

/// <summary>
/// HUD events, in the pattern of GameEvents: static events with instance raisers, so every
/// subscriber must remove itself. A raiser with no subscribers does nothing.
/// </summary>
public class HUDEvents : Singleton<HUDEvents>
{
    /// <summary>
    /// ValueChange events carry the value the train uses, LeverMove events the lever position
    /// shown on the panel.
    /// </summary>
    public delegate void ThrottleValueChangeAction(float value);
    /// <summary>
    /// Subscribers attach with += on the class itself and need no instance, while raising goes
    /// through an instance. The attached methods run one after another, in the order they were
    /// added, before the raiser returns.
    /// </summary>
    public static event ThrottleValueChangeAction OnThrottleValueChange;

    /// <summary>
    /// ThrottleLeverMove does not call ThrottleValueChange, or the reverse. Code that moves the
    /// lever and also changes the train's value must raise both events.
    /// </summary>
    public delegate void ThrottleLeverMoveAction(float value);
    public static event ThrottleLeverMoveAction OnThrottleLeverMove;

    public delegate void BrakeServiceValueChangeAction(float value);
    public static event BrakeServiceValueChangeAction OnBrakeServiceValueChange;

    public delegate void BrakeServiceLeverMoveAction(float value);
    public static event BrakeServiceLeverMoveAction OnBrakeServiceLeverMove;

    public delegate void BrakeDynamicValueChangeAction(float value);
    public static event BrakeDynamicValueChangeAction OnBrakeDynamicValueChange;

    public delegate void BrakeDynamicLeverMoveAction(float value);
    public static event BrakeDynamicLeverMoveAction OnBrakeDynamicLeverMove;

    /// <summary>
    /// BrakeLocoLeverMove, CompoundBrakeLeverMove and CameraUnderTunnel have listeners but no
    /// raiser in src; WipersSwitch is raised by the host's wipers button.
    /// </summary>
    public delegate void BrakeLocoLeverMoveAction(float value);
    public static event BrakeLocoLeverMoveAction OnBrakeLocoLeverMove;

    public delegate void CompoundBrakeLeverMoveAction(float value);
    public static event CompoundBrakeLeverMoveAction OnCompoundBrakeLeverMove;

    /// <summary>
    /// The value is passed on untouched, with no range check, so a listener must handle zero or
    /// negative values itself.
    /// </summary>
    public delegate void TimeScaleChangedAction(float value);
    public static event TimeScaleChangedAction OnTimeScaleChanged;

    /// <summary>
    /// This class keeps no copy of isOn. A listener that needs the current reverser state must
    /// record it from these events.
    /// </summary>
    public delegate void ReverseSwitchClickAction(bool isOn);
    public static event ReverseSwitchClickAction OnReverseSwitchClick;

    public delegate void SpeedButtonClickAction();
    public static event SpeedButtonClickAction OnSpeedButtonClick;

    /// <summary>
    /// Play and stop are separate events, and nothing pairs them. A stop with no play before it
    /// still reaches every listener.
    /// </summary>
    public delegate void HornPlaySoundAction();
    public static event HornPlaySoundAction OnHornPlaySound;

    public delegate void HornStopSoundAction();
    public static event HornStopSoundAction OnHornStopSound;

    /// <summary>
    /// The switch events carry no argument, only a request. The StateChanged events carry the
    /// resulting on/off state, so a listener that needs the state should follow
    /// OnLightsStateChanged.
    /// </summary>
    public delegate void LightsSwitchAction();
    public static event LightsSwitchAction OnLightsSwitch;

    public delegate void LightsStateChangedAction(bool on);
    public static event LightsStateChangedAction OnLightsStateChanged;

    public delegate void WipersSwitchAction();
    public static event WipersSwitchAction OnWipersSwitch;

    public delegate void WipersStateChangedAction(bool on);
    public static event WipersStateChangedAction OnWipersStateChanged;

    /// <summary>
    /// The raisers are spelled HideUIControllPanel/ShowUIControllPanel, the events with a small c.
    /// </summary>
    public delegate void HideUIcontrollPanelAction();
    /// <summary>
    /// Nothing here tracks whether the panel is hidden, so repeated hides or shows each reach every
    /// listener.
    /// </summary>
    public static event HideUIcontrollPanelAction OnHideUIcontrollPanel;

    public delegate void ShowUIcontrollPanelAction();
    public static event ShowUIcontrollPanelAction OnShowUIcontrollPanel;

    public delegate void CameraMoveAction(CamMoveType type);
    public static event CameraMoveAction OnCameraMove;

    public delegate void CameraChangeModeAction(bool value);
    public static event CameraChangeModeAction OnCameraChangeMode;

    /// <summary>
    /// OnCameraChangeMode carries a bool, while this event carries a CamSwitch.CamMode value. The
    /// two are raised separately.
    /// </summary>
    public delegate void CameraChangedModeAction(CamSwitch.CamMode camMode);
    public static event CameraChangedModeAction OnCameraChangedMode;

    public delegate void CameraUnderTunnelAction(bool value);
    public static event CameraUnderTunnelAction OnCameraUnderTunnel;

    /// <summary>
    /// Garage and dealer panels switch to their camera with true and back with false; the camera
    /// may be left out.
    /// </summary>
    public delegate void CameraGarageDealerAction(bool enable, Camera camera);
    public static event CameraGarageDealerAction OnCameraGarageDealer;

    /// <summary>
    /// All three turntable events pass the PoorTurntable instance concerned, so a listener can tell
    /// turntables apart by reference.
    /// </summary>
    public delegate void TurntableEnterAction(PoorTurntable turntable);
    public static event TurntableEnterAction OnTurntableEnter;

    public delegate void TurntableExitAction(PoorTurntable turntable);
    public static event TurntableExitAction OnTurntableExit;

    public delegate void TurntableStateChangedAction(PoorTurntable turntable);
    public static event TurntableStateChangedAction OnTurntableStateChanged;

    public delegate void SendNotificationAction(NotificationObject notification);
    public static event SendNotificationAction OnSendNotification;

    /// <summary>
    /// Camera steps requested by the dashboard buttons.
    /// </summary>
    public enum CamMoveType
    {
        /// <summary>
        /// These members have no explicit values, so FIRST is 0 and LAST is 3. FIRST is also the
        /// value of an unset CamMoveType field.
        /// </summary>
        FIRST,
        PREV,
        NEXT,
        LAST
    }

    public void ThrottleValueChange(float value)
    {
        // The null check is needed because invoking an event that has no subscribers would throw
        // NullReferenceException. If a subscriber throws, the subscribers after it are skipped and
        // the exception reaches whoever called the raiser.
        if (OnThrottleValueChange != null)
        {
            OnThrottleValueChange(value);
        }
    }

    public void ThrottleLeverMove(float value)
    {
        if (OnThrottleLeverMove != null)
        {
            OnThrottleLeverMove(value);
        }
    }

    public void BrakeServiceValueChange(float value)
    {
        if (OnBrakeServiceValueChange != null)
        {
            OnBrakeServiceValueChange(value);
        }
    }

    public void BrakeServiceLeverMove(float value)
    {
        if (OnBrakeServiceLeverMove != null)
        {
            OnBrakeServiceLeverMove(value);
        }
    }

    public void BrakeDynamicValueChange(float value)
    {
        if (OnBrakeDynamicValueChange != null)
        {
            OnBrakeDynamicValueChange(value);
        }
    }

    public void BrakeDynamicLeverMove(float value)
    {
        if (OnBrakeDynamicLeverMove != null)
        {
            OnBrakeDynamicLeverMove(value);
        }
    }

    public void TimeScaleChanged(float value)
    {
        if (OnTimeScaleChanged != null)
        {
            OnTimeScaleChanged(value);
        }
    }

    public void ReverseSwitchClick(bool isOn)
    {
        if (OnReverseSwitchClick != null)
        {
            OnReverseSwitchClick(isOn);
        }
    }

    public void SpeedButtonClick()
    {
        if (OnSpeedButtonClick != null)
        {
            OnSpeedButtonClick();
        }
    }

    public void HornPlaySound()
    {
        if (OnHornPlaySound != null)
        {
            OnHornPlaySound();
        }
    }

    public void HornStopSound()
    {
        if (OnHornStopSound != null)
        {
            OnHornStopSound();
        }
    }

    public void LightsSwitch()
    {
        if (OnLightsSwitch != null)
        {
            OnLightsSwitch();
        }
    }

    public void LightsStateChanged(bool on)
    {
        if (OnLightsStateChanged != null)
        {
            OnLightsStateChanged(on);
        }
    }

    /// <summary>
    /// Raised by the dashboard's wipers button.
    /// </summary>
    public void WipersSwitch()
    {
        // Like the lights switch, this raiser carries no state. The resulting on/off value travels
        // through OnWipersStateChanged.
        if (OnWipersSwitch != null)
        {
            OnWipersSwitch();
        }
    }

    public void WipersStateChanged(bool on)
    {
        if (OnWipersStateChanged != null)
        {
            OnWipersStateChanged(on);
        }
    }

    /// <summary>
    /// The public raisers are spelled with a capital C, but they raise the lowercase-c events;
    /// subscribers must use the event names.
    /// </summary>
    public void HideUIControllPanel()
    {
        if (OnHideUIcontrollPanel != null)
        {
            OnHideUIcontrollPanel();
        }
    }

    public void ShowUIControllPanel()
    {
        if (OnShowUIcontrollPanel != null)
        {
            OnShowUIcontrollPanel();
        }
    }

    /// <summary>
    /// The step value is forwarded as given, so a cast integer outside FIRST to LAST also reaches
    /// listeners.
    /// </summary>
    public void CameraMove(CamMoveType type)
    {
        if (OnCameraMove != null)
        {
            OnCameraMove(type);
        }
    }

    public void CameraChangeMode(bool value)
    {
        if (OnCameraChangeMode != null)
        {
            OnCameraChangeMode(value);
        }
    }

    public void CameraChangedMode(CamSwitch.CamMode camMode)
    {
        if (OnCameraChangedMode != null)
        {
            OnCameraChangedMode(camMode);
        }
    }

    /// <summary>
    /// Leaving camera out passes null to every listener, even when enable is true. A listener must
    /// check the camera before using it.
    /// </summary>
    public void CameraGarageDealer(bool enable, Camera camera = null)
    {
        if (OnCameraGarageDealer != null)
        {
            OnCameraGarageDealer(enable, camera);
        }
    }

    /// <summary>
    /// Enter and exit are raised independently. Nothing here checks that an exit matches an earlier
    /// enter for the same turntable.
    /// </summary>
    public void TurntableEnter(PoorTurntable turntable)
    {
        if (OnTurntableEnter != null)
        {
            OnTurntableEnter(turntable);
        }
    }

    public void TurntableExit(PoorTurntable turntable)
    {
        if (OnTurntableExit != null)
        {
            OnTurntableExit(turntable);
        }
    }

    public void TurntableStateChanged(PoorTurntable turntable)
    {
        if (OnTurntableStateChanged != null)
        {
            OnTurntableStateChanged(turntable);
        }
    }

    /// <summary>
    /// A null notification is forwarded as is, so listeners must check it themselves.
    /// </summary>
    public void SendNotification(NotificationObject notification)
    {
        if (OnSendNotification != null)
        {
            OnSendNotification(notification);
        }
    }
}
