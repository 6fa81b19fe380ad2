/*
 * A Graphic that builds an empty mesh and ignores dirty calls, so it can receive UI raycasts while
 * drawing nothing and never asking for rebuilds.
 */
namespace JalraTra.Core.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	
	public class InputTarget : Graphic
	{
		//=-----------------------------------------------------------------------------
		// Methods
		//=-----------------------------------------------------------------------------
		public override void SetMaterialDirty ()
		{

		}

		public override void SetVerticesDirty ()
		{

		}

		protected override void OnPopulateMesh (VertexHelper vh)
		{
			vh.Clear();
		}
	}
}
