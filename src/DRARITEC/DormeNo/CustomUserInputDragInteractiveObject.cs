/*
 * A drag interactive object that, on every Start after the base setup, writes 1 to the PlayerPrefs
 * key named by _name.
 */
using UnityEngine;

namespace DRARITEC.DormeNo
{
    public class CustomUserInputDragInteractiveObject : UserInputDragInteractiveObject
    {
        [SerializeField]
        private string _name;

        public override void Start()
        {
            base.Start();

            PlayerPrefs.SetInt(_name, 1);
        }    
    }
}
