/*
 * Keeps the player's per-region map state and persists it in the details XML of the ITM_Map user
 * item. InitialiseRegionData runs as a coroutine, waits for ItemManager's user items, and loads
 * each region node into RegionWarpPoints keyed by the full region key. The Set methods and
 * UnsetAllAetherSwirls change one or all entries through FetchRegion and then rewrite the whole
 * regionData block. Short codes such as EVR are turned into full keys through
 * RegionAbbreviationTable before any lookup.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using Item;
using Xml;

using UnityEngine;


namespace Map
{
   
    public class MapController : MonoBehaviour
    {
        /// <summary>
        /// Maps short region codes to full region keys: GetRegionAbbreviation turns EVR into
        /// EVR_Evercity, and any key not in the table, including an already full one, comes back
        /// unchanged.
        /// </summary>
        static class RegionAbbreviationTable
        {
            private const string RA = "RA_Bridge";
            private const string CP = "RA_CopperPetal";
            private const string AS = "AS_AetherSwell";
            private const string AD = "AD_Delta";
            private const string BL = "BL_Boomlands";
            private const string EVR = "EVR_Evercity";
            private const string FL = "FL_TopDeck";
            private const string FW = "FW_FogWorks";
            private const string GS = "GS_Giant";
            private const string NML = "NML_Workshop";
            private const string TOM = "TOM_Pathway";
            private const string SL = "SSL_Silver";
            private const string SM = "SM_Acadamy";
            private const string SMS = "SM_SlurrySouth";
            private const string SMC = "SM_SlurryCamp";
            private const string ISL = "NML_Isle";
            private const string ENG = "NML_BeachEngine";

            public static Dictionary<string, string> RegionTableDictionary;

            public static string GetRegionAbbreviation(string regionKey)
            {
                string result;
                // The lookup is case-sensitive, and a null key makes TryGetValue throw.
                if (RegionTableDictionary.TryGetValue(regionKey, out result))
                {
                    return result;
                }

                return regionKey;
            }

            static RegionAbbreviationTable()
            {
                RegionTableDictionary = new Dictionary<string, string>();
                RegionTableDictionary.Add("RA", RA);
                RegionTableDictionary.Add("CP", CP);
                RegionTableDictionary.Add("AS", AS);
                RegionTableDictionary.Add("AD", AD);
                RegionTableDictionary.Add("BL", BL);
                RegionTableDictionary.Add("EVR", EVR);
                RegionTableDictionary.Add("FL", FL);
                RegionTableDictionary.Add("FW", FW);
                RegionTableDictionary.Add("GS", GS);
                RegionTableDictionary.Add("NML", NML);
                RegionTableDictionary.Add("TOM", TOM);
                RegionTableDictionary.Add("SL", SL);
                RegionTableDictionary.Add("SM", SM);
                RegionTableDictionary.Add("SMS", SMS);
                RegionTableDictionary.Add("SMC", SMC);
                RegionTableDictionary.Add("ISL", ISL);
                RegionTableDictionary.Add("ENG", ENG);
            }
        }

        /// <summary>
        /// Keyed by full region key; FetchRegion adds entries on demand, so this can hold regions
        /// never present in the saved XML.
        /// </summary>
        private Dictionary<string, RegionData> RegionWarpPoints = new Dictionary<string, RegionData>();
        private Dictionary<string, string> Regions = new Dictionary<string, string>();
        
        public IEnumerator InitialiseRegionData()
        {
            // Yields one frame at a time until ItemManager reports user items ready, so nothing
            // below runs before then.
            while (!ItemManager.Instance.IsUserItemsReady)
            {
                yield return null;
            }

            Debug.Log("Initialising region data");

            var mapItem = ItemManager.Instance.GetUserItem("ITM_Map");

            // Leaves RegionWarpPoints as it was when the player has no map item, a zero count or
            // no details.
            if (mapItem == null || mapItem.Count <= 0 || mapItem.Details == null)
            {
                Debug.Log("Map item never loaded. Will need details from prefab.");
                yield break;
            }

            var regionDataNode = mapItem.Details.GetFirstNodeOfType("regionData");

            if (regionDataNode == null)
            {
                Debug.Log("Map with no values in it");
                yield break;
            }

            foreach (var regionDataX in regionDataNode.GetNodesOfType("region"))
            {
                var myRegionData = new RegionData();
                Debug.Log("Asking for " + regionDataX.GetAttribute("regionKey"));

                var abbreviatedName =
                    RegionAbbreviationTable.GetRegionAbbreviation(regionDataX.GetAttribute("regionKey"));

                // The normalized key is written back into the item's own XML node before Populate
                // reads it, so both agree on the full form; a repeated key overwrites the earlier
                // entry.
                regionDataX.SetAttribute("regionKey", abbreviatedName );
                myRegionData.Populate(regionDataX);

                RegionWarpPoints[abbreviatedName] = myRegionData;
            }
        }

        public void SavePlayersRegionInfomation()
        {

            Debug.Log("Saving players region infomation. Total of: " + RegionWarpPoints.Count + " regions.");

            var mapItem = ItemManager.Instance.GetUserItem("ITM_Map");
            if (mapItem == null)
                return;

            // Rebuilt from RegionWarpPoints on every save, so the saved block mirrors every entry
            // currently held, including ones FetchRegion created.
            XMLNode details = new XMLNode();
            details.ElementName = "details";

            XMLNode regionDataNode = new XMLNode();
            regionDataNode.ElementName = "regionData";

            foreach (var currentRegionData in RegionWarpPoints)
            {
                var regionInfo = currentRegionData.Value;
                XMLNode region = new XMLNode();

                region.ElementName = "region";
                region.SetAttribute("regionKey", RegionAbbreviationTable.GetRegionAbbreviation(regionInfo.RegionKey) );
                region.SetAttribute("isKnown", regionInfo.convertState(regionInfo.isKnown));
                // The saved attribute isTravelable carries isExplorable.
                region.SetAttribute("isTravelable", regionInfo.convertState(regionInfo.isExplorable));
                region.SetAttribute("engineVisible", regionInfo.convertState(regionInfo.engineVisible));
                region.SetAttribute("hasAetherSwirling", regionInfo.convertState(regionInfo.hasAetherSwirling));

                regionDataNode.AddNode(region);
                
            }

            details.AddNode(regionDataNode);

            // Sends the map item's count as 1 along with the rebuilt details.
            ItemManager.Instance.UpdateItem(
                mapItem.ItemKey, 
                1, 
                details);
        }

        public Dictionary<string, string> ReturnRegions()
        {
            // Returns the shared static table itself, so changes made by a caller affect every
            // later lookup.
            return RegionAbbreviationTable.RegionTableDictionary;
        }

        public void ConstructRegionData(string regionKey, RegionData region)
        {
            // Only makes sure an entry for regionKey exists, by way of FetchRegion.
            FetchRegion(regionKey);
        }

        public void SetExplorableState(string regionKey, bool knownState)
        {
            // FetchRegion normalizes the key itself, so short codes work here without
            // ConvertKeyToRegionKey.
            var region = FetchRegion(regionKey);
            region.isExplorable = knownState;
            SavePlayersRegionInfomation();
        }

        public void SetKnownState(string regionKey, bool knownState)
        {
            // Unlike FetchRegion, this conversion indexes the table directly, so a code with no
            // underscore that is not in the table, such as XYZ, throws KeyNotFoundException.
            regionKey = ConvertKeyToRegionKey(regionKey);
            var region = FetchRegion(regionKey);
            region.isKnown = knownState;
            RegionWarpPoints[regionKey] = region;
            SavePlayersRegionInfomation();
        }

        public void SetGreatEngineState(string regionKey, bool engineVisible)
        {
            regionKey = ConvertKeyToRegionKey(regionKey);

            RegionData region = FetchRegion(regionKey);
            region.engineVisible = engineVisible;
            RegionWarpPoints[regionKey] = region;
            SavePlayersRegionInfomation();
        }

        public void SetAetherSwirl(string regionKey, bool isSwirling)
        {
            regionKey = ConvertKeyToRegionKey(regionKey);

            RegionData region = FetchRegion(regionKey);
            region.hasAetherSwirling = isSwirling;
            RegionWarpPoints[regionKey] = region;
            SavePlayersRegionInfomation();
        }

        public void UnsetAllAetherSwirls()
        {
            // Iterating a ToList snapshot keeps the loop independent of the assignments made to
            // the dictionary inside it.
            foreach(var currentRegion in RegionWarpPoints.ToList())
            {
                currentRegion.Value.hasAetherSwirling = false;
                RegionWarpPoints[currentRegion.Key] = currentRegion.Value;
            }
            // One save after all entries change, rather than one per region.
            SavePlayersRegionInfomation();
        }

        private string ConvertKeyToRegionKey(string regionKey)
        {
            // Keys containing an underscore are taken as already full.
            if (!regionKey.Contains("_"))
            {
                return RegionAbbreviationTable.RegionTableDictionary[regionKey];
            }
            return regionKey;
        }

        public RegionData FetchRegion(string regionKey)
        {
            regionKey = RegionAbbreviationTable.GetRegionAbbreviation(regionKey);

            // Logs every stored entry on each call before the lookup.
            foreach (var kvPair in RegionWarpPoints)
            {
                Debug.Log(kvPair.Key + "   :: -  engine visible" + kvPair.Value.engineVisible + "aether visible" + kvPair.Value.hasAetherSwirling + "explorable   " + kvPair.Value.isExplorable);
            }

            RegionData requestedRegion;
            if (RegionWarpPoints.TryGetValue(regionKey, out requestedRegion))
            {
                Debug.Log(regionKey + "  :: -   " + requestedRegion.engineVisible + " " + requestedRegion.hasAetherSwirling + " " +
                          requestedRegion.isKnown + requestedRegion.isExplorable);
            }

            else {
                // A missing region is created with only its key set and added, so FetchRegion
                // never returns null and the new entry is written out by the next save.
                requestedRegion = new RegionData();
                requestedRegion.RegionKey = regionKey;
                RegionWarpPoints.Add(regionKey, requestedRegion);
                Debug.Log("Requested region: " + Utils.GetLettersBefore(requestedRegion.RegionKey) + " is not presently loaded in the dictionary. Adding to dictionary.");
            }

            return requestedRegion;
        }

    }

}
