using System.Collections.Generic;
using Requests;
using UnityEngine;
using Xunit;

public class J53_RequestQueueTests : EngineTest
{
    [Fact]
    public void J53_Room_bundle_is_fetched_before_a_background_preload_queued_earlier()
    {
        GameServerStandIn.OnWeb("bundles.test", (method, url, body) => (200, "bundle"));
        var started = new List<string>();
        var finished = new List<Request>();
        Request Make(string id, RequestType type) => new Request(id,
            () => { started.Add(id); return new WWW("http://bundles.test/" + id); }, type, false, null, finished.Add);

        IRequestQueue queue = RequestManager.Instance.Queue;
        queue.Add(Make("preload", RequestType.RoomBundlePreload));
        queue.Add(Make("room", RequestType.RoomBundle));
        GameBoot.RunUntil(() => finished.Count == 2, 5f);

        Assert.Equal(new[] { "room", "preload" }, started);
        Assert.All(finished, r => Assert.True(r.IsOk));
        Assert.Equal("bundle", finished[0].WWW.text);
        Assert.False(queue.IsBusy);
    }
}
