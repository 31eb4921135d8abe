/*
 * Fills a shop button's icon, gold, bonus and price labels in Setup, which must run before a
 * purchase. It then sends the purchase to the shop singleton, either by numeric id (Buy) or by
 * product string id (BuyStringId).
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class IAPButton : MonoBehaviour {

    private int _id;
    private string _idString;

    [SerializeField] private Image _icon;
    [SerializeField] private Text _gold, _bonus, _price;

    public void Setup(int id, Sprite icon, int gold, string price, decimal bonus, string idstring = "") {
        _id = id;

        if (_icon) {
            _icon.sprite = icon;
        }

        if (_gold) {
            if (gold >  0) {
                // The "#,###" format groups thousands, so 12500 shows as "12,500".
                _gold.text = gold.ToString("#,###");
            }
            else {
                _gold.gameObject.SetActive(false);
            }
           
        }

        // An empty idstring keeps any _idString set by an earlier Setup, so BuyStringId would
        // still use the old one.
        if(!string.IsNullOrEmpty(idstring)) {
            _idString = idstring;
        }

        if (_bonus) {
            if(bonus <= 0) {
                _bonus.gameObject.SetActive(false);
            }
            else {
                // The bonus is floored, so 12.7 shows as "12% BONUS".
                _bonus.text = (Math.Floor(bonus)).ToString() + "% BONUS";
            }
            
        }

        if (_price) {
            _price.text = price;
        }
    }

    public void Buy() {
        Shop.Instance.BuyConsumable(_id);
    }

    public void BuyStringId() {
        if (!string.IsNullOrEmpty(_idString)) {
            Shop.Instance.BuyProductID(_idString);
        }
    }
}
