/*
 * Shows one consumable in the currency shop: the coins it awards, an optional percentage-free
 * label and its local price, and sends buy presses to P_PurchaseManager. Initialise must run
 * before a press can buy anything, because until then the product ID holds a placeholder that the
 * buy handler rejects. Both methods read P_PurchaseManager.instance.m_Initialised, so the price
 * and buy button depend on the manager's state.
 */
using UnityEngine.UI;
using I2.Loc;
using UnityEngine;



public class UICurrencyShopEntry : UIGroup
{
	// Variables
	[SerializeField] Text m_TextConsumableNumCoinsAwarded;
	[SerializeField] Text m_TextPercentageFree;
	[SerializeField] Localize m_LocalizeConsumablePercentageFree;
	[SerializeField] LocalizationParamsManager m_ParamsManagerPercentageFree;
	[SerializeField] Text m_TextConsumableCashCost;
	[SerializeField] Button m_ButtonBuyConsumable;
	
	/// <summary>
	/// Placeholder string that Button_BuyConsumable compares against, so it must match the check
	/// there exactly.
	/// </summary>
	string m_ProductID = "NoProductIDSet";

	// Functions
	protected override void Awake()
	{
		base.Awake();
		Util.WarnIfObjectNull(() => m_TextConsumableNumCoinsAwarded);
		Util.WarnIfObjectNull(() => m_LocalizeConsumablePercentageFree);
		Util.WarnIfObjectNull(() => m_ParamsManagerPercentageFree);
		Util.WarnIfObjectNull(() => m_TextConsumableCashCost);
		Util.WarnIfObjectNull(() => m_ButtonBuyConsumable);
	}
	
	public void Initialise(string productID, int coinsAwarded, int percentageFree)
	{
		Debug.Log("Attempting to initialise shop entry: " + this.name +" with productID: " + productID + ", coinsAwarded: " + coinsAwarded + ", percentageFree: " + percentageFree);

		if(P_PurchaseManager.instance.m_Initialised == false)
		{
			Debug.LogWarning("Trying to initialise a currency shop entry but the Purchase manager isn't initialised");
		}

		// Assign the product ID
		m_ProductID = productID;

		// Set the coins awarded to play for each time the button is pushed
		m_TextConsumableNumCoinsAwarded.text = "+" + coinsAwarded;

		// Show the percentage larger super premium coin shots will give player            
		if(percentageFree == 0)
		{
			// Only zero hides the label; a negative value still shows it.
			m_TextPercentageFree.enabled = false;
		}
		else
		{
			m_TextPercentageFree.enabled = true;
			m_LocalizeConsumablePercentageFree.SetTerm(Constants.m_LKEY_MainMenu_CurrencyShop_PercentFree);
			// The value goes in as plain text, so 25 becomes "25" inside the localised term set on
			// the line above.
			m_ParamsManagerPercentageFree.SetParameterValue(Constants.m_LOC_Param_PercentageExtra, percentageFree.ToString(), true);
		}

		// Set the display pricing for how much the real world cost of the coin shot is
		if(P_PurchaseManager.instance.m_Initialised == false)
		{
			m_TextConsumableCashCost.text = "N/A";
			// With the manager not ready, the price shows "N/A" and the Button component is
			// disabled.
			m_ButtonBuyConsumable.enabled = false;
		}
		else
		{
			m_TextConsumableCashCost.text = P_PurchaseManager.instance.GetLocalisedPriceString(productID);
			m_ButtonBuyConsumable.enabled = true;
		}
		
		Debug.Log("Just initialised shop entry: " + this.name +" with productID: " + productID + ", coinsAwarded: " + coinsAwarded + ", percentageFree: " + percentageFree);
	}
	
	public void Button_BuyConsumable()
	{
		if(m_ProductID == "NoProductIDSet")
		{
			Debug.LogError("No Product ID has been setup for shop entry. Aborting.");
			return;
		}
		
		Debug.Log("Buy Consumable button has been pressed");
		
		// The manager is checked again here, since its state may have changed since Initialise
		// ran.
		if(P_PurchaseManager.instance.m_Initialised == true)
		{
			P_PurchaseManager.instance.BuyProductID(m_ProductID);
		}
		else
		{
			Debug.LogWarning("Cannot buy consumable - P_PurchaseManager not initialised.");
		}
	}
}
