// JalraTra core: a request that also carries the status and reason code of a failure, and whether failures are resolved automatically.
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
