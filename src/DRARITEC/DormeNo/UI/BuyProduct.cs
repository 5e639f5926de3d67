/*
 * One price button: Init activates the object and its button and sets the price text, and BuyMe
 * raises BuyClick, which the purchase windows wire to Buy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.DormeNo.UI
{
    public class BuyProduct : MonoBehaviour
    {
        [SerializeField]
        private Text _price;

        [SerializeField]
        private GameObject _buyButton;

        public event Action BuyClick;

        public void Init(string price)
        {
            gameObject.SetActive(true);
            _buyButton.SetActive(true);
            _price.text = price;
        }

        public void BuyMe()
        {
            if (BuyClick != null)
            {
                BuyClick();
            }
        }
    }
}
