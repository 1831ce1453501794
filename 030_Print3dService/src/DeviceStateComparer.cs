/*
 * Sorts device states by the Order value of their DeviceStateDto, and classifies how a new state
 * relates to the one before it: first by Order, then by Timestamp when Order has not advanced.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Print3dService
{
    sealed class DeviceStateComparer : IComparer<DeviceState>
    {
        DeviceStateComparer()
        {
        }

        public static DeviceStateComparer Singleton { get; } = new DeviceStateComparer();

        int IComparer<DeviceState>.Compare(DeviceState x, DeviceState y)
        {
            return x.DeviceStateDto.Order.CompareTo(y.DeviceStateDto.Order);
        }

        public static DeviceStateRelation GetRelation(DeviceState prior, DeviceState current)
        {
            var orderRelation = prior.DeviceStateDto.Order.CompareTo(current.DeviceStateDto.Order);
            
            if (orderRelation < 0)
            {
                // If Order rises by exactly one (3 then 4), the relation is Following; a gap such
                // as 3 then 6 gives AfterFollowing.
                if (prior.DeviceStateDto.Order + 1 == current.DeviceStateDto.Order)
                {
                    return DeviceStateRelation.Following;
                }

                return DeviceStateRelation.AfterFollowing;
            }

            // Here Order did not advance. A later current Timestamp still means a new sequence,
            // even if Order fell from 5 to 1.
            var timestampRelation = prior.DeviceStateDto.Timestamp.CompareTo(current.DeviceStateDto.Timestamp);

            if (timestampRelation < 0)
            {
                return DeviceStateRelation.NewSequence;
            }
            else if (orderRelation > 0)
            {
                return DeviceStateRelation.Outdated;
            }

            // Only equal Orders reach here, so an equal Timestamp gives Same and an earlier
            // current one gives Outdated.
            if (timestampRelation == 0)
            {
                return DeviceStateRelation.Same;
            }

            return DeviceStateRelation.Outdated;
        }
    }
}
