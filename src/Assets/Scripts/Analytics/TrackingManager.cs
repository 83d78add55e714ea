/*
 * A persistent singleton that gathers analytics for the whole run. It subscribes to Log callbacks
 * and writes errors, info and events into a local log file, which is uploaded in chunks to a
 * remote collector. It also forwards events to SegmentAnalyticsManager under the current identity.
 * Register and login switch from the anonymous id to a known user id, and the first login adds a
 * ProgressionTracker and starts its session. Outside the editor, quitting is held back until the
 * log file has been uploaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tracking
{
    public class TrackingManager : Singleton<TrackingManager>
    {
        private const string SUMO_RECEIVER_URL = "https://endpoint1.collection.us2.sumologic.com/receiver/v1/http/YOUR_COLLECTOR_TOKEN";

        /// <summary>
        /// Read once in Awake, so it holds the previous run's user and is attached to every log
        /// entry of this run.
        /// </summary>
        private string lastSessionUserId;
        private string userId;
        private bool isAnonymous;
        private bool isInitialised;

        private string currentTime;
        private bool isTimeDirty;
        private LogFile sumoLogFile;
        private bool isShuttingDown;
        private ProgressionTracker progression;

        private static int analyticsEnabledInEditor = -1;

        private void Start()
        {
            analyticsEnabledInEditor = PlayerPrefs.GetInt("isAnalyticsEnabledInEditor", 0);
        }

        /// <summary>
        /// The setter stores the flag in PlayerPrefs only in the editor, and the getter returns
        /// true.
        /// </summary>
        public static bool IsAnalyticsEnabled
        {
            get { return true; }

            set
            {
                if (Utils.IsEditor)
                {
                    PlayerPrefs.SetInt("isAnalyticsEnabledInEditor", value ? 1 : 0);
                    PlayerPrefs.Save();
                }
            }
        }

        /// <summary>
        /// Formats GameCore's time at most once per frame. The cached string is reused until
        /// LateUpdate marks it dirty again.
        /// </summary>
        private string CurrentTime
        {
            get
            {
                if (isTimeDirty)
                {
                    currentTime = Utils.TimeToServerFormat(GameCore.Instance.CurrentTime, true);
                    isTimeDirty = false;
                }

                return currentTime;
            }
        }

        /// <summary>
        /// Log subscriptions come first so that messages from this point on reach the log file. The
        /// manager starts anonymous and uninitialised until a login response arrives.
        /// </summary>
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            Log.SubscribeLog(HandleLog);
            Log.SubscribeTrackInfo(HandleTrackInfo);
            Log.SubscribeTrackEvent(HandleTrackEvent);

            lastSessionUserId = PlayerPrefs.GetString("TrackingManager.LastSessionUserId", null);
            isInitialised = false;
            isAnonymous = true;
            isTimeDirty = true;
            sumoLogFile = new LogFile(Application.persistentDataPath, "Log", HandleUploadSumoLog);

            GameCore.Instance.OnLoginResponseEvent.Subscribe(HandleInit);
        }

        private void LateUpdate()
        {
            if (!isTimeDirty)
            {
                isTimeDirty = true;
            }
        }

        /// <summary>
        /// The flag stops re-entry when Application.Quit fires this callback again after the
        /// upload, and it makes AddToLog drop later entries. In the editor the pending file is
        /// discarded. Otherwise the quit is cancelled and issued again from the upload's
        /// completion.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (isShuttingDown) { return; }

            isShuttingDown = true;

            if (Utils.IsEditor)
            {
                sumoLogFile.Discard();
                Debug.Log("[TRACK] Discarded sumo log file");
            }
            else
            {
                Application.CancelQuit();
                sumoLogFile.Upload(Application.Quit);
                Debug.Log("[TRACK] Flushing sumo log file");
            }
        }

        public void OnRegister(string userId)
        {
            if (!IsAnalyticsEnabled) { return; }

            IdentifyAnonymousUser(userId);
        }

        /// <summary>
        /// The tracker is added once, and later logins only affect identity. StartSession gets
        /// this.userId, which IdentifyAnonymousUser has just set unless the manager was already
        /// identified.
        /// </summary>
        public void OnLogin(string userId, DateTime time)
        {
            if (!IsAnalyticsEnabled) { return; }
            
            IdentifyAnonymousUser(userId);
            if (progression) return;

            progression = gameObject.AddComponent<ProgressionTracker>();
            progression.StartSession(this.userId, time);
        }

        /// <summary>
        /// Later events go out under this anonymous id until the next register or login.
        /// </summary>
        public void OnLogout(string anonymousUserId)
        {
            isAnonymous = true;
            userId = anonymousUserId;
        }

        /// <summary>
        /// Clearing errorDic lets errors that repeat in the new room be recorded again at once.
        /// </summary>
        public void OnRoomChange(DateTime time, string serverRoomName)
        {
            if (!IsAnalyticsEnabled) { return; }

            if (progression)
            {
                progression.OnRoomChange(time, serverRoomName);
            }
            errorDic.Clear();
        }

        public void OnActivity(ActivityType type)
        {
            if (!progression) return;
            
            progression.OnActivity(type);
        }

        public void OnQuit(DateTime time)
        {
            if (progression)
            {
                progression.EndSession(time);
            }
        }

        /// <summary>
        /// Only errors, asserts and exceptions are recorded. A message within one second of its
        /// last recording is dropped: one repeating every 0.5 s is recorded at 0, skipped at 0.5
        /// and recorded at 1.0.
        /// </summary>
        private void HandleLog(string message, string stackTrace, LogType type)
        {
            if (!IsAnalyticsEnabled) { return; }

            if (type == LogType.Warning || 
                type == LogType.Log) 
                return;
            
            var m = $"{message}\r{stackTrace}";
            var time = Time.realtimeSinceStartup;
            if (errorDic.TryGetValue(message, out var result) && (time - result) < 1f)
                return;

            
            switch (type)
            {
                case LogType.Error:
                    AddToLog("Error", m);
                    break;

                case LogType.Assert:
                    AddToLog("Assert", m);
                    break;

                case LogType.Exception:
                    AddToLog("Exception", m);
                    break;
            }

            errorDic[message] = time;
        }

        private void HandleTrackInfo(string message)
        {
            if (!IsAnalyticsEnabled) { return; }
            if (string.IsNullOrEmpty(message)) { return; }
            AddToLog("Info", message);
        }

        /// <summary>
        /// Each event is written to the local log with its message and also sent remotely under the
        /// current identity.
        /// </summary>
        private void HandleTrackEvent(string name, Plist properties, string log)
        {
            if (!IsAnalyticsEnabled) { return; }

            var evt = new TrackableEvent(name, properties, log);
            AddToLog("Event", evt.Log);
            evt.Fire(userId, isAnonymous);
        }

        /// <summary>
        /// Only the first successful login response counts, and the handler then unsubscribes
        /// itself.
        /// </summary>
        private void HandleInit(LoginResult result)
        {
            if (!result.Success || isInitialised) { return; }

            if (GameCore.IsCreated)
            {
                GameCore.Instance.OnLoginResponseEvent.Unsubscribe(HandleInit);
            }
            isInitialised = true;
        }

        /// <summary>
        /// Missing or empty data starts no upload.
        /// </summary>
        private void HandleUploadSumoLog(byte[] bytes, Action onComplete)
        {
            if (bytes == null || bytes.Length == 0) { return; }

            StartCoroutine(UploadSumoLogBytesCoroutine(bytes, onComplete));
        }

        /// <summary>
        /// Acts only while anonymous, so repeated logins keep the first id until OnLogout. The info
        /// entry is written before userId changes, so it carries the previous id. The new id is
        /// saved as the last session user for the next run.
        /// </summary>
        private void IdentifyAnonymousUser(string userId)
        {
            if (!isAnonymous) { return; }

            isAnonymous = false;
            HandleTrackInfo("Identified as \"" + userId + "\"");
            this.userId = userId;
            PlayerPrefs.SetString("TrackingManager.LastSessionUserId", userId);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Entries are dropped once shutdown has begun. Otherwise an upload starts whenever the
        /// file reports that it needs flushing.
        /// </summary>
        private void AddToLog(string type, string message)
        {
            if (isShuttingDown) { return; }

            sumoLogFile.AddEntry(CurrentTime, userId, type, message, lastSessionUserId);
            if (sumoLogFile.NeedsFlushing)
            {
                sumoLogFile.Upload(null);
                Debug.Log("[TRACK] Flushing sumo log file");
            }
        }

        /// <summary>
        /// Outside the editor the body is sent with a gzip Content-Encoding header. Errors are only
        /// logged, and onComplete runs either way, so the quit path continues after a failed
        /// upload.
        /// </summary>
        private static IEnumerator UploadSumoLogBytesCoroutine(byte[] bytes, Action onComplete)
        {
            WWW www;
            if (Utils.IsEditor)
            {
                www = new WWW(SUMO_RECEIVER_URL, bytes);
            }
            else
            {
                var headers = new Dictionary<string, string> { { "Content-Encoding", "gzip" } };
                www = new WWW(SUMO_RECEIVER_URL, bytes, headers);
            }
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("[TRACKING] Failed to upload log chunk to SumoLogic: " + www.error);
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Maps each recorded error message to the realtimeSinceStartup of its last recording.
        /// </summary>
        private Dictionary<string, float> errorDic = new Dictionary<string, float>();
    }
}
