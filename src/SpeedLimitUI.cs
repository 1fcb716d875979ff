/*
 * Shows the current speed limit, scaled by the settings' speed factor, as a number or "STOP", and
 * fines the player when speed goes above it. Limit, speed and settings events drive the handlers,
 * and each speed report starts a coroutine that checks that speed one second later. The first
 * excess sends a notification, adds a negative coin amount, records a violation and blocks further
 * fines until the interval ends, the speed drops or the limit changes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SpeedLimitUI : MonoBehaviour
{
    public Text text;

    private int currentSpeedLimit = 0;

    /// <summary>
    /// While true, further excess gives no fine.
    /// </summary>
    private bool speedExceeded = false;

    private float speedFactor;

    private float currentSpeedLimitValue;

    public Inapp penalty;

    YieldInstruction waitASecond;

    /// <summary>
    /// Seconds after a fine before speeding can be fined again.
    /// </summary>
    private float speedExceededInterval = 30f;

    void OnEnable()
    {
        waitASecond = new WaitForSeconds(1);

        TrainEvents.OnSpeedLimitChanged += SpeedLimitChanged;
        GameEvents.OnSpeedChanged += SpeedChanged;
        GameSettings.OnGameSettingsChanged += SettingsChanged;


        Jalnovio.Singleton<TrainEvents>.Instance.IsSpeedLimitChanged();
        // Also redraws the stored limit with the current factor, so the display is filled on
        // enable.
        SettingsChanged();
    }

    void OnDisable()
    {
        TrainEvents.OnSpeedLimitChanged -= SpeedLimitChanged;
        GameSettings.OnGameSettingsChanged -= SettingsChanged;
        GameEvents.OnSpeedChanged -= SpeedChanged;
    }
    
    private void SettingsChanged()
    {
        speedFactor = GameSettings.GetInstance().GetSpeedFactor();
        // Reapplies the stored raw limit so the display and the check use the new factor.
        SpeedLimitChanged(currentSpeedLimitValue);
    }

    private void SpeedChanged(float currentSpeed)
    {
        StartCoroutine ("SpeedCheck", currentSpeed);
    }

    IEnumerator SpeedCheck(float currentSpeed)
    {
        yield return waitASecond;
        // Reverse speed counts too: speed -20 with factor 1.5 gives 30, which is above a limit of
        // 25.
        if (Mathf.Abs(currentSpeed) * speedFactor > currentSpeedLimit )
        {
            if (!speedExceeded)
            {
                speedExceeded = true;

                NotificationObject notificationObject = new NotificationObject();
                notificationObject.text = "Speed limit excedeed";
                notificationObject.objectInstance = this;
                notificationObject.type = NotificationObject.NotificationType.SPEED;
                notificationObject.time = Time.time;
                Jalnovio.Singleton<HUDEvents>.Instance.SendNotification(notificationObject);

                var cp = Jalnovio.Singleton<GameController>.Instance.currentProfile;
                // Penalty price 100 with fines factor 0.5 gives -50 coins, cast to int by
                // truncation.
                MGPaymentSystem.GetInstance().AddCoins((int) (-penalty.coinPrice * Jalnovio.Singleton<PerksManager>.Instance.GetFinesFactor()), ref cp.profileData.coins);

                Jalnovio.Singleton<GameController>.Instance.LawViolation();

                StartCoroutine("ResetSpeedCheck");
            }
        }
        else
        {
            // Speed within the limit ends the block early.
            speedExceeded = false;
            StopCoroutine("ResetSpeedCheck");
        }
    }

    IEnumerator ResetSpeedCheck()
    {
        yield return new WaitForSeconds(speedExceededInterval);

        speedExceeded = false;
      
        StopCoroutine("ResetSpeedCheck");
    }

    private void SpeedLimitChanged(float speedLimit)
    {
        currentSpeedLimitValue = speedLimit;

        // A new limit clears the flag, so speeding under the new limit is fined again, and the
        // interval starts anew with that fine.
        speedExceeded = false;
        StopCoroutine("ResetSpeedCheck");

        // Limit 40 with factor 1.5 gives 60; any result rounding to 0 or less shows STOP.
        currentSpeedLimit = (int) (Mathf.Round (speedLimit* speedFactor ));

        if (currentSpeedLimit > 0)
        {
            text.text = currentSpeedLimit.ToString();
        }
        else
        {
            text.text = "STOP";
        }
    }
}
