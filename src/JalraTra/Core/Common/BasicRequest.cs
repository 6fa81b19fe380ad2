/*
 * Status and ReasonCode can be set only by subclasses; any caller can set ResolveErrors.
 */
namespace JalraTra.Core.Common
{
	public abstract class BasicRequest : Request
	{
		protected BasicRequest()
		{
		}

		public int Status { get; protected set; }

		public int ReasonCode { get; protected set; }

		public bool ResolveErrors { get; set; }
	}
}
