// Stand-in for the host's sequence-editing commands (Braveren.PinnacleServices.Commands.Sequence) that the stop-motion
// screen runs on its sequence: insert, delete and replace frames (the clips of track 1), crop, smooth, set the video
// format. Each acts on the open document's sequence (see DocumentManager); no effect is rendered here: the crop keeps its
// size actions on the clips, the smooth sets the pictures' lengths.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;

namespace Braveren.PinnacleServices.Commands.Sequence
{
	public enum SequenceEditMode { Scratch, Accumulate }

	/// <summary>A command on one sequence.</summary>
	public interface ISequenceCommand
	{
		void SetSequence(uint sequenceId);
		void SetEditMode(SequenceEditMode editMode);
	}

	/// <summary>The clip at nClipIndex is to show newFileName from tRecIn on.</summary>
	public class ReplaceParam
	{
		public string newFileName;
		public int nClipIndex;
		public double tRecIn;
	}

	public enum OperatorInterpolationActionType { ParameterValueChanged }

	/// <summary>Sets an effect parameter (ParameterID) to the value of a keyframe.</summary>
	public class OperatorInterpolationAction
	{
		public Keyframe key;
		public int ParameterID;
		public OperatorInterpolationActionType type;
	}

	/// <summary>An effect operator: the effect, its property and its operator.</summary>
	public class OperatorId
	{
		public OperatorId(Guid effectId, Guid propertyId, Guid operatorId)
		{
			EffectId = effectId;
			PropertyId = propertyId;
			OperatorGuid = operatorId;
		}

		public Guid EffectId { get; private set; }
		public Guid PropertyId { get; private set; }
		public Guid OperatorGuid { get; private set; }
	}

	/// <summary>The size actions that crop the clip at ClipIndex over EffectDuration.</summary>
	public class DealCropParam
	{
		public uint ClipIndex { get; set; }
		public OperatorInterpolationAction[] Actions { get; set; }
		public MTime EffectDuration { get; set; }
	}

	public interface ISequenceStopMotionInsertFrame : ISequenceCommand
	{
		int nPos { get; set; }
		double FrameLenth { get; set; }
		int FramesPerImage { get; set; }
		IList<string> FileList { get; set; }
	}

	public interface ISequenceStopMotionDeleteFrame : ISequenceCommand
	{
		List<int> DeleteList { get; set; }
	}

	public interface ISequenceStopMotionReplaceClip : ISequenceCommand
	{
		double FrameLenth { get; set; }
		int ImageDuration { get; set; }
		List<ReplaceParam> ReplaceList { get; set; }
	}

	public interface ISequenceStopMotionDealCropCommand : ISequenceCommand
	{
		List<DealCropParam> Params { get; set; }
		MTime KeySnapTolerance { get; set; }
		Guid Property { get; set; }
	}

	public interface ISequenceStopMotionSmoothCommand : ISequenceCommand
	{
		MTime KeySnapTolerance { get; set; }
		OperatorId SmoothEffect { get; set; }
		bool DoSmooth { get; set; }
		OperatorInterpolationAction[] Action { get; set; }
		MTime FrameLenth { get; set; }
		MTime TransitionDuration { get; set; }
		MTime ClipDuration { get; set; }
		List<int> ImageList { get; set; }
	}

	public interface ISetVideoFormatCommand
	{
		VideoFormat VideoFormat { get; set; }
		void SetObject(uint objectId);
	}

	/// <summary>A stop-motion command: it edits the clips of the frames' track (track 1) of its sequence, if that is open.</summary>
	public abstract class StopMotionCommand : ISequenceCommand, IEditCommand
	{
		uint _sequenceId;

		public void SetSequence(uint sequenceId)
		{
			_sequenceId = sequenceId;
		}

		/// <summary>How the edit merges into the undo history; no history is kept here.</summary>
		public void SetEditMode(SequenceEditMode editMode)
		{
		}

