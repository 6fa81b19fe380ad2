/*
 * Re-skins every Spine skeleton listed in RoiSpine and RoiSpineAnimations with a costume atlas
 * given by the caller. For each component it builds a new runtime skeleton data asset from the
 * shared textFile and that atlas, and re-initializes the component. It then puts the old track 0
 * entry back and resizes default-skin region attachments to the new atlas's region sizes. The UI
 * SkeletonGraphic array and the world SkeletonAnimation array go through the same steps in turn,
 * and OnChangedOutfit fires once after both are done. LoadNextAtlas and SetRoiTubCostume have
 * empty bodies.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System.Collections.Generic;

public class RoiOutfitSwitcher : MonoBehaviour
{
	public SkeletonGraphic[] RoiSpine;

	public SkeletonAnimation[] RoiSpineAnimations;

	/// <summary>
	/// Skeleton text that every runtime instance is built from; only the atlas changes between
	/// costumes, so attachment names here are what gets looked up in each atlas.
	/// </summary>
	public TextAsset textFile;

	int currentIndex;

	public delegate void BasicDelegate();

	public void Start()
	{
		currentIndex = -1;
	}

	public void LoadNextAtlas()
	{
	}

	/// <summary>
	/// Raised once per successful SwapCostumeFromAtlas call, after both arrays have been rebuilt;
	/// never raised when the atlas is null.
	/// </summary>
	public event BasicDelegate OnChangedOutfit;

	public void SetRoiTubCostume(HostTubView tubRoi)
	{
	}

	/// <summary>
	/// Returns false and touches nothing when atlas is null; otherwise rebuilds every listed
	/// component and returns true.
	/// </summary>
	public bool SwapCostumeFromAtlas(AtlasAsset atlas)
	{
		if(atlas != null)
		{
			for(int i = 0; i< RoiSpine.Length;i++)
			{
				// The state is captured before Initialize(true) replaces it, so its track 0 entry
				// can be set again on the new state, looping, instead of the skeleton coming back
				// with no animation.
				Spine.AnimationState currentState = RoiSpine[i].AnimationState;
				RoiSpine[i].skeletonDataAsset.Clear();
				// The 0.01 scale maps skeleton units to Unity units, and the same scale converts
				// atlas pixel sizes into attachment sizes further down.
				RoiSpine[i].skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(textFile, atlas, true, 0.01f);
				RoiSpine[i].Initialize(true);

				if (currentState != null)
					RoiSpine[i].AnimationState.SetCurrent(0, currentState.GetCurrent(0), true);

				// This loader is used only to look regions up by name in the newly supplied atlas.
				var attachmentLoader = new AtlasAttachmentLoader(new Atlas[] { atlas.GetAtlas() });
				var skeletonData = RoiSpine[i].SkeletonData;
				foreach (var slot in skeletonData.Slots)
				{
					int slotIndex = RoiSpine[i].Skeleton.FindSlotIndex(slot.Name);
					Slot actualSlot = RoiSpine[i].Skeleton.FindSlot(slot.Name);					
					List<string> slotNames = new List<string>();
					// Fills slotNames with every attachment name the default skin holds for this
					// slot index.
					skeletonData.defaultSkin.FindNamesForSlot(slotIndex, slotNames);
					foreach (var slotName in slotNames)
					{
						var targetAttachment = attachmentLoader.FindRegion(slotName);
						// check if exist on loaded atlas 
						if (targetAttachment == null) continue;
						var attachment = skeletonData.defaultSkin.GetAttachment(slotIndex, slotName) as RegionAttachment;
						if (attachment != null)
						{
							// Region size times the asset scale, e.g. a 200 × 50 pixel region
							// becomes 2 × 0.5; UpdateOffset then recomputes the quad corners from
							// the new width and height.
							attachment.Width = targetAttachment.width * RoiSpine[i].skeletonDataAsset.scale;
							attachment.height = targetAttachment.height * RoiSpine[i].skeletonDataAsset.scale;
							attachment.UpdateOffset();
						}
					}
				}
			}

			// Same rebuild for the SkeletonAnimation components, except the skeleton data is read
			// through GetSkeletonData(false).
			for(int j = 0; j< RoiSpineAnimations.Length;j++)
			{
				Spine.AnimationState currentState = RoiSpineAnimations[j].AnimationState;

				RoiSpineAnimations[j].skeletonDataAsset.Clear();

				RoiSpineAnimations[j].skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(textFile, atlas, true, 0.01f);
				RoiSpineAnimations[j].Initialize(true);
				if (currentState != null)
					RoiSpineAnimations[j].AnimationState.SetCurrent(0, currentState.GetCurrent(0), true);

				var attachmentLoader = new AtlasAttachmentLoader(new Atlas[] { atlas.GetAtlas() });
				var skeletonData = RoiSpineAnimations[j].SkeletonDataAsset.GetSkeletonData(false);
				foreach (var slot in skeletonData.Slots)
				{
					int slotIndex = RoiSpineAnimations[j].Skeleton.FindSlotIndex(slot.Name);
					Slot actualSlot = RoiSpineAnimations[j].Skeleton.FindSlot(slot.Name);					
					List<string> slotNames = new List<string>();
					skeletonData.defaultSkin.FindNamesForSlot(slotIndex, slotNames);
					foreach (var slotName in slotNames)
					{
						var targetAttachment = attachmentLoader.FindRegion(slotName);
						// check if exist on loaded atlas 
						if (targetAttachment == null) continue;
						var attachment = skeletonData.defaultSkin.GetAttachment(slotIndex, slotName) as RegionAttachment;
						if (attachment != null)
						{
							attachment.Width = targetAttachment.width * RoiSpineAnimations[j].skeletonDataAsset.scale;
							attachment.height = targetAttachment.height * RoiSpineAnimations[j].skeletonDataAsset.scale;
							attachment.UpdateOffset();
						}
					}
				}
			}
			// The null check keeps the call from throwing when nothing has subscribed.
			if(OnChangedOutfit != null)OnChangedOutfit();
			return true;
		}

		return false;
	}
}
