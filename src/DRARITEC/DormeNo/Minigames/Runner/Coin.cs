using UnityEngine;

namespace DRARITEC.DormeNo.Minigames.Runner
{
    // A coin on a segment; taken coins come back when their segment is used again.
    public class Coin : MonoBehaviour
    {
        [SerializeField] private GameObject _view;

        public void SetHeight(float height)
        {
            var p = transform.position;
            transform.position = new Vector3(p.x, height, p.z);
        }

        public void OnPlayerCollision()
        {
            _view.SetActive(false);
            GetComponent<Collider>().enabled = false;
        }

        private void OnEnable()
        {
            _view.SetActive(true);
            GetComponent<Collider>().enabled = true;
        }
    }
}