		public void Execute()
		{
			SequenceObject sequence = DocumentManager.FindOpenSequence(_sequenceId);
			if (sequence == null || sequence.GetTrackCount() < 2)
			{
				return;
			}
			List<SequenceClip> clips = new List<SequenceClip>(sequence.Tracks[1].Clips);
			Edit(clips);
			sequence.SetClips(1, clips);
		}

		protected abstract void Edit(List<SequenceClip> clips);
	}

	/// <summary>Inserts a clip per file at nPos, each FramesPerImage frames long.</summary>
	public class SequenceStopMotionInsertFrame : StopMotionCommand, ISequenceStopMotionInsertFrame
	{
		public int nPos { get; set; }
		public double FrameLenth { get; set; }
		public int FramesPerImage { get; set; }
		public IList<string> FileList { get; set; }

		protected override void Edit(List<SequenceClip> clips)
		{
			clips.InsertRange(Math.Max(0, Math.Min(nPos, clips.Count)), FileList.Select(file => new SequenceClip(file, FramesPerImage * FrameLenth)).ToList());
		}
	}

	public class SequenceStopMotionDeleteFrame : StopMotionCommand, ISequenceStopMotionDeleteFrame
	{
		public List<int> DeleteList { get; set; }

		protected override void Edit(List<SequenceClip> clips)
		{
			foreach (int index in DeleteList.Where(index => index >= 0 && index < clips.Count).Distinct().OrderByDescending(index => index))
			{
				clips.RemoveAt(index);
			}
		}
	}

	/// <summary>Puts a clip of the new file, ImageDuration frames long, in the place of each clip named.</summary>
	public class SequenceStopMotionReplaceClip : StopMotionCommand, ISequenceStopMotionReplaceClip
	{
		public double FrameLenth { get; set; }
		public int ImageDuration { get; set; }
		public List<ReplaceParam> ReplaceList { get; set; }

		protected override void Edit(List<SequenceClip> clips)
		{
			foreach (ReplaceParam replace in ReplaceList.Where(replace => replace.nClipIndex >= 0 && replace.nClipIndex < clips.Count))
			{
				clips[replace.nClipIndex] = new SequenceClip(replace.newFileName, ImageDuration * FrameLenth);
			}
		}
	}

	public class SequenceStopMotionDealCropCommand : StopMotionCommand, ISequenceStopMotionDealCropCommand
	{
		public List<DealCropParam> Params { get; set; }
		public MTime KeySnapTolerance { get; set; }
		public Guid Property { get; set; }

		protected override void Edit(List<SequenceClip> clips)
		{
			foreach (DealCropParam crop in Params.Where(crop => crop.ClipIndex < clips.Count))
			{
				clips[(int)crop.ClipIndex].SizeActions = crop.Actions;
			}
		}
	}

	/// <summary>Each picture named lasts its clip and its transition (FramesPerImage frames in all, smooth or not).</summary>
	public class SequenceStopMotionSmoothCommand : StopMotionCommand, ISequenceStopMotionSmoothCommand
	{
		public MTime KeySnapTolerance { get; set; }
		public OperatorId SmoothEffect { get; set; }
		public bool DoSmooth { get; set; }
		public OperatorInterpolationAction[] Action { get; set; }
		public MTime FrameLenth { get; set; }
		public MTime TransitionDuration { get; set; }
		public MTime ClipDuration { get; set; }
		public List<int> ImageList { get; set; }

		protected override void Edit(List<SequenceClip> clips)
		{
			foreach (int index in ImageList.Where(index => index >= 0 && index < clips.Count))
			{
				clips[index].Duration = ClipDuration.Seconds + TransitionDuration.Seconds;
			}
		}
	}

	public class SetVideoFormatCommand : ISetVideoFormatCommand, IEditCommand
	{
		uint _objectId;

		public VideoFormat VideoFormat { get; set; }

		public void SetObject(uint objectId)
		{
			_objectId = objectId;
		}

		public void Execute()
		{
			SequenceObject sequence = DocumentManager.FindOpenSequence(_objectId);
			if (sequence != null)
			{
				sequence.VideoFormat = VideoFormat;
			}
		}
	}
}
