/*
 * Gives this object's Image, Text and SpriteRenderer their own copies of their current materials,
 * once, so later material changes affect only this object.
 */
namespace JalraTra.Core.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	
	public class InstantiateMaterial : MonoBehaviour
	{
		private bool _Instantiated;
		
		//=-----------------------------------------------------------------------------
		// Methods
		//=-----------------------------------------------------------------------------
		
		// Called by Unity when this game object starts.
		private void Start ()
		{
			Instantiate();
		}

		public void Instantiate ()
		{
			if (! _Instantiated)
			{
				_Instantiated = true;

				Image image = GetComponent<Image>();
				if (image && image.material)
					image.material = Instantiate(image.material);

				Text text = GetComponent<Text>();
				if (text && text.material)
					text.material = Instantiate(text.material);

				SpriteRenderer sr = GetComponent<SpriteRenderer>();
				if (sr && sr.sharedMaterial)
				{
					// Renderer.material is meant for play mode, so outside it the copy is assigned
					// through sharedMaterial.
					if (Application.isPlaying)
						sr.material = Instantiate(sr.sharedMaterial);
					else
						sr.sharedMaterial = Instantiate(sr.sharedMaterial);
				}
			}
		}
	}
}
