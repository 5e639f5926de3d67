/*
 * Window showing one message; Init sets its label, and other windows open it by the name "Alert".
 */
using DRARITEC.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.DormeNo.UI
{
    public class Alert : Window
    {
        [SerializeField]
        private Text _message;

        public void Init(string message)
        {
            _message.text = message;
        }
    }
}
