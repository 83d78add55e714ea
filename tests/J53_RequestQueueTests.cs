/*
 * Shows that request type outranks queue order. The first test queues a background preload before
 * a room bundle and records which WWW starts first. The second test sends real bundle downloads
 * through BundleManager and checks the preload's priority. It also checks that the room bundle
 * finishes first.
 */
using System.Collections.Generic;
using Bundles;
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
        // The WWW is created only when the queue calls this factory, so the started list records
        // the order in which the queue runs requests; each finished request is appended through
        // the callback.
        Request Make(string id, RequestType type) => new Request(id,
            () => { started.Add(id); return new WWW("http://bundles.test/" + id); }, type, false, null, finished.Add);

        IRequestQueue queue = RequestManager.Instance.Queue;
        queue.Add(Make("preload", RequestType.RoomBundlePreload));
        queue.Add(Make("room", RequestType.RoomBundle));
        GameBoot.RunUntil(() => finished.Count == 2, 5f);

        // The preload was added first, yet the room request must start before it.
        Assert.Equal(new[] { "room", "preload" }, started);
        Assert.All(finished, r => Assert.True(r.IsOk));
        Assert.Equal("bundle", finished[0].WWW.text);
        Assert.False(queue.IsBusy);
    }

    [Fact]
    public void J53_The_games_bundle_loads_go_through_the_queue_by_their_request_type()
    {
        var preload = new BundleKey(BundleType.ExplorableScene, "NML_BeachEngine");
        var room = new BundleKey(BundleType.ExplorableScene, "NML_Workshop");
        // Passes the request type so the queue can rank the download; the room call adds a third
        // argument that this preload call leaves out.
        BundleManager.Instance.StartDownload(preload, RequestType.RoomBundlePreload);
        BundleManager.Instance.StartDownload(room, RequestType.RoomBundle, true);
        // Queued requests are looked up by the bundle key's string form.
        Assert.True(RequestManager.Instance.Queue.TryFind(preload.ToString(), out Request request));
        Assert.Equal(RequestPriority.Background, request.Priority);

        GameBoot.RunUntil(() => BundleManager.Instance.IsAssetDownloaded(room), 5f);
        // When the room bundle is done, the earlier preload must still be pending.
        Assert.False(BundleManager.Instance.IsAssetDownloaded(preload));
        GameBoot.RunUntil(() => BundleManager.Instance.IsAssetDownloaded(preload), 5f);
        Assert.Equal("NML_Workshop", BundleManager.Instance.GetSingleAsset<SceneReference>(room).sceneName);
    }
}
