// Stand-in for the Tenjin SDK (Tenjin, BaseTenjin): each attribution event is written to the log; nothing leaves the machine.
using System.Collections.Generic;
using UnityEngine;

public static class Tenjin
{
	private static readonly Dictionary<string, BaseTenjin> _Instances = new Dictionary<string, BaseTenjin>();

	public static BaseTenjin getInstance(string apiKey)
	{
		BaseTenjin instance;
		if (!_Instances.TryGetValue(apiKey ?? "", out instance))
		{
			instance = new BaseTenjin();
			_Instances.Add(apiKey ?? "", instance);
		}
		return instance;
	}
}

public class BaseTenjin
{
	internal BaseTenjin()
	{
	}

	public void Connect()
	{
		Debug.Log("[Tenjin] Connect");
	}

	public void SendEvent(string eventName)
	{
		Debug.Log("[Tenjin] Event " + eventName);
	}

	public void SendEvent(string eventName, string eventValue)
	{
		Debug.Log("[Tenjin] Event " + eventName + " = " + eventValue);
	}

	/// <summary>
	/// This stub ignores receipt and signature, which the Tenjin SDK sends on for purchase
	/// validation.
	/// </summary>
	public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
	{
		Debug.Log("[Tenjin] Transaction " + productId + " x" + quantity + " at " + unitPrice + " " + currencyCode + (transactionId != null ? " [" + transactionId + "]" : ""));
	}
}
