// Stand-in for the Spine runtime's Unity components (Spine.Unity): skeleton components that run Spine's stand-in animation state on the engine's frames.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		public float scale = 0.01f;

		[NonSerialized]
		private SkeletonData _Data;

		/// <summary>
		/// The file, the atlas asset and initialize are ignored here. Spine's own method builds the
		/// skeleton data from them, but this one returns an asset whose data is an empty
		/// SkeletonData.
		/// </summary>
		public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, AtlasAsset atlasAsset, bool initialize, float scale = 0.01f)
		{
			SkeletonDataAsset asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			asset.scale = scale;
			return asset;
		}

		public void Clear()
		{
			_Data = null;
		}

		public SkeletonData GetSkeletonData(bool quiet)
		{
			return _Data ?? (_Data = new SkeletonData());
		}
	}

	public class AtlasAsset : ScriptableObject
	{
		[NonSerialized]
		private Atlas _Atlas;

		public Atlas GetAtlas()
		{
			return _Atlas ?? (_Atlas = new Atlas());
		}
	}

	// One component's skeleton and animation state ([NonSerialized] in the components, so a clone makes its own).
	internal sealed class SkeletonRig
	{
		public readonly Skeleton Skeleton;
		public readonly AnimationState State = new AnimationState();

		// A skeleton starts on a one-shot "animation", so waits on a scene's animation end.
		public SkeletonRig(SkeletonDataAsset asset)
		{
			Skeleton = new Skeleton(asset != null ? asset.GetSkeletonData(false) : new SkeletonData());
			State.SetAnimation(0, "animation", false);
		}
	}

	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;

		[NonSerialized]
		private SkeletonRig _Rig;

		public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
		public Skeleton skeleton { get { return Rig.Skeleton; } }
		public Skeleton Skeleton { get { return Rig.Skeleton; } }

		internal SkeletonRig Rig
		{
			get
			{
				Initialize(false);
				return _Rig;
			}
		}

		public void Initialize(bool overwrite)
		{
			if (overwrite || _Rig == null)
			{
				_Rig = new SkeletonRig(skeletonDataAsset);
			}
		}
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		public float timeScale = 1f;

		public AnimationState state { get { return Rig.State; } }
		public AnimationState AnimationState { get { return Rig.State; } }

		public void Update()
		{
			Update(Time.deltaTime);
		}

		public void Update(float deltaTime)
		{
			// Only the animation state moves on. The spine-unity component also applies that state
			// to the skeleton's pose, which nothing here does.
			Rig.State.Update(deltaTime * timeScale);
		}
	}

	public class SkeletonGraphic : MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset;

		[NonSerialized]
		private SkeletonRig _Rig;

		public Skeleton Skeleton { get { return Rig.Skeleton; } }
		public AnimationState AnimationState { get { return Rig.State; } }
		public SkeletonData SkeletonData { get { return Rig.Skeleton.Data; } }

		private SkeletonRig Rig
		{
			get
			{
				Initialize(false);
				return _Rig;
			}
		}

		public void Initialize(bool overwrite)
		{
			if (overwrite || _Rig == null)
			{
				_Rig = new SkeletonRig(skeletonDataAsset);
			}
		}

		public void Update()
		{
			Update(Time.deltaTime);
		}

		public void Update(float deltaTime)
		{
			AnimationState.Update(deltaTime);
		}
	}
}
