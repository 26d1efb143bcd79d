// Stand-in for Agora's SDK and service, which no registry serves: engines that join one channel name
// meet in this process and hear each other's hosts come and go. No audio or video is carried.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Agora.Rtc
{
    public enum CLIENT_ROLE_TYPE { CLIENT_ROLE_BROADCASTER = 1, CLIENT_ROLE_AUDIENCE = 2 }
    public enum USER_OFFLINE_REASON_TYPE { USER_OFFLINE_QUIT = 0, USER_OFFLINE_BECOME_AUDIENCE = 2 }
    public enum VIDEO_SOURCE_TYPE { VIDEO_SOURCE_CAMERA_PRIMARY = 0, VIDEO_SOURCE_REMOTE = 9 }

    public class RtcConnection { public string channelId; public uint localUid; }
    public class RtcStats { }
    public class ClientRoleOptions { }
    public class RtcEngineContext { public string appId; }

    public abstract class IRtcEngineEventHandler
    {
        public virtual void OnJoinChannelSuccess(RtcConnection connection, int elapsed) { }
        public virtual void OnLeaveChannel(RtcConnection connection, RtcStats stats) { }
        public virtual void OnUserJoined(RtcConnection connection, uint remoteUid, int elapsed) { }
        public virtual void OnUserOffline(RtcConnection connection, uint remoteUid, USER_OFFLINE_REASON_TYPE reason) { }
        public virtual void OnClientRoleChanged(RtcConnection connection, CLIENT_ROLE_TYPE oldRole, CLIENT_ROLE_TYPE newRole, ClientRoleOptions newRoleOptions) { }
    }

    public static class RtcEngine { public static IRtcEngine CreateAgoraRtcEngine() => new(); }

    public class IRtcEngine
    {
        private const int ERR_NOT_INITIALIZED = -7;
        private static readonly List<IRtcEngine> _joined = new();
        private bool _ready;
        private IRtcEngineEventHandler _handler;
        private CLIENT_ROLE_TYPE _role = CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE;
        private RtcConnection _connection;
        private bool IsHost => _role == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER;

        public int Initialize(RtcEngineContext context) => (_ready = !string.IsNullOrEmpty(context.appId)) ? 0 : -101;
        public void InitEventHandler(IRtcEngineEventHandler handler) => _handler = handler;
        public int EnableVideo() => _ready ? 0 : ERR_NOT_INITIALIZED;
        public void Dispose() => LeaveChannel();

        // In a channel a new role is announced; before joining it is only kept.
        public int SetClientRole(CLIENT_ROLE_TYPE role)
        {
            if (!_ready)
                return ERR_NOT_INITIALIZED;
            var old = _role;
            _role = role;
            if (_connection == null || old == role)
                return 0;
            Tell(IsHost, USER_OFFLINE_REASON_TYPE.USER_OFFLINE_BECOME_AUDIENCE);
            _handler?.OnClientRoleChanged(_connection, old, role, new ClientRoleOptions());
            return 0;
        }

        public int JoinChannel(string token, string channelId)
        {
            if (!_ready)
                return ERR_NOT_INITIALIZED;
            // Uids here count up from 1, one past the highest joined uid; the real service assigns
            // one itself when none is given.
            _connection = new RtcConnection { channelId = channelId, localUid = _joined.Select(e => e._connection.localUid).DefaultIfEmpty().Max() + 1 };
            _joined.Add(this);
            // Callbacks run at once inside the call here, while the real SDK delivers them later.
            _handler?.OnJoinChannelSuccess(_connection, 0);
            if (IsHost)
                Tell(true);
            return 0;
        }

        public int LeaveChannel()
        {
            if (_connection == null)
                return 0;
            _joined.Remove(this);
            if (IsHost)
                Tell(false);
            _handler?.OnLeaveChannel(_connection, new RtcStats());
            _connection = null;
            return 0;
        }

        private void Tell(bool arrived, USER_OFFLINE_REASON_TYPE reason = USER_OFFLINE_REASON_TYPE.USER_OFFLINE_QUIT)
        {
            foreach (var e in _joined.Where(e => e != this && e._connection.channelId == _connection.channelId).ToList())
                if (arrived)
                    e._handler?.OnUserJoined(e._connection, _connection.localUid, 0);
                else
                    e._handler?.OnUserOffline(e._connection, _connection.localUid, reason);
        }
    }

    public sealed class VideoSurface : MonoBehaviour
    {
        public uint uid;
        public string channelId;
        public VIDEO_SOURCE_TYPE sourceType;
        public bool enable;

        public void SetForUser(uint uid, string channelId, VIDEO_SOURCE_TYPE sourceType) => (this.uid, this.channelId, this.sourceType) = (uid, channelId, sourceType);
        public void SetEnable(bool enable) => this.enable = enable;
    }
}
