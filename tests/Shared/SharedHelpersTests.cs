/*
 * Checks UserInputDateTime equality. The First and Latest markers differ from each other and from
 * a wrapped default DateTime. Equal times compare and hash equal, a one-second difference is
 * unequal, and comparisons with null give false.
 */
using System;
using Thorlabs.QEPAS.Shared.Controls;
using Xunit;

namespace Thorlabs.QEPAS.Tests.Shared
{
    public class SharedHelpersTests
    {
        [Fact]
        public void UserInputDateTime_equality_tells_First_Latest_and_times_apart()
        {
            var time = new DateTime(2024, 5, 6, 7, 8, 9);

            Assert.True(UserInputDateTime.First == UserInputDateTime.First);
            Assert.True(UserInputDateTime.First != UserInputDateTime.Latest);
            // A wrapped default DateTime must not be taken for the First marker.
            Assert.True(new UserInputDateTime(default(DateTime)) != UserInputDateTime.First);
            Assert.True(new UserInputDateTime(time) == new UserInputDateTime(time));
            Assert.Equal(new UserInputDateTime(time).GetHashCode(), new UserInputDateTime(time).GetHashCode());
            Assert.True(new UserInputDateTime(time) != new UserInputDateTime(time.AddSeconds(1)));
            Assert.False(UserInputDateTime.Latest == null);
            Assert.False(UserInputDateTime.Latest.Equals((object)null));
        }
    }
}
