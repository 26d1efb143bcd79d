using UnityEngine;
using UnityEngine.UI;
using Agora.Rtc;
using Zenroro.Streaming.Runtime.Components;

namespace Zenroro.Streaming.Runtime.UI
{
    [AddComponentMenu("Zenroro/Streaming/UI/Agora Streamer Display (UI)")]
    public sealed class AgoraStreamerDisplayUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField]
        private VideoSurface m_videoSurface = null;
        [SerializeField]
        private Canvas m_canvas = null;
        [SerializeField]
        private Button m_button = null;

        private void Awake()
        {
            // [1] Suscribe to clicks
            m_button.onClick.AddListener(ToggleFrame);
        }

        public void SetUser(uint userId, string channelId)
        {
            // [1] Render user: uid 0 is the local camera, any other a remote stream
            m_videoSurface.SetForUser(userId, channelId, userId == 0 ? VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY : VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
            m_videoSurface.SetEnable(true);
        }

        public void FixInput(Camera camera)
        {
            // [1] Cast clicks from the given camera
            m_canvas.worldCamera = camera;
        }

        private void ToggleFrame()
        {
            // [1] Focused display goes back, any other is framed
            if (AgoraUIHandler.FocusedDisplay == this)
                AgoraUIHandler.FrameAll(AgoraController.IsStreamer);
            else
                AgoraUIHandler.FrameDisplay(this);
        }
    }
}
