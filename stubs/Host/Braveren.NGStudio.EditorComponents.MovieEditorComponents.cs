// Stand-in for the editor's movie editor components (Braveren.NGStudio.EditorComponents.MovieEditorComponents):
// the asset database object of a sequence clip.
using Braveren.AppFramework;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public static class SequenceHelper
	{
		/// <summary>The asset database object of the clip's media; null without the database or media.</summary>
		public static IDbObject GetClipDbObject(IBaseClip clip)
		{
			IMediaExtern media = IQueryInterfaceHelpers.As<IMediaExtern>(clip);
			IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
			if (media == null || query == null)
			{
				return null;
			}
			return query.GetDbObject(media.MediaGuid);
		}
	}
}
