/*
 * Places each remote streamer in an Agora channel on one of a fixed set of monitor transforms by
 * spawning a display prefab under it, and destroys that display when the user leaves. Awake keeps
 * a single instance, caches the scene's main camera and a player object found by name, and waits
 * for AgoraController.OnReady before subscribing to channel, user and role events. Three
 * dictionaries hold the shared state and are updated together: which monitor holds which user,
 * which monitor each user has, and each user's display. The static framing methods switch between
 * the player view, a focus camera and a back camera, and point each display's input at the active
 * camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Agora.Rtc;
using Zenroro.Streaming.Runtime.Components;
using Zenroro.Streaming.Runtime.Utility;

namespace Zenroro.Streaming.Runtime.UI
{
    [AddComponentMenu("Zenroro/Streaming/UI/Agora UI Handler")]
    public sealed class AgoraUIHandler : MonoBehaviour
    {
        [Header("Prefabs")]
        [SerializeField]
        private AgoraStreamerDisplayUI m_streamerUiPrefab = null;
        [SerializeField]
        private Camera m_camera = null;

        [Space, SerializeField]
        private GameObject m_mainCamera = null;

        [Header("References")]
        [SerializeField]
        private List<Transform> m_monitors = new();
        [SerializeField]
        private List<GameObject> m_cameras = new();

        /// <summary>
        /// Maps each monitor to the user on it, or null when free; it is filled in Awake from
        /// m_monitors, and Dictionary.Add throws if the same transform is listed twice.
        /// </summary>
        private Dictionary<Transform, uint?> _monitors = new();
        private Dictionary<uint, Transform> _assignedMonitors = new();
        private Dictionary<uint, AgoraStreamerDisplayUI> _assignedDisplays = new();

        /// <summary>
        /// Static so the static framing methods can reach them; they are set only in Awake, so
        /// framing needs Awake to have run first.
        /// </summary>
        private static Camera _camera = null;
        private static GameObject _player = null;

        public static AgoraUIHandler Singleton { get; private set; }
        public static AgoraStreamerDisplayUI FocusedDisplay { get; private set; }
        /// <summary>
        /// ReceptionStreamUI compares this with StreamingUsersCount to decide whether a free
        /// monitor remains, e.g. 3 monitors and 3 assigned users means none.
        /// </summary>
        public int MaxSupportedUsers
        {
            get => m_monitors.Count;
        }
        public int StreamingUsersCount
        {
            get => _assignedMonitors.Count;
        }

        private void Awake()
        {
            // [1] Enforce solo instance. Delete invalid instances
            if (Singleton && Singleton != this)
            {
                // The duplicate returns before subscribing, so only the surviving instance reacts
                // to Agora events.
                Destroy(gameObject);
                return;
            }

            // [2] Cache validated singleton
            Singleton = this;

            // [3] Cache references
            _camera = Camera.main;
            // Both are cached before ClearFrame, which toggles them, and ClearFrame goes through
            // Singleton, so it must come after step 2.
            _player = GameObject.Find("FPS_Parent");

            // [4] Initial call
            ClearFrame();

            // [5] Suscribe for agora init
            AgoraController.OnReady += Init;

            // [6] Store monitors
            m_monitors.ForEach(m => _monitors.Add(m, value: null));
        }

        /// <summary>
        /// Removing handlers that were never added is a no-op for C# events, so this is fine even
        /// if OnReady never fired.
        /// </summary>
        private void OnDestroy()
        {
            // [1] Check singleton reference
            if (Singleton != this)
                return;

            // [2] Unsuscribe reception events
            AgoraController.OnReady -= Init;
            AgoraController.OnChannelJoined -= OnJoined;
            AgoraController.OnChannelLeft -= OnLeft;
            AgoraController.OnUserJoined -= OnUserJoined;
            AgoraController.OnUserLeft -= OnUserLeft;
            AgoraController.OnRoleChanged -= OnRoleChanged;
        }

        /// <summary>
        /// Turns on only the monitor cameras that share targetDisplay's parent, switches to the
        /// focus camera and hides the player; a streamer stops there, while an audience member
        /// points every display's input at the focus camera.
        /// </summary>
        public static void FrameDisplay(AgoraStreamerDisplayUI targetDisplay)
        {
            // [1] Cache focused player
            FocusedDisplay = targetDisplay;

            // [2] Frame display
            Singleton.m_cameras.ForEach(c => c.SetActive(c.transform.parent == targetDisplay.transform.parent));
            Singleton.m_mainCamera.SetActive(false);
            _camera.gameObject.SetActive(false);
            Singleton.m_camera.gameObject.SetActive(true);

            // [3] Deactivate player
            _player.SetActive(false);

            // [5] Stream = no raycast
            if (AgoraController.IsStreamer)
                return;

            // [6] Fix displays
            foreach (var (user, display) in Singleton._assignedDisplays)
            {
                display.FixInput(Singleton.m_camera);
            }
        }

        /// <summary>
        /// With false this returns to the player view; with true, used for the local streamer, all
        /// monitor cameras go off while m_mainCamera and m_camera stay on and the player stays
        /// hidden.
        /// </summary>
        public static void FrameAll(bool isStreamer = false)
        {
            if (!isStreamer)
            {
                // [1] Set all displays
                ClearFrame();

                // [2] Fix displays
                foreach (var (user, display) in Singleton._assignedDisplays)
                {
                    display.FixInput(_camera);
                }
            }
            else
            {
                // [1] Unset focus;
                FocusedDisplay = null;

                // [2] Recover back cam
                Singleton.m_cameras.ForEach(c => c.SetActive(false));
                Singleton.m_mainCamera.SetActive(true);
                _camera.gameObject.SetActive(false);
                Singleton.m_camera.gameObject.SetActive(true);

                // [3] Deactivate player
                _player.SetActive(false);

                // [4] Fix displays
                foreach (var (user, display) in Singleton._assignedDisplays)
                {
                    display.FixInput(Singleton.m_camera);
                }
            }
        }

        /// <summary>
        /// Restores the player view: the scene's main camera and the player are active, and every
        /// other camera is off.
        /// </summary>
        public static void ClearFrame()
        {
            // [1] Unset focus;
            FocusedDisplay = null;

            // [2] Recover back cam
            Singleton.m_cameras.ForEach(c => c.SetActive(false));
            Singleton.m_mainCamera.SetActive(false);
            _camera.gameObject.SetActive(true);
            Singleton.m_camera.gameObject.SetActive(false);

            // [3] Reactivate player
            _player.SetActive(true);
        }

        /// <summary>
        /// Unsubscribes itself first so that a repeated OnReady cannot add each handler twice.
        /// </summary>
        private void Init()
        {
            // [1] Unsuscribe from emitter
            AgoraController.OnReady -= Init;

            // [2] Suscribe for reception
            AgoraController.OnChannelJoined += OnJoined;
            AgoraController.OnChannelLeft += OnLeft;
            AgoraController.OnUserJoined += OnUserJoined;
            AgoraController.OnUserLeft += OnUserLeft;
            AgoraController.OnRoleChanged += OnRoleChanged;
        }

        private void OnJoined(RtcConnection connection)
        {
            Debug.Log($"On joined...\n");
        }

        private void OnLeft(RtcConnection connection)
        {
            Debug.Log($"On left...\n");
        }

        /// <summary>
        /// Takes the first free monitor in dictionary enumeration order; when none is free,
        /// FirstOrDefault yields a default pair whose Key is null. Example: with 3 monitors all
        /// taken, a fourth user gets no display, and a user already shown is ignored.
        /// </summary>
        private void OnUserJoined(RtcConnection connection, uint userId)
        {
            // [1] Get first available monitor
            var monitor = _monitors.FirstOrDefault(m => m.Value is null).Key;

            // No free monitor or user already displayed
            if (monitor == null || _assignedMonitors.ContainsKey(userId))
                return;

            // [2] Assign monitor
            _monitors[monitor] = userId;
            _assignedMonitors.Add(userId, monitor);

            // [3] Instantiate UI prefab
            var display = Instantiate(m_streamerUiPrefab, monitor);

            // [4] Set display parameters
            display.SetUser(userId, connection.channelId);
            // A display spawned while something is focused, or while the local user streams, takes
            // input from the focus camera; otherwise it uses the main camera, matching what
            // FrameDisplay and FrameAll set.
            display.FixInput(FocusedDisplay || AgoraController.IsStreamer ? m_camera : _camera);

            // [5] Cache
            _assignedDisplays.Add(userId, display);
        }

        /// <summary>
        /// Users without a monitor are ignored. After removal, the view returns to the player when
        /// no display remains, and to the overview when the departing display was the focused one.
        /// </summary>
        private void OnUserLeft(RtcConnection connection, uint userId, USER_OFFLINE_REASON_TYPE reason)
        {
            // [1] If user is not streaming, return;
            if (!_assignedMonitors.TryGetValue(userId, out var monitor))
                return;

            // [2] Free monitor from cache
            _assignedMonitors.Remove(userId);
            _monitors[monitor] = null;

            // [3] Destroy display
            var display = _assignedDisplays[userId];

            // Destroy is deferred, so the display reference is still valid for the FocusedDisplay
            // comparison below.
            Destroy(display.gameObject);
            _assignedDisplays.Remove(userId);

            // [4] Clear frame
            if (_assignedDisplays.Count <= 0)
                ClearFrame();
            else if (FocusedDisplay == display)
                FrameAll(AgoraController.IsStreamer);
        }

        /// <summary>
        /// The local user is treated as user id 0: becoming broadcaster puts the local feed on a
        /// monitor and frames it as a streamer, and becoming audience removes it and returns to the
        /// player view.
        /// </summary>
        private void OnRoleChanged(RtcConnection connection, CLIENT_ROLE_TYPE role)
        {
            switch (role)
            {
                case CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER:
                    OnUserJoined(connection, userId: 0);
                    FrameAll(true);
                    break;
                case CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE:
                    OnUserLeft(connection, userId: 0, reason: USER_OFFLINE_REASON_TYPE.USER_OFFLINE_BECOME_AUDIENCE);
                    ClearFrame();
                    break;
                default:
                    break;
            }
        }
    }
}
