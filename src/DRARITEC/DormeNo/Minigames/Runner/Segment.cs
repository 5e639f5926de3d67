/*
 * A runner track segment with decor, obstacle and coin groups, per-placement data and an assigned
 * PathRunner. DisableSegment destroys instantiated copies, whose names contain Clone. Any other
 * segment is kept for reuse: its decor is disabled, every obstacle child is turned back on and the
 * object is deactivated.
 */
using System;
using UnityEngine;


namespace DRARITEC.DormeNo.Minigames.Runner
{
    public class Segment : MonoBehaviour
    {
        public DecorController decorController;
        public GameObject obstacles;
        public GameObject coins;

        [NonSerialized]
        public float PositonX;
        [NonSerialized]
        public int Length;
        [NonSerialized]
        public int Difficulty;
        [NonSerialized]
        public string Decor;

        private PathRunner _path;

        public void DisableSegment()
        {
            if (name.Contains("Clone"))
            {
                Destroy(gameObject);
            }
            else
            {
                decorController.DisableDecor();

                var obstaclesT = transform.FindChild("Obstacles");
                foreach (Transform o in obstaclesT)
                {
                    o.gameObject.SetActive(true);
                }

                gameObject.SetActive(false);
            }
        }

        public void SetPath(PathRunner path)
        {
            _path = path;
        }

        public PathRunner GetPath()
        {
            return _path;
        }
    }
}
