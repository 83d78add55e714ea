/*
 * Declares the land categories that the map's touch handlers report and a static PlaySound entry
 * point they call with one of them; MapBGCollider passes its configured type, while clouds and the
 * submarine pass fixed ones.
 */
using UnityEngine;

namespace Map
{
    public class MapAudioTrigger : MonoBehaviour
    {
        public enum landType
        {
            water,
            forest,
            metal,
            submarine,
            cloud,
        }

        public static void PlaySound(landType landType)
        {
            switch (landType)
            {
                case landType.water:
                    break;

                case landType.forest:
                    break;

                case landType.metal:
                    break;

                case landType.submarine:
                    break;

                case landType.cloud:
                    break;

                default:
                    break;
            }
        }
    }//class
}//namespace
