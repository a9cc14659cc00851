/*
 * Measures seconds elapsed since per-key timestamps kept in SecurePlayerPrefs, and prefers a clock
 * fetched from a web server over the device clock. UpdateNow starts a request and a 1.5 s timeout.
 * The first of a parsed reply or the timeout initializes the manager: it records device and server
 * time, grades how far the device clock can be trusted, replays resets queued before readiness,
 * and raises OnTimeManagerUpdated. Current server time is estimated as the server time at init
 * plus the device seconds passed since init.
 */
namespace ELBELIA.TimeManagerSingleton {
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimeManager : Singleton<TimeManager>
{
    /// <summary>
    /// 0 until init. It becomes 1 when the device clock is later than the value saved at the
    /// previous init, and 2 when a server time arrived within MAX_TIME_DIFFERENCE_SD seconds of the
    /// device clock.
    /// </summary>
    private int _deviceTimeValidationLevel = 0;
    private const int MAX_TIME_DIFFERENCE_SD = 120;
    /// <summary>
    /// Seconds to wait before OnServerTimeout runs.
    /// </summary>
    private const float SERVER_TIMEOUT = 1.5f;
    private const string kServerAddress = "https://time.example/cgi-bin/time1.cgi";

    private bool _serverTimeIsValid = false;

    private bool _timeManagerUpdated = false;
    /// <summary>
    /// Device seconds since 1970 at init; _serverTime is the server value received at that same
    /// moment.
    /// </summary>
    private int _deviceTime = 0;
    private int _serverTime = 0;
    /// <summary>
    /// Keys reset before init; they are replayed and cleared once the manager initializes.
    /// </summary>
    private List<string> _delayedResetKeys = null;
    /// <summary>
    /// The timeout clears this, which stops the coroutine's polling and discards a late reply.
    /// </summary>
    private bool _waitingForTimeGet = false;

    public event Action<TimeManager> OnTimeManagerUpdated;

    void Awake()
    {
        _delayedResetKeys = new List<string>();
    }

    #region public methods

    public void UpdateNow()
    {
        UpdateTimeManager();
    }

    public bool IsReady()
    {
        return _timeManagerUpdated;
    }

    public void RemoveKey(string key)
    {
        SecPlayerPrefs.SecurePlayerPrefs.DeleteKey(GetKeyForDeviceTimeStamp(key));
        SecPlayerPrefs.SecurePlayerPrefs.DeleteKey(GetKeyForServerTimeStamp(key));
    }

    public void ResetTimeStampForKey(string key, int timeCorrection = 0)
    {
        //to avoid explicit using should be used attention
        if (timeCorrection > 0) timeCorrection = 0;

        // Stores two stamps: device now, and the estimated server now (device now when there is no
        // server time).
        if (_timeManagerUpdated)
        {
            int convertedDeviceTime = TimeIntervalSince1970();
            SecPlayerPrefs.SecurePlayerPrefs.SetInt(GetKeyForDeviceTimeStamp(key), convertedDeviceTime + timeCorrection);

            if (_serverTimeIsValid)
            {
                // Example: init at device 1000 and server 1060; at device 1100 the estimate is
                // 1060 + 100 = 1160.
                int differenceTimeValue = convertedDeviceTime - _deviceTime;
                int serverTimeValue = _serverTime + differenceTimeValue;
                SecPlayerPrefs.SecurePlayerPrefs.SetInt(GetKeyForServerTimeStamp(key), serverTimeValue + timeCorrection);
            }
            else
            {
                SecPlayerPrefs.SecurePlayerPrefs.SetInt(GetKeyForServerTimeStamp(key), convertedDeviceTime + timeCorrection);
            }
        }
        else
        {
            _delayedResetKeys.Add(key);
        }

        SecPlayerPrefs.SecurePlayerPrefs.Save();
    }

    public int ElapsedTimeForKey(string key)
    {
        // -1 means not initialized, so no stamp can be compared yet.
        if (!_timeManagerUpdated) return -1;

        if (SecPlayerPrefs.SecurePlayerPrefs.HasKey(GetKeyForDeviceTimeStamp(key)))
        {
            int convertedDeviceTime = TimeIntervalSince1970();

            int deviceTimeStamp = SecPlayerPrefs.SecurePlayerPrefs.GetInt(GetKeyForDeviceTimeStamp(key));

            int deviceTimer = convertedDeviceTime - deviceTimeStamp;

            // A device clock that agreed with the server is used first, as long as its difference
            // is positive.
            if (_deviceTimeValidationLevel == 2 && deviceTimer > 0)
            {
                return deviceTimer;
            }

            if (_serverTimeIsValid)
            {
                // A stored server stamp of 0 is skipped, and the device difference is used
                // instead.
                if (SecPlayerPrefs.SecurePlayerPrefs.GetInt(GetKeyForServerTimeStamp(key)) != 0)
                {
                    int differenceTimeValue = convertedDeviceTime - _deviceTime;
                    int serverTimeValue = _serverTime + differenceTimeValue;

                    int serverTimeStamp = SecPlayerPrefs.SecurePlayerPrefs.GetInt(GetKeyForServerTimeStamp(key));

                    int serverTimer = serverTimeValue - serverTimeStamp;
                    if (serverTimer > 0)
                    {
                        return serverTimer;
                    }
                }
            }

            if (_deviceTimeValidationLevel == 1 && deviceTimer > 0)
            {
                return deviceTimer;
            }

            return deviceTimer;
        }

        // With no stamp for the key, the full seconds since 1970 are returned, so any interval
        // counts as passed.
        return TimeIntervalSince1970() ;
    }

    /// <summary>
    /// Returns the seconds still to wait. Example with interval 60: elapsed 45 gives 15, elapsed 70
    /// gives 0, not ready gives 60.
    /// </summary>
    public int FireTimeWithTimeInterval(int timeInterval, string key)
    {
        int elapsed = ElapsedTimeForKey(key);
        if (elapsed < 0) return timeInterval;
        if (elapsed >= timeInterval) return 0;
        return timeInterval - elapsed;
    }

    public int GetDifferenceTime(System.DateTime dateToCheck)
    {
        // The DateTime's Kind is ignored, so dateToCheck is read as if it were UTC.
        int dateStamp = UnixTimeStamp(dateToCheck);

        int convertedDeviceTime = TimeIntervalSince1970();
        int differenceTimeValue = convertedDeviceTime - _deviceTime;
        int serverTimeValue = (_serverTimeIsValid ? _serverTime : _deviceTime) + differenceTimeValue;


        // A positive result means dateToCheck lies after the estimated server time, or the device
        // time when the server did not answer.
        return dateStamp - serverTimeValue;

    }

    #endregion

    private void UpdateTimeManager()
    {
        // Clearing these flags makes ElapsedTimeForKey return -1 and makes resets queue until the
        // next init.
        _timeManagerUpdated = false;
        _serverTimeIsValid = false;
        _deviceTimeValidationLevel = 0;

        ReadServerTime();
        // Invoke finds the method by its name string, so renaming OnServerTimeout breaks the
        // timeout.
        Invoke("OnServerTimeout", TimeManager.SERVER_TIMEOUT);
    }

    private void ReadServerTime()
    {
        StartCoroutine(GetServerTime());
    }

    IEnumerator GetServerTime()
    {
        MyDebug.Log("TM: Asking server for UTC time");

        var www = new WWW(kServerAddress);
        // Each new request sets the flag again, so a request started after the timeout runs to
        // completion; its init is then ignored by the guard in InitTimeManagerWithServerTimeValue.
        _waitingForTimeGet = true;
        while (!www.isDone && _waitingForTimeGet)
        {
            // Polls every 0.1 s until the download ends or the timeout clears the flag.
            yield return new WaitForSeconds(0.1f);
        }
        if (_waitingForTimeGet)
        {
            ParseAndSaveServerTime(www.text);
        }
        else
        {
            MyDebug.Log("TM: Server timed out, using regular time");
        }
        www.Dispose();
    }

    private void ParseAndSaveServerTime(string timeString)
    {
        int serverTimeValue;
        bool success = Int32.TryParse(timeString, out serverTimeValue);

        if (!success)
        {
            MyDebug.Log("TM: Error parsing server time, another try sheduled"); 
            // The retry keeps the timeout already scheduled; the timeout is not rescheduled.
            ReadServerTime();
        }
        else
        {
            MyDebug.Log("TM: Parsed server time: " + serverTimeValue);
            // Cancelling keeps the pending timeout from running after a good reply.
            CancelInvoke("OnServerTimeout");
            InitTimeManagerWithServerTimeValue(serverTimeValue);
        }
    }

    private void InitTimeManagerWithServerTimeValue(int serverTimeStamp)
    {
        // Only the first call after UpdateTimeManager takes effect; -1 means no server time.
        if (_timeManagerUpdated) return;

        if (serverTimeStamp != -1)
        {
            MyDebug.Log("TM: Using server time");
        }
        _timeManagerUpdated = true;

        _deviceTime = TimeIntervalSince1970();

        // kDeviceTime holds the device time saved at the previous init.
        int offsetFromLastLaunch = _deviceTime - SecPlayerPrefs.SecurePlayerPrefs.GetInt(kDeviceTime);
        if (offsetFromLastLaunch > 0)
        {
            _deviceTimeValidationLevel = 1;
        }
        SecPlayerPrefs.SecurePlayerPrefs.SetInt(kDeviceTime, _deviceTime);

        if (serverTimeStamp != -1)
        {
            _serverTimeIsValid = true;
            _serverTime = serverTimeStamp;

            // Example: server 1000 and device 1090 give a difference of 90, which is under 120, so
            // the level becomes 2.
            int diffTime = Mathf.Abs(_serverTime - _deviceTime);
            if (diffTime < TimeManager.MAX_TIME_DIFFERENCE_SD)
            {
                _deviceTimeValidationLevel = 2;
            }
        }

        // This runs after _timeManagerUpdated is set, so ResetTimeStampForKey writes stamps
        // instead of queuing the keys again; each key is replayed with no correction.
        foreach (string key in _delayedResetKeys)
        {
            ResetTimeStampForKey(key);
        }
        _delayedResetKeys.Clear();

        SecPlayerPrefs.SecurePlayerPrefs.Save();

        MyDebug.Log("TM: Notify delegates");
        if (OnTimeManagerUpdated != null)
            OnTimeManagerUpdated(this);
    }

    private void OnServerTimeout()
    {
        _waitingForTimeGet = false;
        InitTimeManagerWithServerTimeValue(-1);
    }

    private int UnixTimeStamp(DateTime timeToConvert)
    {
        TimeSpan span = timeToConvert.Subtract(new DateTime(1970, 01, 01));
        // Convert.ToInt32 rounds the seconds to the nearest whole number instead of truncating
        // them.
        return Convert.ToInt32(span.TotalSeconds);
    }
        
    private int TimeIntervalSince1970()
    {
        return UnixTimeStamp(DateTime.UtcNow);
    }
        
    private const string kDeviceTime = "kdt";
    /// <summary>
    /// Stored keys are a prefix plus the caller's key, for example "kdts" + "bonus" gives
    /// "kdtsbonus".
    /// </summary>
    private const string kDeviceTimestamp = "kdts";
    private const string kServerTimestamp = "ksts";
        
    private string GetKeyForDeviceTimeStamp(string key)
    {
        return kDeviceTimestamp + key;
    }

    private string GetKeyForServerTimeStamp(string key)
    {
        return kServerTimestamp + key;
    }
}
}
