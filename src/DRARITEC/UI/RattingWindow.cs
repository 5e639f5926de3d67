using System;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.UI
{
    /// <summary>
    /// A question with Ok and Cancel buttons; the buttons only report, the listener decides what follows.
    /// </summary>
    public class RattingWindow : Window
    {
        [SerializeField]
        private Text _messageText;

        [SerializeField]
        private Button _okButton;

        [SerializeField]
        private Button _cancelButton;

        public event Action<Window> OnOkClick;
        public event Action<Window> OnCancelClick;

        public override void Awake()
        {
            base.Awake();
            _okButton.onClick.AddListener(() => { if (OnOkClick != null) OnOkClick(this); });
            _cancelButton.onClick.AddListener(() => { if (OnCancelClick != null) OnCancelClick(this); });
        }

        public void SetMesssageText(string text)
        {
            _messageText.text = text;
        }
    }
}
