/*
 * Runs the map panel. On Start it switches the HUD to map mode, indexes the child Region
 * components by warpLocationKey and fills each one from the map controller. While the panel is
 * shown, the explorable room's player camera is turned off, and it is turned back on at Hide, in
 * both cases only if that room logic exists.
 */
#region

using System.Collections.Generic;
using Map;
using UIConstructs;
using UnityEngine;

#endregion

public class UIMapPanel : UIGamePanel
{
    public Transform Locations;
    public Dictionary<string, Region> RegionsInfomation = new Dictionary<string, Region>();
    public override void Show()
    {
        base.Show();

        if (ExplorableRoomLogic.instance) {
            ExplorableRoomLogic.instance.playerCamera.cam.enabled = false;
        }
    }
    public override void Hide()
    {
        if (ExplorableRoomLogic.instance) {
            ExplorableRoomLogic.instance.playerCamera.cam.enabled = true;
        }
        
        base.Hide();
    }

    void Start()
    {
        RegionsInfomation.Clear();
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Map;
        ConstructRegionsDictionary();
        SetMapData();
    }

    void ConstructRegionsDictionary()
    {
        foreach (var region in Locations.GetComponentsInChildren<Region>()) {
            // Dictionary.Add throws if two regions share the same warpLocationKey.
            RegionsInfomation.Add(region.warpLocationKey, region);
        }
    }

    void HidePanel()
    {
        // Restores Explorable HUD mode, the counterpart of the Map mode set in Start.
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
    }

    void SetMapData()
    {
        foreach (KeyValuePair<string, Region> thisPair in RegionsInfomation)
        {
            RegionData regionData = GameCore.Instance.MapController.FetchRegion(thisPair.Key);
            thisPair.Value.Populate(regionData);
        }
    }
}
