/*
 * Holds one limit check's lower limit, measured result, upper limit and verdict as untyped values,
 * plus the format string and limit type that control how they are shown. For a Between limit, the
 * three numeric getters return double values as strings formatted with DataFormat. All other
 * values are returned unchanged.
 */
using TestPlanner.PluginDevelopment;

namespace PDFResultListener_GARRALIA
{
    public class LimitResultModel
    {
        private string _dataFormat;
        private LimitType _limitType;
        private object _lowerLimit;
        private object _result;
        private object _upperLimit;
        private object _verdict;

        public string DataFormat
        {
            get { return _dataFormat; }
            set { _dataFormat = value; }
        }

        public LimitType LimitType
        {
            get { return _limitType; }
            set { _limitType = value; }
        }

        public object LowerLimit
        {
            get
            {
                // Only a boxed double is formatted; an int or string stored here is returned as it
                // is. For example, 2.5 with format "F2" returns "2.50". A null format falls back
                // to the general numeric format.
                if (_limitType == LimitType.Between
                    && _lowerLimit is double)
                {
                    return ((double)_lowerLimit).ToString(_dataFormat);
                }
                return _lowerLimit;
            }
            set { _lowerLimit = value; }
        }

        public object Result 
        {
            get
            {
                if (_limitType == LimitType.Between
                    && _result is double)
                {
                    return ((double)_result).ToString(_dataFormat);
                }
                return _result;
            }

            set { _result = value; }
        }

        public object UpperLimit
        {
            get
            {
                if (_limitType == LimitType.Between
                    && _upperLimit is double)
                {
                    return ((double)_upperLimit).ToString(_dataFormat);
                }
                return _upperLimit;
            }
            set { _upperLimit = value; }
        }

        public object Verdict
        {
            get { return _verdict; }
            set { _verdict = value; }
        }

        /// <summary>
        /// MemberwiseClone copies field references, so the clone shares the same limit, result and
        /// verdict objects with the original.
        /// </summary>
        public LimitResultModel Clone()
        {
            return (LimitResultModel)MemberwiseClone();
        }
    }
}
