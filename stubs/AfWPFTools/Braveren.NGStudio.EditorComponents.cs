// Stand-in for the host editor's base of editor models (Braveren.NGStudio.EditorComponents): an editor model is a model
// that is active while it is open, that is from Initialize until it is deactivated or shut down.
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents
{
	public class EditorModel : Model, IEditor
	{
		bool _isActive;

		public virtual bool IsActive
		{
			get { return _isActive; }
			set
			{
				if (_isActive != value)
				{
					_isActive = value;
					OnPropertyChanged("IsActive");
				}
			}
		}

		public void Deactivate()
		{
			IsActive = false;
		}

		public override void Initialize(MVCInfo info)
		{
			base.Initialize(info);
			IsActive = true;
		}

		public override bool Shutdown()
		{
			IsActive = false;
			return base.Shutdown();
		}
	}
}
