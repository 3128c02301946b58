/*
 * Holds noise clearing settings as two copies: bindable properties that the UI edits and private
 * working fields that the calculation methods read. Update copies the properties into the fields,
 * so an edit affects GetCalSmoothingPoints and GetCalEMAPeriod only after Update is called. Both
 * constructors leave the two copies equal.
 */
using System;
using VolatilityTrend2.Enums;

namespace VolatilityTrend2.Models
{
    public class NoiseClearingModel : Prism.Mvvm.BindableBase
    {
        public const int DefaultDataPointParam = 120;
        public const int DefaultEMAParam = 120;

        private int m_dataPointsForSmoothing = 120;
        private int m_EMAPeriod = 120;
        private bool m_IsEnable = false;

        private int _dataPointsForSmoothing;
        public int DataPointsForSmoothing
        {
            get => _dataPointsForSmoothing;
            set => SetProperty(ref _dataPointsForSmoothing, value);
        }
        private int _EMAPeriod;
        public int EMAPeriod
        {
            get => _EMAPeriod;
            set => SetProperty(ref _EMAPeriod, value);
        }
        private bool _isEnable;
        public bool IsEnable
        {
            get => _isEnable;
            set => SetProperty(ref _isEnable, value);
        }

        public NoiseClearingModel()
        {
            DataPointsForSmoothing = DefaultDataPointParam;
            EMAPeriod = DefaultEMAParam;
            IsEnable = false;
        }
        public NoiseClearingModel(int dataPointsForSmoothing, int emaPeriod, bool isEnable)
        {
            m_dataPointsForSmoothing = dataPointsForSmoothing;
            m_EMAPeriod = emaPeriod;
            m_IsEnable = isEnable;
            this.DataPointsForSmoothing = dataPointsForSmoothing;
            this.EMAPeriod = emaPeriod;
            this.IsEnable = isEnable;
        }
        public void Update()
        {
            m_dataPointsForSmoothing = DataPointsForSmoothing;
            m_EMAPeriod = EMAPeriod;
            m_IsEnable = IsEnable;
        }
        public int GetCalSmoothingPoints(IntervalType intervalType)
        {
            // While disabled, the setting is reduced to 1 for every interval type.
            if (!m_IsEnable)
            {
                return 1;
            }
            if(intervalType == IntervalType.Second)
            {
                return m_dataPointsForSmoothing;
            }
            // Any interval type other than Second uses a sixtieth of the setting, rounded by
            // Math.Round's default banker's rounding: 120 gives 2, 90 gives 2 and 150 gives 2,
            // while anything up to 30 rounds to 0 and is raised to 1.
            int minuteCalPoints = (int)Math.Round(((double)m_dataPointsForSmoothing) / 60);
            return (minuteCalPoints == 0) ? 1 : minuteCalPoints;
        }
        public int GetCalEMAPeriod(IntervalType intervalType)
        {
            if (!m_IsEnable)
            {
                return 1;
            }
            if (intervalType == IntervalType.Second)
            {
                return m_EMAPeriod;
            }
            // Same scaling rule as above, applied to the EMA period.
            int minuteCalPoints = (int)Math.Round(((double)m_EMAPeriod) / 60);
            return (minuteCalPoints == 0) ? 1 : minuteCalPoints;
        }
    }
}
