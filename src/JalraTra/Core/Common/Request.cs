/*
 * Base for requests tracked by a State. A new request reads as Error until Activate, which works
 * only once and sets Active; subclasses set the outcome.
 */
namespace JalraTra.Core.Common
{
	public abstract class Request
	{
		public enum State
		{
			Active,
			Success,
			Error,
			Failed
		}

		private bool _Activated;

		protected Request()
		{
			CurrentState = State.Error;
		}

		public State CurrentState { get; protected set; }

		public bool IsError
		{
			get { return CurrentState == State.Error || CurrentState == State.Failed; }
		}

		public string ErrorMessage
		{
			// Gives the type name and state, e.g. "XRequest ended in Failed.".
			get { return IsError ? GetType().Name + " ended in " + CurrentState + "." : null; }
		}

		public bool Activate()
		{
			if (_Activated)
			{
				return false;
			}

			_Activated = true;
			CurrentState = State.Active;
			return true;
		}
	}
}
