using System.Collections.Generic;
using DRARITEC.Generic.Extensions;
using UnityEngine;

namespace DRARITEC.DormeNo.Minigames.Runner
{
    // A segment's scenery: each slot is one decor variant (one copy per block of the segment); a shown
    // segment shows one variant picked at random.
    public class DecorController : MonoBehaviour
    {
        private readonly List<List<GameObject>> _slots = new List<List<GameObject>>();

        public void CreateDecors(int count)
        {
            while (_slots.Count < count)
                _slots.Add(new List<GameObject>());
        }

        public void AddDecor(int index, GameObject decor)
        {
            decor.SetActive(false);
            _slots[index].Add(decor);
        }

        public void EnableDecor()
        {
            if (_slots.Count == 0)
                return;
            _slots.RandomElement().ForEach(d => d.SetActive(true));
        }

        public void DisableDecor()
        {
            _slots.ForEach(slot => slot.ForEach(d => d.SetActive(false)));
        }
    }
}
