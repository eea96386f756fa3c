/*
 * Holds one date-correction choice: the correction type, an integer time-zone offset and a
 * specific date. A new instance defaults to time-zone correction with offset 0 and the local time
 * at construction.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
    public class DateCorrectionSettings
    {

        #region Fields

        private DateCorrectionType _dateCorrectionType;
        /// <summary>
        /// Stored as given, with no range check.
        /// </summary>
        private int _correctTimeZone;
        private DateTime _specificDateTime;

        #endregion

        #region Public methods

        public DateCorrectionSettings()
        {
            _dateCorrectionType = DateCorrectionType.CorrectTimeZone;
            _correctTimeZone = 0;
            // Captured when the object is created, not when the setting is applied.
            _specificDateTime = DateTime.Now;
        }

        #endregion

        #region Properties

        public DateCorrectionType DateCorrectionType
        {
            get { return _dateCorrectionType; }
            set { _dateCorrectionType = value; }
        }

        public int CorrectTimeZone
        {
            get { return _correctTimeZone; }
            set { _correctTimeZone = value; }
        }

        public DateTime SpecificDateTime
        {
            get { return _specificDateTime; }
            set { _specificDateTime = value; }
        }

        #endregion
    }
}
