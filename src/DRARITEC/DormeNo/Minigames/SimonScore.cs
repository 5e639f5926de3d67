/*
 * Holds a score label: setting Value rewrites the label text before storing the number, and Start
 * shows 0 when a label is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.DormeNo.Minigames
{
    public class SimonScore : ScorePanel
    {
        [SerializeField]
        private Text _label;
        private int _value;

        public override void Start()
        {
            base.Start();
            if(_label != null)
                _label.text = "0";
        }

        public int Value
        {
            get { return _value; }
            set
            {
                _label.text = string.Format("{0}", value);
                _value = value;
            }
        }

    }
}
