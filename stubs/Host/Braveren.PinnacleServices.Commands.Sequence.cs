// Stand-in for the host's sequence-editing commands (Braveren.PinnacleServices.Commands.Sequence) that the stop-motion
// screen runs on its sequence: insert, delete and replace frames, crop, smooth, set the video format.
using System;
using System.Collections.Generic;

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
}
