// The start: plays Unity's part, loading the scene and sending it the player's typed commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Agora.Rtc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenroro.Streaming.Runtime.Components;
using Zenroro.Streaming.Runtime.UI;
using Object = UnityEngine.Object;

// The first argument, if given, is the controller's app id; disposing at end of input destroys
// every object, which is how quitting happens here.
using var scene = new Scene(args.Length > 0 ? args[0] : "example-app");
Console.WriteLine(scene.Status());
// Reads until ReadLine returns null; each reply is the status after that command's frame.
for (string line; (line = Console.ReadLine()) != null;)
    Console.WriteLine(scene.Do(line));

// Loaded as Unity does; the controller first, to leave on quit while the handler listens.
public sealed class Scene : IDisposable
{
    private readonly GameObject _panel;
    private readonly TMP_InputField _field;
    private readonly TMP_Text _message;
    private readonly Button _streamButton;
    private readonly GameObject[] _monitors, _views;
    private readonly List<IRtcEngine> _players = new();

    public Scene(string appId = "example-app")
    {
        Set(Make("Agora").AddComponent<AgoraController>(), "m_appId", appId, "m_channelName", "hall", "m_streamPassword", "open sesame");
        var main = Make("main");
        main.AddComponent<Camera>().gameObject.tag = "MainCamera";
        _monitors = new[] { Make("monitor 1"), Make("monitor 2") };
        // Status lists views in this order; camera 1 and camera 2 are children of their monitors,
        // each digit taken from the last character of the monitor's name.
        _views = new[] { main, Make("FPS_Parent"), Make("overview"), Make("display") }.Concat(_monitors.Select(m => Make("camera " + m.name[^1], m))).ToArray();
        // Left out of activation, so this template never wakes; only its copies do.
        var prefab = new GameObject("Display");
        // These refer to the template's own components; Instantiate points them at the copy's
        // matching components.
        var display = Set(prefab.AddComponent<AgoraStreamerDisplayUI>(), "m_videoSurface", prefab.AddComponent<VideoSurface>(),
            "m_canvas", prefab.AddComponent<Canvas>(), "m_button", prefab.AddComponent<Button>());
        Set(Make("Agora UI").AddComponent<AgoraUIHandler>(), "m_streamerUiPrefab", display, "m_camera", _views[3].AddComponent<Camera>(),
            "m_mainCamera", _views[2], "m_monitors", _monitors.Select(m => m.transform).ToList(), "m_cameras", _views[4..].ToList());
        Set((_panel = Make("Reception")).AddComponent<ReceptionStreamUI>(), "m_passwordField", _field = Make("Password").AddComponent<TMP_InputField>(),
            "m_streamButton", _streamButton = Make("Stream").AddComponent<Button>(), "m_messageText", _message = Make("Message").AddComponent<TMP_Text>(),
            "m_wrongPasswordMessage", "Wrong password", "m_failedToStreamMessage", "Failed", "m_noAvailableMonitorsMessage", "No free monitor");
        _streamButton.interactable = false;
        // Inactive objects are included, in creation order: each component gets Awake and OnEnable
        // and is queued for Start.
        foreach (var o in Object.FindObjectsOfType<GameObject>(true).Where(o => o != prefab))
            o.SetActive(true);
        // Start runs now, so the controller's engine has joined hall, as uid 1 when the app id is
        // not empty.
        MonoBehaviour.NextFrame();
    }

    private static GameObject Make(string name, GameObject parent = null)
    {
        var o = new GameObject(name);
        o.transform.parent = parent?.transform;
        return o;
    }

    /// <summary>
    /// Takes name/value pairs; each name must be a private instance field declared on T itself, or
    /// GetField returns null and this throws.
    /// </summary>
    private static T Set<T>(T component, params object[] fields)
    {
        for (var i = 0; i < fields.Length; i += 2)
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, fields[i + 1]);
        return component;
    }

    // A command, a frame; in Unity the scene opens the panel.
    public string Do(string line)
    {
        // At most two parts, so the text after type keeps its inner spaces.
        var word = line.Split(' ', 2);
        // click 2 gives n = 1; with no number n is 0.
        var n = int.TryParse(word[^1], out var i) ? i - 1 : 0;
        switch (word[0])
        {
            // Deactivating first lets activation send OnEnable again; Awake has already run.
            case "open": _panel.SetActive(false); _panel.SetActive(true); break;
            case "type": _field.text = word.Length > 1 ? word[1] : ""; break;
            case "stream": _streamButton.Click(); break;
            case "leave": _players[n].LeaveChannel(); break;
            // n must be 0 or 1, or _monitors throws; a monitor with no active display is skipped.
            case "click": Display(n)?.gameObject.GetComponent<Button>().Click(); break;
            // The player becomes a broadcaster before joining, so the join announces it as a host.
            // It gets one more than the highest joined uid, so the first player is 2.
            case "join":
                _players.Add(RtcEngine.CreateAgoraRtcEngine());
                _players[^1].Initialize(new RtcEngineContext { appId = "player" });
                _players[^1].SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
                _players[^1].JoinChannel(null, "hall");
                break;
        }
        MonoBehaviour.NextFrame();
        return Status();
    }

    private VideoSurface Display(int monitor) => Object.FindObjectsOfType<VideoSurface>().FirstOrDefault(v => v.transform.parent == _monitors[monitor].transform);

    // What is on, what each display shows and where its clicks come from, the open panel.
    public string Status() => "on: " + string.Join(", ", _views.Where(o => o.activeSelf).Select(o => o.name))
        + string.Concat(_monitors.Select((m, i) => $" | {m.name}: " + (Display(i) is { } v
            ? $"{v.uid} {v.sourceType} {v.channelId}{(v.enable ? "" : " off")} via {v.gameObject.GetComponent<Canvas>().worldCamera.gameObject.name}" : "free")))
        + (_panel.activeSelf ? $" | '{_message.text}' {_message.color}, field {_field.gameObject.activeSelf}, button {_streamButton.gameObject.activeSelf}, interactable {_streamButton.interactable}" : "");

    /// <summary>
    /// Players leave while the scene's listeners still exist to hear them; then all objects,
    /// inactive ones and the template too, are destroyed.
    /// </summary>
    public void Dispose()
    {
        _players.ForEach(p => p.Dispose());
        foreach (var o in Object.FindObjectsOfType<GameObject>(true))
            Object.Destroy(o);
    }
}
