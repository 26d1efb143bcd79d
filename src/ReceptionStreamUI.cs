/*
 * Panel where an audience member enters a password and asks AgoraController to start streaming. It
 * hides itself in Awake and afterwards is shown only while the local role is audience. When
 * enabled, it hides the password field and button if AgoraUIHandler has no free monitor and shows
 * a message instead. The button is clickable only when the password is not blank.
 */
using Zenroro.Streaming.Runtime.Components;
using Zenroro.Streaming.Runtime.Utility;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Agora.Rtc;
using UnityEngine.EventSystems;

namespace Zenroro.Streaming.Runtime.UI
{
    [AddComponentMenu("Zenroro/Streaming/UI/Reception (UI)")]
    public sealed class ReceptionStreamUI : UIBehaviour
    {
        [Header("References")]
        [SerializeField]
        private TMP_InputField m_passwordField = null;
        [SerializeField]
        private Button m_streamButton = null;

        [Space, SerializeField]
        private TMP_Text m_messageText = null;

        [Header("Settings")]
        [SerializeField]
        private string m_wrongPasswordMessage = null;
        [SerializeField]
        private string m_failedToStreamMessage = null;
        [SerializeField]
        private string m_noAvailableMonitorsMessage = null;

        protected override void Awake()
        {
            // [1] Prepare message
            m_messageText.text = null;

            // [2] Suscribe to events
            m_passwordField.onValueChanged.AddListener(CheckEmptyPassword);
            m_streamButton.onClick.AddListener(Stream);
            AgoraController.OnRoleChanged += OnRoleChanged;

            // [3] Deactivate by default
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Reads AgoraUIHandler.Singleton, so the handler must exist first. Example: with 4
        /// monitors and 4 streaming users, 4 &lt; 4 is false, so the inputs hide and the no-monitor
        /// message shows.
        /// </summary>
        protected override void OnEnable()
        {
            // [1] Check avatar availability
            var anyAvailable = AgoraUIHandler.Singleton.StreamingUsersCount < AgoraUIHandler.Singleton.MaxSupportedUsers;

            // [2] Activate UI if anyone is available
            m_passwordField.gameObject.SetActive(anyAvailable);
            m_streamButton.gameObject.SetActive(anyAvailable);

            // [3] Display message
            m_messageText.color = new(r: 1f, g: 0.42f, b: 0.016f, a: 1f);
            m_messageText.text = anyAvailable ? string.Empty : m_noAvailableMonitorsMessage;
        }

        protected override void OnDestroy()
        {
            // [1] Unsuscribe for events
            AgoraController.OnRoleChanged -= OnRoleChanged;

            // [2] Call base
            base.OnDestroy();
        }

        private void CheckEmptyPassword(string text)
        {
            // [1] Check input is valid
            m_streamButton.interactable = !string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// Stream returns a success flag and a wrong-password flag. On success the message clears;
        /// otherwise a wrong password shows in yellow and any other failure in red.
        /// </summary>
        private void Stream()
        {
            // [1] Try to stream with current password
            var (success, wrongPassword) = AgoraController.Stream(password: m_passwordField.text);

            // [2] Show message if something goes wrong
            m_messageText.text = success ? null : (wrongPassword ? m_wrongPasswordMessage : m_failedToStreamMessage);
            m_messageText.color = wrongPassword ? Color.yellow : Color.red;
        }

        private void OnRoleChanged(RtcConnection connection, CLIENT_ROLE_TYPE role)
        {
            // Shows the panel for audience and hides it for every other role, including
            // broadcaster.
            gameObject.SetActive(role == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
        }
    }
}
