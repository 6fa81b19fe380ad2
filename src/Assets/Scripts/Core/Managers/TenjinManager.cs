/*
 * Forwards analytics events and purchase transactions to a Tenjin instance that the singleton
 * fetches with its API key and connects once, in Init. Numbers and bools go out as
 * invariant-culture integer text, so every SendEvent overload ends in the string form.
 */
using System.Globalization;
using JalraTra.Core.Common;
using UnityEngine;

public class TenjinManager : Singleton<TenjinManager>
{
	[SerializeField]
	private string _ApiKey = string.Empty;

	private BaseTenjin _Tenjin;

	protected override void Init()
	{
		base.Init();

		_Tenjin = Tenjin.getInstance(_ApiKey);
		_Tenjin.Connect();
	}

	public void SendEvent(string name, int value)
	{
		_Tenjin.SendEvent(name, value.ToString(CultureInfo.InvariantCulture));
	}

	public void SendEvent(string name, double value)
	{
		// Math.Round rounds halves to even: 2.5 sends "2", 3.5 sends "4".
		SendEvent(name, (int)System.Math.Round(value));
	}

	public void SendEvent(string name, bool value)
	{
		SendEvent(name, value ? 1 : 0);
	}

	public void SendEvent(string name, string value)
	{
		_Tenjin.SendEvent(name, value);
	}

	public void SendMilestone(string name)
	{
		_Tenjin.SendEvent(name);
	}

	public void RegisterTransaction(string productId, string currencyCode, int quantity, float unitPrice)
	{
		_Tenjin.Transaction(productId, currencyCode, quantity, unitPrice, null, null, null);
	}
}
