/*
 * Checks that one tracked event reaches both the Segment client and the log upload. The upload is
 * caught by the web handler registered for "sumologic", then gunzipped and searched for the event
 * line and a later info line.
 */
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.GZip;
using Tracking;
using UnityEngine;
using Xunit;

public class J51_TrackingTests : EngineTest
{
    [Fact]
    public void J51_TrackedEvent_reaches_Segment_and_the_gzipped_log_upload()
    {
        // Stays null until the handler receives a request body, which is what the wait further
        // down polls for.
        byte[] uploaded = null;
        GameServerStandIn.OnWeb("sumologic", (method, url, body) => { uploaded = body; return (200, ""); });
        Assert.NotNull(TrackingManager.Instance);

        Log.TrackEvent("QuestStarted", new Plist { { "quest", "Q_Test" } });
        Assert.Contains(Segment.Analytics.Client.Sent, a => a.ToString().EndsWith("Client.QuestStarted"));

        // Lets 61 seconds of engine time pass before the second log line, then allows up to 5 more
        // seconds for an upload to arrive.
        EngineStandIn.Run(61f);
        Log.TrackInfo("a minute later");
        GameBoot.RunUntil(() => uploaded != null, 5f);

        // 0x1f 0x8b is the gzip magic header, so the body must be compressed and not plain text.
        Assert.Equal(new byte[] { 0x1f, 0x8b }, uploaded.Take(2).ToArray());
        string text = new StreamReader(new GZipInputStream(new MemoryStream(uploaded))).ReadToEnd();
        Assert.Contains("Event: QuestStarted quest=Q_Test", text);
        Assert.Contains("Info: a minute later", text);
    }
}
