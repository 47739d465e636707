using System;
using System.Diagnostics;
using System.Threading;
using Thorlabs.QEPAS.Shared.PollingService;
using Xunit;

namespace Thorlabs.QEPAS.Tests.Shared
{
    public class PollingServiceTests
    {
        [Fact]
        public void Executes_every_interval_until_stopped()
        {
            using (var service = new PollingService(100))
            {
                int count = 0;
                var watch = Stopwatch.StartNew();
                service.PollingExecuteEvent += (s, e) =>
                {
                    if (Interlocked.Increment(ref count) == 3)
                    {
                        watch.Stop();
                        service.Stop();
                    }
                };
                service.Start();

                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref count) == 3, 5000));
                Assert.True(watch.ElapsedMilliseconds >= 180, $"3 cycles in {watch.ElapsedMilliseconds} ms");
                Thread.Sleep(300);
                Assert.Equal(3, Volatile.Read(ref count));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void A_throw_raises_the_failed_event_and_stops_only_when_asked(bool stopWhenFailed)
        {
            using (var service = new PollingService(50) { StopServiceWhenExecuteFailed = stopWhenFailed })
            {
                int executed = 0;
                Exception failure = null;
                service.PollingExecuteEvent += (s, e) =>
                {
                    Interlocked.Increment(ref executed);
                    throw new InvalidOperationException("device lost");
                };
                service.PollingExecuteFailedEvent += (s, e) => failure = e.Exception;
                service.Start();

                if (stopWhenFailed)
                {
                    Assert.True(SpinWait.SpinUntil(() => failure != null, 5000));
                    Thread.Sleep(300);
                    Assert.Equal(1, Volatile.Read(ref executed));
                    // A stopped service can be started again.
                    service.Start();
                    Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref executed) == 2, 5000));
                }
                else
                {
                    Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref executed) >= 3, 5000));
                }
                Assert.Equal("device lost", failure.Message);
            }
        }

        [Fact]
        public void Pause_holds_the_loop_until_Resume()
        {
            using (var service = new PollingService(50))
            {
                int count = 0;
                service.PollingExecuteEvent += (s, e) =>
                {
                    if (Interlocked.Increment(ref count) == 1)
                    {
                        service.Pause();
                    }
                };
                service.Start();

                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref count) == 1, 5000));
                Thread.Sleep(300);
                Assert.Equal(1, Volatile.Read(ref count));
                service.Resume();
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref count) >= 2, 5000));
            }
        }

        [Fact]
        public void CancelSinglePolling_cancels_only_the_running_cycle()
        {
            using (var service = new PollingService(50))
            {
                var running = new ManualResetEventSlim();
                bool? firstCancelled = null, secondCancelled = null;
                int count = 0;
                service.PollingExecuteEvent += (s, e) =>
                {
                    int n = Interlocked.Increment(ref count);
                    if (n == 1)
                    {
                        running.Set();
                        firstCancelled = e.CancellationToken.WaitHandle.WaitOne(5000);
                    }
                    else if (n == 2)
                    {
                        secondCancelled = e.CancellationToken.IsCancellationRequested;
                    }
                };
                service.Start();

                Assert.True(running.Wait(5000));
                service.CancelSinglePolling();
                Assert.True(SpinWait.SpinUntil(() => secondCancelled.HasValue, 5000));
                Assert.True(firstCancelled);
                Assert.False(secondCancelled);
            }
        }
    }
}
