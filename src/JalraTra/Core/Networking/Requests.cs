/*
 * Posts each given key and value as a form field to the URL through a Unity WWW, which starts the
 * request as soon as it is created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalraTra.Core.Networking
{
	public static class Requests
	{
		public static WWW CreatePOSTRequest(string url, Dictionary<string, string> postParameters)
		{
			WWWForm form = new WWWForm();
			foreach (KeyValuePair<string, string> parameter in postParameters)
			{
				form.AddField(parameter.Key, parameter.Value);
			}

			return new WWW(url, form);
		}
	}
}
