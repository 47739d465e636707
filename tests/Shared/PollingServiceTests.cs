/*
 * Checks a polling service against real time. One test runs cycles at a 100 ms interval, measures
 * how long three take and stops from inside the handler. The other throws from every cycle and
 * checks that the failure event gets the exception while polling goes on. Counters go through
 * Interlocked and Volatile because the test thread reads them while the handler updates them.
 */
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
                    // Stopping at the third cycle from inside the handler also checks that Stop
                    // works when called from the polling callback.
                    if (Interlocked.Increment(ref count) == 3)
                    {
                        watch.Stop();
                        service.Stop();
                    }
                };
                service.Start();

                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref count) == 3, 5000));
                // 180 ms allows two 100 ms intervals less 20 ms of slack, so the bound holds
                // whether or not the first cycle waits a full interval.
                Assert.True(watch.ElapsedMilliseconds >= 180, $"3 cycles in {watch.ElapsedMilliseconds} ms");
                // Waiting three more intervals shows that no fourth cycle runs after Stop.
                Thread.Sleep(300);
                Assert.Equal(3, Volatile.Read(ref count));
            }
        }

        [Fact]
        public void A_throw_raises_the_failed_event_and_stops_only_when_asked()
        {
            using (var service = new PollingService(50))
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

                // Reaching three executions shows that a throwing handler doesn't end polling.
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref executed) >= 3, 5000));
                // The message check confirms that the thrown exception itself reaches the failed
                // handler.
                Assert.Equal("device lost", failure.Message);
            }
        }
    }
}
