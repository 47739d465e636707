/*
 * Drives a status bar manager whose loop steps through a ring of messages at the given interval.
 * Each StatusMessage change is recorded so the tests can check which messages were shown and in
 * what order. Once messages should appear a single time, and abiding ones stay until removed.
 * Removing messages recomputes both the displayed message and the overall Status.
 */
using System.Collections.Generic;
using System.Threading;
using Thorlabs.QEPAS.Shared.Common;
using Xunit;

namespace Thorlabs.QEPAS.Tests.Shared
{
    public class StatusBarManagerTests
    {
        private static List<string> RecordShown(StatusBarManager manager)
        {
            var shown = new List<string>();
            manager.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(StatusBarManager.StatusMessage))
                {
                    // The list is locked because change notifications add to it while the test
                    // thread reads it.
                    lock (shown)
                    {
                        // The null-conditional records null when the display is cleared.
                        shown.Add(manager.StatusMessage?.StatusMessage.Message);
                    }
                }
            };
            return shown;
        }

        [Fact]
        public void Once_message_is_shown_once_and_abiding_message_stays_in_rotation()
        {
            using (var manager = new StatusBarManager(50))
            {
                var shown = RecordShown(manager);
                manager.ShowMessageAbiding(Status.Normal, "abiding");
                manager.ShowMessageOnce(Status.Normal, "once");

                // Waits until "once" has appeared and the display has moved on to "abiding", so
                // the ring has rotated past the once message.
                Assert.True(SpinWait.SpinUntil(() => { lock (shown) { return shown.Contains("once") && shown[shown.Count - 1] == "abiding"; } }, 5000));
                // Six more 50 ms intervals give the loop time to show "once" again if it had been
                // kept.
                Thread.Sleep(300);
                lock (shown)
                {
                    Assert.Single(shown, "once");
                    Assert.Equal("abiding", shown[shown.Count - 1]);
                }
            }
        }

        [Fact]
        public void Once_message_alone_in_the_ring_is_not_shown_again_after_a_newer_one()
        {
            using (var manager = new StatusBarManager(50))
            {
                var shown = RecordShown(manager);
                manager.ShowMessageOnce(Status.Normal, "first");
                // Waiting until the first message is displayed ensures that the second is added
                // after the first is already shown.
                Assert.True(SpinWait.SpinUntil(() => manager.StatusMessage != null, 5000));
                manager.ShowMessageOnce(Status.Normal, "second");

                Assert.True(SpinWait.SpinUntil(() => manager.StatusMessage?.StatusMessage.Message == "second", 5000));
                Thread.Sleep(300);
                lock (shown)
                {
                    // The exact list shows that "first" is not shown again after "second" arrives,
                    // and that "second" is not repeated.
                    Assert.Equal(new[] { "first", "second" }, shown);
                }
            }
        }

        [Fact]
        public void Removing_the_head_and_then_the_lone_message_updates_status_and_display()
        {
            // A long interval: the loop steps only when a message is added or removed.
            using (var manager = new StatusBarManager(10000))
            {
                var error = manager.ShowMessageAbiding(Status.Error, "error");
                Assert.True(SpinWait.SpinUntil(() => manager.StatusMessage == error, 5000));
                var warning = manager.ShowMessageAbiding(Status.Warning, "warning");
                Assert.True(SpinWait.SpinUntil(() => manager.StatusMessage == warning, 5000));
                // Status comes from the messages held, not the one displayed: Warning is on
                // screen, yet Status is Error.
                Assert.Equal(Status.Error, manager.Status);

                // The error message is now the next one to show: the head of the ring.
                manager.RemoveMessageAbiding(error);
                // Status is recomputed at once on removal, without waiting for the 10-second loop.
                Assert.Equal(Status.Warning, manager.Status);
                Thread.Sleep(200);
                // The 200 ms wait lets the loop react to the removal, and the warning must still
                // be on display.
                Assert.Same(warning, manager.StatusMessage);

                manager.RemoveMessageAbiding(warning);
                Assert.Equal(Status.Normal, manager.Status);
                // Removing the last message clears the display at once, with no loop step needed.
                Assert.Null(manager.StatusMessage);
            }
        }
    }
}
