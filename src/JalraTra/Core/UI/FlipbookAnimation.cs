/*
 * Cycles through Sprites at FramesPerSecond on this object's SpriteRenderer, Image or both, and
 * raises OnComplete each time it wraps back to the first sprite. Start shows frame 0; Update adds
 * up elapsed time and advances at most one frame per call.
 */
namespace JalraTra.Core.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	
	public class FlipbookAnimation : MonoBehaviour
	{
		//=-----------------------------------------------------------------------------
		// Delegates
		//=-----------------------------------------------------------------------------
		public delegate void FlipbookAnimationDelegate();

		//=-----------------------------------------------------------------------------
		// Members
		//=-----------------------------------------------------------------------------
		public int FramesPerSecond = 30;
		public Sprite[] Sprites = new Sprite[0];
		
		private int _FramesPerSecond;
		private int _CurrentFrame;
		private float _FrameDuration;
		private float _CurrentTime;
		private SpriteRenderer _SpriteRenderer;
		private Image _Image;

		//=-----------------------------------------------------------------------------
		// Events
		//=-----------------------------------------------------------------------------
		public event FlipbookAnimationDelegate OnComplete;

		//=-----------------------------------------------------------------------------
		// Methods
		//=-----------------------------------------------------------------------------
		
		// Called by Unity when this game object starts.
		private void Start ()
		{
			_SpriteRenderer = GetComponent<SpriteRenderer>();
			_Image = GetComponent<Image>();

			SetFrame(0);
		}
		
		// Called by Unity each game update.
		private void Update ()
		{
			// Picks up runtime changes to FramesPerSecond; the cached rate starts at 0, so the
			// first Update computes _FrameDuration.
			if (FramesPerSecond != _FramesPerSecond)
				SetFrameRate(FramesPerSecond);
			_CurrentTime += Time.deltaTime;

			if (_CurrentTime >= _FrameDuration)
			{
				// Leftover time carries over; e.g. at 30 fps (about 0.033 s per frame) a 0.05 s
				// update advances one frame and keeps about 0.017 s.
				_CurrentTime -= _FrameDuration;
				_CurrentFrame++;

				if (_CurrentFrame >= Sprites.Length)
				{
					_CurrentFrame = 0;
					if (OnComplete != null)
						OnComplete();
				}
				
				SetFrame(_CurrentFrame);
			}
		}

		private void SetFrame (int frameNumber)
		{
			// Out-of-range frames are ignored and the current sprite stays.
			if (frameNumber < Sprites.Length)
			{
				Sprite newSprite = Sprites[frameNumber];
				SetSpriteRenderer(newSprite);
				SetImage(newSprite);
			}
		}

		private void SetSpriteRenderer (Sprite newSprite)
		{
			// Either component may be missing, so each setter skips when its own is absent.
			if (_SpriteRenderer == null)
				return;
			_SpriteRenderer.sprite = newSprite;
		}
		
		private void SetImage (Sprite newSprite)
		{
			if (_Image == null)
				return;
			_Image.sprite = newSprite;
		}

		private void SetFrameRate (int newFramesPerSecond)
		{
			_FramesPerSecond = newFramesPerSecond;
			_FrameDuration = 1.0f / _FramesPerSecond;
		}
	}
}
