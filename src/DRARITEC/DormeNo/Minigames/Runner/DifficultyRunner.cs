using System.Collections.Generic;
using UnityEngine;

namespace DRARITEC.DormeNo.Minigames.Runner
{
    // A level of the runner: how long it lasts, its speed factor and its segments (true while on the track).
    public class Difficulty
    {
        public float time;
        public float koeffSpeed;
        public Dictionary<string, bool> segments = new Dictionary<string, bool>();
    }

    // The runner's levels by index (0 is the tutorial's) and the current one.
    public class DifficultyRunner : MonoBehaviour
    {
        [SerializeField] private float _baseSpeed = 8f;

        public readonly Dictionary<int, Difficulty> Difficulty = new Dictionary<int, Difficulty>();

        public int IndexDifficulty { get; private set; }

        public float Speed
        {
            get { return _baseSpeed * Difficulty[IndexDifficulty].koeffSpeed; }
        }

        public void AddDifficulty(int index, Difficulty difficulty)
        {
            Difficulty.Add(index, difficulty);
        }

        // The last level stays once reached.
        public void IncrementDifficulty()
        {
            if (Difficulty.ContainsKey(IndexDifficulty + 1))
                IndexDifficulty++;
        }

        public void ResetDifficulty()
        {
            IndexDifficulty = 0;
        }
    }
}
