using System;
using System.Collections.Generic;
using Braveren.NGStudio.Api.CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.CaptureManagement
{
    public class SceneDetectionSettings
    {
        private List<SceneDetectMethod> _supportedMethods = new List<SceneDetectMethod>();

        public SceneDetectionSettings()
        {
            // Interval starts at 20 unless the caller sets another value.
            Interval = 20;
        }

        public List<SceneDetectMethod> SupportedMethods
        {
            get
            {
                return _supportedMethods;
            }
            // A null assignment is ignored, so the list is never null.
            set
            {
                if (value != null)
                {
                    _supportedMethods = value;
                }
            }
        }

        public SceneDetectMethod Method { get; set; }

        public int Interval { get; set; }

        /// <summary>
        /// Keeps the requested method if supported, otherwise falls back to the first supported
        /// one, and to None when the list is empty.
        /// </summary>
        public SceneDetectMethod GetDefaultSupportedMethod(SceneDetectMethod method)
        {
            if (_supportedMethods.Contains(method))
            {
                return method;
            }

            if (_supportedMethods.Count > 0)
            {
                return _supportedMethods[0];
            }

            return SceneDetectMethod.None;
        }

        /// <summary>
        /// The first entry in the supported list acts as the default; an empty list gives None.
        /// </summary>
        public SceneDetectMethod DefaultMethod
        {
            get
            {
                if (_supportedMethods.Count > 0)
                {
                    return _supportedMethods[0];
                }

                return SceneDetectMethod.None;
            }
        }
    }
}
