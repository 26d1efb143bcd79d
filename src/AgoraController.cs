/*
 * Keeps one RTC engine in static state: Start builds it from the serialized app id, raises
 * OnReady, then joins the serialized channel as audience. A nested handler turns engine callbacks
 * into static events, so listeners subscribe to the class rather than to an instance. It also
 * tracks IsStreamer from role changes. Stream compares a password with the one copied at Start
 * and, on a match, asks the engine to become broadcaster. OnDestroy leaves, disposes and clears
 * the engine, so Stream can no longer succeed afterwards.
 */
using System;
using UnityEngine;
using Agora.Rtc;

namespace Zenroro.Streaming.Runtime.Components
{
    [AddComponentMenu("Zenroro/Streaming/Agora Controller")]
    public sealed class AgoraController : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField]
        private string m_appId = null;
        [SerializeField]
        private string m_channelName = null;
        [SerializeField]
        private string m_streamPassword = null;

        /// <summary>
        /// Static so the static Stream can reach it; a later controller's Start replaces it.
        /// </summary>
        private static IRtcEngine _engine = null;
        private static string _streamPassword = null;

        public static event Action OnReady;
        public static event Action<RtcConnection> OnChannelJoined;
        public static event Action<RtcConnection> OnChannelLeft;
        public static event Action<RtcConnection, uint> OnUserJoined;
        public static event Action<RtcConnection, uint, USER_OFFLINE_REASON_TYPE> OnUserLeft;
        public static event Action<RtcConnection, CLIENT_ROLE_TYPE> OnRoleChanged;

        public static bool IsStreamer { get; private set; }

        private void Start()
        {
            // [1] Create engine
            _streamPassword = m_streamPassword;
            _engine = RtcEngine.CreateAgoraRtcEngine();
            _engine.Initialize(new RtcEngineContext { appId = m_appId });
            _engine.InitEventHandler(new RtcEventHandler());
            _engine.EnableVideo();

            // [2] Notify listeners
            OnReady?.Invoke();

            // [3] Join as audience
            _engine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
            _engine.JoinChannel(null, m_channelName);
        }

        private void OnDestroy()
        {
            // [1] Leave and release engine
            _engine?.LeaveChannel();
            _engine?.Dispose();
            _engine = null;
            IsStreamer = false;
        }

        /// <summary>
        /// Gives (false, true) on a wrong password and (true, false) only when the engine exists
        /// and SetClientRole returns 0. Otherwise it gives (false, false), as when there is no
        /// engine.
        /// </summary>
        public static (bool success, bool wrongPassword) Stream(string password)
        {
            // [1] Check password
            if (password != _streamPassword)
                return (false, true);

            // [2] Become broadcaster
            return (_engine?.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER) == 0, false);
        }

        private sealed class RtcEventHandler : IRtcEngineEventHandler
        {
            public override void OnJoinChannelSuccess(RtcConnection connection, int elapsed) => OnChannelJoined?.Invoke(connection);

            public override void OnLeaveChannel(RtcConnection connection, RtcStats stats) => OnChannelLeft?.Invoke(connection);

            /// <summary>
            /// Qualified because inside this override the bare name would mean the method, not the
            /// event.
            /// </summary>
            public override void OnUserJoined(RtcConnection connection, uint remoteUid, int elapsed) => AgoraController.OnUserJoined?.Invoke(connection, remoteUid);

            public override void OnUserOffline(RtcConnection connection, uint remoteUid, USER_OFFLINE_REASON_TYPE reason) => OnUserLeft?.Invoke(connection, remoteUid, reason);

            public override void OnClientRoleChanged(RtcConnection connection, CLIENT_ROLE_TYPE oldRole, CLIENT_ROLE_TYPE newRole, ClientRoleOptions newRoleOptions)
            {
                // Set before the event so listeners already read the new value.
                IsStreamer = newRole == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER;
                OnRoleChanged?.Invoke(connection, newRole);
            }
        }
    }
}
