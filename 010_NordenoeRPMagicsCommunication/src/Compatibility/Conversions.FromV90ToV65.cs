/*
 * Converts V90 service data types into their V65 counterparts as extension methods, so V90 values
 * can be sent over the V65 contract. Enumerations are mapped member by member, and any value not
 * listed throws ArgumentOutOfRangeException. Reference types map null to null and are otherwise
 * rebuilt field by field into new V65 objects. ParamNames holds fixed parameter key strings.
 */
namespace Nordeno.eRP.Magics.Communication.Compatibility
{
    using System;
    using System.Collections.Generic;

    using Nordeno.eRP.Magics.Communication.ServiceV65;

    using OrderedPartState = Nordeno.eRP.Magics.Communication.ServiceV65.OrderedPartState;

    static partial class Conversions
    {
        /// <summary>
        /// Maps by member name, not by numeric value. A V90 value outside Default, Obsolete and
        /// Split, such as a cast integer or a member the V65 enum lacks, reaches the default branch
        /// and throws with parameter name "other".
        /// </summary>
        public static OrderedPartState ToV65(this ServiceV90.OrderedPartState other)
        {
            switch (other)
            {
                case ServiceV90.OrderedPartState.Default:
                    return OrderedPartState.Default;
                case ServiceV90.OrderedPartState.Obsolete:
                    return OrderedPartState.Obsolete;
                case ServiceV90.OrderedPartState.Split:
                    return OrderedPartState.Split;
                default:
                    throw new ArgumentOutOfRangeException("other");
            }
        }

        /// <summary>
        /// Copies only Value into a new V65 instance; no other member of the V90 value is read.
        /// </summary>
        public static NullableDateTime ToV65(this ServiceV90.NullableDateTime other)
        {
            return new NullableDateTime { Value = other.Value };
        }

        /// <summary>
        /// Uses the same name-by-name mapping as the OrderedPartState overload: Active, Modeler and
        /// New pass through, and anything else throws.
        /// </summary>
        public static PartLoadSetting ToV65(this ServiceV90.PartLoadSetting other)
        {
            switch (other)
            {
                case ServiceV90.PartLoadSetting.Active:
                    return PartLoadSetting.Active;
                case ServiceV90.PartLoadSetting.Modeler:
                    return PartLoadSetting.Modeler;
                case ServiceV90.PartLoadSetting.New:
                    return PartLoadSetting.New;
                default:
                    throw new ArgumentOutOfRangeException("other");
            }
        }

        /// <summary>
        /// Compact, OnDisk and Standard map across and other values throw, so a new V90 member
        /// needs its own case here.
        /// </summary>
        public static PartMemorySetting ToV65(this ServiceV90.PartMemorySetting other)
        {
            switch (other)
            {
                case ServiceV90.PartMemorySetting.Compact:
                    return PartMemorySetting.Compact;
                case ServiceV90.PartMemorySetting.OnDisk:
                    return PartMemorySetting.OnDisk;
                case ServiceV90.PartMemorySetting.Standard:
                    return PartMemorySetting.Standard;
                default:
                    throw new ArgumentOutOfRangeException("other");
            }
        }

        /// <summary>
        /// When HasValue is true, both fields are copied: Value 5 gives Value 5 with HasValue true.
        /// Otherwise default(NullableInt) is returned and the incoming Value is not carried over.
        /// </summary>
        public static NullableInt ToV65(this ServiceV90.NullableInt other)
        {
            if (other.HasValue)
            {
                return new NullableInt
                {
                    Value = other.Value,
                    HasValue = other.HasValue
                };
            }

            return default(NullableInt);
        }

        /// <summary>
        /// Null stays null; otherwise X, Y and Z are copied into a new V65 point.
        /// </summary>
        public static ServiceV65.Point3D ToV65(this ServiceV90.Point3D point)
        {
            if (point == null)
            {
                return null;
            }

            return new ServiceV65.Point3D
            {
                X = point.X,
                Y = point.Y,
                Z = point.Z
            };
        }

        public static ServiceV65.LabelTagSet ToV65(this ServiceV90.LabelTagSet other)
        {
            if (other == null)
            {
                return null;
            }

            var v65LabelTagSet = new ServiceV65.LabelTagSet();

            // A null Tags list leaves the new set's Tags as the V65 constructor set it. A non-null
            // but empty list yields an empty new list.
            if (other.Tags != null)
            {
                v65LabelTagSet.Tags = new List<ServiceV65.LabelTag>();

                // Each tag becomes a new V65 tag with Title, Tag and Group copied, in the same
                // order as the source list.
                foreach (var tag in other.Tags)
                {
                    var v65Tag = new ServiceV65.LabelTag
                    {
                        Title = tag.Title,
                        Tag = tag.Tag,
                        Group = tag.Group
                    };

                    v65LabelTagSet.Tags.Add(v65Tag);
                }
            }

            return v65LabelTagSet;
        }

        /// <summary>
        /// Holds key strings for named parameters. The value of BuildTimeEstimation contains spaces
        /// and does not match its identifier, so code must use the constant rather than the name.
        /// </summary>
        internal static class ParamNames
        {
            internal const string DeltaX = "DeltaX";
            internal const string DeltaY = "DeltaY";
            internal const string DeltaZ = "DeltaZ";
            internal const string XMin = "XMin";
            internal const string XMax = "XMax";
            internal const string YMin = "YMin";
            internal const string YMax = "YMax";
            internal const string ZMin = "ZMin";
            internal const string ZMax = "ZMax";
            internal const string Surface = "Surface";
            internal const string Volume = "Volume";
            internal const string UsedVolume = "UsedVolume";
            internal const string BuildTimeEstimation = "Build Time Estimate";
        }
    }
}
