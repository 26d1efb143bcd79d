/*
 * Builds a fresh Scene for each case, feeds it semicolon-separated commands and checks that the
 * last status contains the expected text. A second test checks that an extra UI handler ends up
 * destroyed and leaves the first as Singleton, and that the console shows exactly one join and one
 * leave message.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenroro.Streaming.Runtime.UI;

// One class: the tests share statics. The scene's engine is uid 1.
public class JobTests
{
    /// <summary>
    /// With join;join;join the players get uids 2, 3 and 4, and leave 1 removes the first player,
    /// uid 2. With an empty app id Initialize fails, so SetClientRole returns an error and stream
    /// ends with the Failed message.
    /// </summary>
    [Theory]
    [InlineData("app", "", "on: main, FPS_Parent | monitor 1: free | monitor 2: free")]
    [InlineData("app", "join", "monitor 1: 2 VIDEO_SOURCE_REMOTE hall via main |")]
    [InlineData("app", "join;join;join;click 1;leave 1", "on: main, FPS_Parent | monitor 1: free | monitor 2: 3")]
    [InlineData("app", "join;join;open", "'No free monitor' RGBA(1, 0.42, 0.016, 1), field False, button False")]
    [InlineData("app", "open;type a", "'' RGBA(1, 0.42, 0.016, 1), field True, button True, interactable True")]
    [InlineData("app", "open;type a;type  ", "interactable False")]
    [InlineData("app", "open;type open sesame;stream", "on: overview, display | monitor 1: 0 VIDEO_SOURCE_CAMERA_PRIMARY hall via display |")]
    [InlineData("app", "open;type x;stream", "'Wrong password' RGBA(1, 0.92, 0.016, 1)")]
    [InlineData("", "open;type open sesame;stream", "'Failed' RGBA(1, 0, 0, 1)")]
    [InlineData("app", "join;click 1", "on: display, camera 1 | monitor 1: 2 VIDEO")]
    [InlineData("app", "join;click 1;click 1", "on: main, FPS_Parent | monitor 1: 2 VIDEO_SOURCE_REMOTE hall via main")]
    [InlineData("app", "join;open;type open sesame;stream;click 1;click 1", "on: overview, display | monitor 1: 2 VIDEO_SOURCE_REMOTE hall via display")]
    public void TypedCommandsDoTheirJob(string appId, string commands, string shown)
    {
        using var scene = new Scene(appId);
        // ToList runs every command in order; only the last status is checked.
        Assert.Contains(shown, commands.Split(';').Select(scene.Do).ToList()[^1]);
    }

    [Fact]
    public void ConnectsWithOneHandlerAndLeavesOnQuit()
    {
        var (output, stdout) = (new StringWriter(), Console.Out);
        Console.SetOut(output);
        using (var scene = new Scene())
        {
            var (first, duplicate) = (AgoraUIHandler.Singleton, new GameObject("").AddComponent<AgoraUIHandler>());
            duplicate.gameObject.SetActive(true);
            Assert.False(duplicate || first != AgoraUIHandler.Singleton);
        }
        Console.SetOut(stdout);
        Assert.Equal("On joined...\n\nOn left...\n\n", output.ToString());
    }
}
