/*
 * Holds a time choice that is either the latest, the first, or a specific DateTime. Latest and
 * First are shared instances whose time stays at its default, and equality compares the kind and
 * the time together.
 */
using System;
using System.Linq;

namespace Thorlabs.QEPAS.Shared.Controls
{
    public class UserInputDateTime : IEquatable<UserInputDateTime>
    {
        private enum UserInputDateTimeType { Latest, First, Specific }
        private readonly UserInputDateTimeType _type;
        private readonly DateTime _time;

        public bool IsLatest { get { return _type == UserInputDateTimeType.Latest; } }
        public bool IsFirst { get { return _type == UserInputDateTimeType.First; } }
        public DateTime Time { get { return _time; } }

        public UserInputDateTime(DateTime time)
        {
            _time = time;
            _type = UserInputDateTimeType.Specific;
        }

        private UserInputDateTime(UserInputDateTimeType type)
        {
            _type = type;
        }

        private static readonly UserInputDateTime _latest = new UserInputDateTime(UserInputDateTimeType.Latest);
        public static UserInputDateTime Latest { get { return _latest; } }

        private static readonly UserInputDateTime _first = new UserInputDateTime(UserInputDateTimeType.First);
        public static UserInputDateTime First { get { return _first; } }

        public bool Equals(UserInputDateTime other)
        {
            // Against null, other?._type is a null value, so the result is false. Times are
            // compared with DateTime ==, which looks only at ticks.
            return _type == other?._type && _time == other?._time;
        }

        public static bool operator ==(UserInputDateTime a, UserInputDateTime b)
        {
            // A null left operand is equal only to another null, so Equals is never called on
            // null.
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }

        public static bool operator !=(UserInputDateTime a, UserInputDateTime b)
        {
            return !(a == b);
        }

        public override bool Equals(Object obj)
        {
            if (!(obj is UserInputDateTime))
            {
                return false;
            }
            return Equals((UserInputDateTime)obj);
        }

        public override int GetHashCode()
        {
            // Equal values share both kind and time, so they hash alike. Multiplying the kind by
            // 397 helps keep the three kinds with the same time from colliding.
            return ((int)_type * 397) ^ _time.GetHashCode();
        }

    }
}
