/*
 * Spawns cloud sprites that drift horizontally across the map. Start picks a travel direction
 * once, fills the screen with a few clusters at random spots, then spawns a new cluster at the
 * starting edge three seconds in and every 45 seconds after. Each cloud is a random prefab from
 * Clouds with a random curve from CloudAnimations, and its MapCloud tween carries it to the far
 * edge at its own height.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Map
{
    public class MapCloudController : MonoBehaviour
    {
        public List<GameObject> Clouds = new List<GameObject>();
        public List<AnimationCurve> CloudAnimations;
        public bool easterly;
		
        /// <summary>
        /// Local-space spawn bounds: y from -500 to 620, x at -1200 on the east side and 1200 on
        /// the west.
        /// </summary>
        private float cloudYSouth = -500f;
        private float cloudYNorth = 620f;
        private float cloudXEast = -1200f;
        private float cloudXWest = 1200f;
        private Camera cam;
		
        void Awake ()
        {
            cam = GetComponentInParent<Camera>();
        }
		
        void Start ()
        {
            // Integer Random.Range excludes the max, giving 0, 1 or 2; 0 and 2 are even, so clouds
            // start from the -1200 side about two times in three.
            easterly = Random.Range(0,3) % 2 == 0 ? true : false;
            this.InvokeRepeating("CreateCloudCluster", 3f, 45f);
            this.CreateOnScreenCloudClusters();
        }

        public void CreateCloudCluster()
        {
            var yLevel = Random.Range(this.cloudYSouth, this.cloudYNorth);
            var x = this.easterly ? this.cloudXEast : this.cloudXWest;
            var position = new Vector2(x, yLevel);
            // This is the tween duration, not a speed: 180 to 259 seconds, growing by 1 to 3 per
            // extra cloud so a cluster spreads out.
            float speed = Random.Range(180, 260);
            var animation = this.CloudAnimations[Random.Range(0, this.CloudAnimations.Count)];

            // The integer range excludes 3, so a cluster has one or two clouds.
            var clusterCount = Random.Range(1, 3);
            for (int i = 0; i < clusterCount; i++)
            {
                var cloud = CreateCloud();
                cloud.transform.parent = base.transform;
                // Each cloud steps up to 100 units from the previous one, so a cluster forms a
                // loose chain.
                position = position + (Random.insideUnitCircle * 100);
                cloud.transform.localPosition = new Vector3(position.x, position.y);
                cloud.GetComponent<UISprite>().alpha = Random.Range(0.8f, 1f);

                var script = cloud.GetComponent<MapCloud>();

                speed+=Random.Range(1, 4);

                script.tweenPosition.animationCurve = animation;
                script.tweenPosition.duration = speed;

                script.tweenPosition.from = new Vector3(position.x, position.y);
                script.tweenPosition.to = new Vector3(this.easterly ? this.cloudXWest : this.cloudXEast, position.y);
                script.tweenPosition.dontTweenY = true;
                script.tweenPosition.dontTweenZ = true;
                script.tweenPosition.PlayForward();
            }
        }

        private void CreateOnScreenCloudClusters()
        {
            var clusterCount = Random.Range(1, 3);
            for (int i = 0; i < clusterCount; i++)
            {
                var yLevel = Random.Range(this.cloudYSouth, this.cloudYNorth);
                var x = Random.Range(this.cloudXEast, this.cloudXWest);
                var position = new Vector2(x, yLevel);
                // Duration does not depend on distance, so a cloud starting mid-screen covers its
                // shorter path more slowly.
                float speed = Random.Range(150, 250);
                var animation = this.CloudAnimations[Random.Range(0, this.CloudAnimations.Count)];

                var numberOfOnscreenClouds = Random.Range(1, 4);

                for (int j = 0; j < numberOfOnscreenClouds; j++)
                {
                    var cloud = CreateCloud();
                    var scale = Random.Range(0.7f, 1f);

                    cloud.transform.localScale = new Vector3(scale, scale);
                    cloud.transform.parent = base.transform;
                    position = position + (Random.insideUnitCircle * 100);
                    cloud.transform.localPosition = new Vector3(position.x, position.y);

                    var script = cloud.GetComponent<MapCloud>();

                    speed+=Random.Range(1, 5);

                    script.tweenPosition.animationCurve = animation;
                    script.tweenPosition.duration = speed;
                    script.tweenPosition.from = new Vector3(position.x, position.y);
                    script.tweenPosition.to = new Vector3(this.easterly ? this.cloudXWest : this.cloudXEast, position.y);
                    script.tweenPosition.dontTweenY = true;
                    script.tweenPosition.dontTweenZ = true;
                    script.tweenPosition.PlayForward();
                }
            }
        }

        /// <summary>
        /// Clouds and CloudAnimations must be non-empty, and each prefab needs MapCloud and
        /// UISprite components, which the spawn code reads without null checks.
        /// </summary>
        private GameObject CreateCloud()
        {
            return NGUITools.AddChild(this.gameObject, this.Clouds[Random.Range(0, this.Clouds.Count)]);
        }
    }
}
