/*
 * A score label that shows Value plus AddValue. Changing AddValue alone does not refresh the text;
 * only setting Value does.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace DRARITEC.DormeNo
{
    public class RunnerScore : MonoBehaviour
    {
        [SerializeField] private Text _label;

        public int AddValue;
        private int _value;

        // Use this for initialization
        void Start()
        {
            _label.text = "0";
        }

        public int Value
        {
            get
            {
                return _value;
            }

            set
            {
                _label.text = string.Format("{0}", AddValue + value);
                _value = value;
            }
        }
    }
}
