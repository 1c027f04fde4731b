/*
 * Reports one completed in-app purchase to the analytics SDK as a single yen-priced item.
 */
using UnityEngine;
using System.Collections.Generic;

public class MobileInsightUtil : MonoBehaviour {

	//購入
	public static void OnPuchase(TProduct buyProduct,bool isIOS)
	{
		MobileInsightCurrency currency = new MobileInsightCurrency();
		currency.SetHardCurrency(MICurrencyType.JPY);
		List<MobileInsightItem> items = new List<MobileInsightItem>() ;

		if(isIOS){
			items.Add(new MobileInsightItem(buyProduct.product_identity,1,int.Parse(buyProduct.price_ios))); 
		}else{
			items.Add(new MobileInsightItem(buyProduct.product_identity,1,int.Parse(buyProduct.price)));
		}
		
		MobileInsight.SendPurchaseEvent(currency, items, string.Empty, true, "2016-08-10", "2030-01-01");
	}
}
