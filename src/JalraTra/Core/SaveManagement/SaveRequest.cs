using UnityEngine;

using JalraTra.Core.Common;

namespace JalraTra.Core.SaveManagement
{
	/// <summary>
	/// A request related to saving / loading data.
	/// </summary>
	public abstract class SaveRequest : BasicRequest
	{
		#region Constructors
		protected SaveRequest()
		{
		}
		#endregion
		
		#region Protected Methods
		/// <summary>
		/// Handles success in your custom request. If this is not called,
		/// then the request will end up defaulting to an error.
		/// </summary>
		protected void SetSuccess()
		{
			CurrentState = State.Success;
		}
		
		/// <summary>
		/// Status and ReasonCode are stored either way. Failed is used only when automatic handling
		/// is requested and ResolveErrors is on; otherwise the state is Error.
		/// </summary>
		protected void SetFailed(int status, int reasonCode, bool automateErrorHandling = true)
		{
			Status = status;
			ReasonCode = reasonCode;

            if (automateErrorHandling == true && ResolveErrors == true) {
                CurrentState = State.Failed;
            } else {
                CurrentState = State.Error;
            }
		}
		#endregion
	}
}
