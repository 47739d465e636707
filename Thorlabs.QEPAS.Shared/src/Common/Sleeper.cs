using System.Threading;

namespace Thorlabs.QEPAS.Shared.Common
{
    /// <summary>
    /// A sleep that Awake cuts short; each Awake, up to the maximum count, ends one sleep.
    /// </summary>
    public class Sleeper
    {
        private readonly SemaphoreSlim _semaphore;
        private readonly int _maxCount;

        public Sleeper(int maxCount)
        {
            _maxCount = maxCount;
            _semaphore = new SemaphoreSlim(0, maxCount);
        }

        public void Sleep(int millisecondsTimeout)
        {
            _semaphore.Wait(millisecondsTimeout);
        }

        public void Awake()
        {
            lock (_semaphore)
            {
                if (_semaphore.CurrentCount < _maxCount)
                {
                    _semaphore.Release();
                }
            }
        }
    }
}
