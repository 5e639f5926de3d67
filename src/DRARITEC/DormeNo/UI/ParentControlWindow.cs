using System;
using DRARITEC.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.DormeNo.UI
{
    // The parental gate: a grown-up types a birth year on the digit buttons and presses Ok; the age
    // is confirmed for a year 18 or more years back. Ok and the close button both close the window.
    public class ParentControlWindow : Window
    {
        private const int AdultAge = 18;

        [SerializeField]
        private Text _yearText;

        private string _year = string.Empty;

        public bool IsAgeConfirmed { get; private set; }

        public void OnDigitClick(int digit)
        {
            if (_year.Length < 4)
                _year += digit;
            _yearText.text = _year;
        }

        public void OnOkClick()
        {
            int year = _year.Length == 4 ? int.Parse(_year) : 0;
            IsAgeConfirmed = year > 1900 && DateTime.Now.Year - year >= AdultAge;
            Close();
        }

        public void OnCloseClick()
        {
            Close();
        }
    }
}
