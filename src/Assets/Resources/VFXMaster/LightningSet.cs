/*
 * Only holds an array of lightning data entries.
 */
using UnityEngine;

public class LightningSet : MonoBehaviour {

    public Lightning_PreCache_Generator.LightningData[] myLightningData;

}
