// Stand-in for the Spine runtime (namespace Spine): no skeleton data; every animation is a named entry that completes after AnimationState.StandInDuration and raises Complete; skeletons and slots hold the values set (flip, colours); skins hold none.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
	public class Animation
	{
		public string name;

		public Animation(string name)
		{
			this.name = name;
		}
	}

	public class TrackEntry
	{
		public Animation animation;

		public Animation Animation { get { return animation; } }
		public bool Loop { get; set; }
		public float TrackTime { get; set; }
		public float AnimationEnd { get; set; }
		public bool IsComplete { get { return TrackTime >= AnimationEnd; } }
	}

	public class AnimationState
	{
		// Game seconds every stand-in animation lasts (per loop): past the game's longest wait on one, TimeWarpProductItem's 1.75 s
		// (and ScenarioView's tub entry, whose burst must start after the flybys are cleared at 0.9 s).
		public const float StandInDuration = 2f;

		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		private readonly List<TrackEntry> _Tracks = new List<TrackEntry>();

		public event TrackEntryDelegate Complete;

		public float TimeScale { get; set; } = 1f;

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			TrackEntry entry = new TrackEntry { animation = new Animation(animationName), Loop = loop, AnimationEnd = StandInDuration };
			SetCurrent(trackIndex, entry, true);
			return entry;
		}

		public void SetCurrent(int index, TrackEntry current, bool interrupt)
		{
			while (_Tracks.Count <= index)
			{
				_Tracks.Add(null);
			}
			_Tracks[index] = current;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < _Tracks.Count ? _Tracks[trackIndex] : null;
		}

		// Complete is raised when an entry reaches its end, and at the end of every cycle for a looping one.
		public void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < _Tracks.Count; i++)
			{
				TrackEntry entry = _Tracks[i];
				if (entry == null)
				{
					continue;
				}
				float before = entry.TrackTime;
				entry.TrackTime += delta;
				float end = entry.AnimationEnd;
				bool completed = entry.Loop
					? end > 0f && Math.Floor(entry.TrackTime / end) > Math.Floor(before / end)
					: before < end && entry.TrackTime >= end;
				if (completed && Complete != null)
				{
					Complete(entry);
				}
			}
		}
	}

	public class SlotData
	{
		public string name;
		public float r = 1f, g = 1f, b = 1f, a = 1f;

		public SlotData(string name)
		{
			this.name = name;
		}

		public string Name { get { return name; } }
	}

	public class Slot
	{
		public SlotData data;

		public Slot(SlotData data)
		{
			this.data = data;
			R = data.r;
			G = data.g;
			B = data.b;
			A = data.a;
		}

		public SlotData Data { get { return data; } }
		public float R { get; set; }
		public float G { get; set; }
		public float B { get; set; }
		public float A { get; set; }

		public void SetColor(Color color)
		{
			R = color.r;
			G = color.g;
			B = color.b;
			A = color.a;
		}
	}

	public class Attachment
	{
	}

	public class RegionAttachment : Attachment
	{
		public float height;

		public float Width { get; set; }

		public void UpdateOffset()
		{
		}
	}

	// No attachments: a skin lists no names and gives no attachment.
	public class Skin
	{
		public void FindNamesForSlot(int slotIndex, List<string> names)
		{
		}

		public Attachment GetAttachment(int slotIndex, string name)
		{
			return null;
		}
	}

	// Skins and slots asked for by name exist: they are made on first request.
	public class SkeletonData
	{
		public Skin defaultSkin = new Skin();

		private readonly List<SlotData> _Slots = new List<SlotData>();
		private readonly Dictionary<string, Skin> _Skins = new Dictionary<string, Skin>();

		public List<SlotData> Slots { get { return _Slots; } }

		public Skin FindSkin(string skinName)
		{
			Skin skin;
			if (!_Skins.TryGetValue(skinName, out skin))
			{
				skin = skinName == "default" ? defaultSkin : new Skin();
				_Skins.Add(skinName, skin);
			}
			return skin;
		}

		internal SlotData FindOrAddSlot(string slotName)
		{
			SlotData slot = _Slots.Find(x => x.name == slotName);
			if (slot == null)
			{
				slot = new SlotData(slotName);
				_Slots.Add(slot);
			}
			return slot;
		}
	}

	public class Skeleton
	{
		public SkeletonData data;
		public List<Slot> slots;
		public bool flipX;

		public Skeleton(SkeletonData data)
		{
			this.data = data;
			slots = data.Slots.ConvertAll(x => new Slot(x));
		}

		public SkeletonData Data { get { return data; } }
		public List<Slot> Slots { get { return slots; } }
		public bool FlipX { get { return flipX; } set { flipX = value; } }
		public float R { get; set; } = 1f;
		public float G { get; set; } = 1f;
		public float B { get; set; } = 1f;
		public float A { get; set; } = 1f;

		public void SetSkin(string skinName)
		{
		}

		public void SetSkin(Skin newSkin)
		{
		}

		public void SetBonesToSetupPose()
		{
		}

		public void SetColor(Color color)
		{
			R = color.r;
			G = color.g;
			B = color.b;
			A = color.a;
		}

		public Slot FindSlot(string slotName)
		{
			return slots[FindSlotIndex(slotName)];
		}

		public int FindSlotIndex(string slotName)
		{
			int index = slots.FindIndex(x => x.data.name == slotName);
			if (index < 0)
			{
				slots.Add(new Slot(data.FindOrAddSlot(slotName)));
				index = slots.Count - 1;
			}
			return index;
		}
	}

	public class AtlasRegion
	{
		public int width, height;
	}

	// Regions asked for by name exist (empty, 0×0).
	public class Atlas
	{
		private readonly Dictionary<string, AtlasRegion> _Regions = new Dictionary<string, AtlasRegion>();

		public AtlasRegion FindRegion(string name)
		{
			AtlasRegion region;
			if (!_Regions.TryGetValue(name, out region))
			{
				region = new AtlasRegion();
				_Regions.Add(name, region);
			}
			return region;
		}
	}

	public class AtlasAttachmentLoader
	{
		private readonly Atlas[] _Atlases;

		public AtlasAttachmentLoader(params Atlas[] atlasArray)
		{
			_Atlases = atlasArray;
		}

		public AtlasRegion FindRegion(string name)
		{
			return _Atlases.Length > 0 ? _Atlases[0].FindRegion(name) : null;
		}
	}
}
