/*
 * Thins a stream of calls for logging. Pick returns true on the first call after a reset and then
 * on every _targetCount-th call, and SetLogMode sets that count from the update rate and resets.
 */
namespace Thorlabs.QEPAS.CH4.ViewModels.Helpers
{
    public class LogDataPicker
    {
        private uint _count;
        private uint _targetCount;
        private bool _isFirst = true;

        public bool Pick()
        {
            if (_isFirst)
            {
                _isFirst = false;
                return true;
            }
            if (_targetCount == 1)
            {
                return true;
            }
            // Example with a target of 10: call 1 passes through the first-call branch, calls 2 to
            // 10 raise the count to 9, and call 11 reaches 10 and passes, so calls 1, 11, 21 and
            // so on are picked.
            _count++;
            if (_targetCount == _count)
            {
                _count = 0;
                return true;
            }
            else
            {
                return false;
            }
        }
        public void Reset()
        {
            _count = 0;
            _isFirst = true;
        }
        public void SetLogMode(UpdateRate updateRate)
        {
            // A rate not listed here keeps the previous target.
            switch (updateRate)
            {
                case UpdateRate.OneSec:
                case UpdateRate.OneSecWithAverage:
                    _targetCount = 1;
                    break;
                case UpdateRate.TenSec:
                    _targetCount = 10;
                    break;
                case UpdateRate.ThirtySec:
                    _targetCount = 30;
                    break;
                case UpdateRate.HundredSec:
                    _targetCount = 100;
                    break;
            }
            Reset();
        }
    }
}
