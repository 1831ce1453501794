/*
 * Extension methods translate part, platform, revision-relation, virtual-copy and ordered-part
 * data between versioned service models: from V50 down to V41 and up to V60, and from V60 down to
 * V50, V41 and V40 and up to V63. The V50 conversions to V63, V65 and V90 map no fields
 * themselves; they chain the single-step conversions V50→V60→V63→V65→V90, so a mapping change in
 * one step reaches every later target. Each part and platform conversion first replaces null
 * collections on the source object with empty ones, so callers see their input altered, and then
 * converts nested items with the matching per-item overload. The V50-to-V60 enum conversions map
 * by member name and throw ArgumentOutOfRangeException for any value they don't list.
 */
using System.Collections.Generic;
using System.Linq;

using PartInfoV40 = Nordeno.eRP.Magics.Communication.ServiceV40.PartInfo;

using RevisionRelationV41 = Nordeno.eRP.Magics.Communication.ServiceV41.RevisionRelation;
using VirtualCopyV41 = Nordeno.eRP.Magics.Communication.ServiceV41.VirtualCopy;
using PlatformInfoV41 = Nordeno.eRP.Magics.Communication.ServiceV41.PlatformInfo;
using PartInfoV41 = Nordeno.eRP.Magics.Communication.ServiceV41.PartInfo;

using PartInfoV50 = Nordeno.eRP.Magics.Communication.ServiceV50.PartInfo;
using RevisionRelationV50 = Nordeno.eRP.Magics.Communication.ServiceV50.RevisionRelation;
using VirtualCopyV50 = Nordeno.eRP.Magics.Communication.ServiceV50.VirtualCopy;
using PlatformInfoV50 = Nordeno.eRP.Magics.Communication.ServiceV50.PlatformInfo;
using NullableIntV50 = Nordeno.eRP.Magics.Communication.ServiceV50.NullableInt;
using NullableDateTimeV50 = Nordeno.eRP.Magics.Communication.ServiceV50.NullableDateTime;
using PartMemorySettingV50 = Nordeno.eRP.Magics.Communication.ServiceV50.PartMemorySetting;
using PartLoadSettingV50 = Nordeno.eRP.Magics.Communication.ServiceV50.PartLoadSetting;

using PartInfoV60 = Nordeno.eRP.Magics.Communication.ServiceV60.PartInfo;
using RevisionRelationV60 = Nordeno.eRP.Magics.Communication.ServiceV60.RevisionRelation;
using VirtualCopyV60 = Nordeno.eRP.Magics.Communication.ServiceV60.VirtualCopy;
using PlatformInfoV60 = Nordeno.eRP.Magics.Communication.ServiceV60.PlatformInfo;
using OrderedPartInfoV60 = Nordeno.eRP.Magics.Communication.ServiceV60.OrderedPartInfo;
using OrderedPartStateV60 = Nordeno.eRP.Magics.Communication.ServiceV60.OrderedPartState;
using NullableIntV60 = Nordeno.eRP.Magics.Communication.ServiceV60.NullableInt;
using NullableDateTimeV60 = Nordeno.eRP.Magics.Communication.ServiceV60.NullableDateTime;
using PartLoadSettingV60 = Nordeno.eRP.Magics.Communication.ServiceV60.PartLoadSetting;
using PartMemorySettingV60 = Nordeno.eRP.Magics.Communication.ServiceV60.PartMemorySetting;

using PartInfoV63 = Nordeno.eRP.Magics.Communication.ServiceV63.PartInfo;
using PartMemorySettingV63 = Nordeno.eRP.Magics.Communication.ServiceV63.PartMemorySetting;
using VirtualCopyV63 = Nordeno.eRP.Magics.Communication.ServiceV63.VirtualCopy;
using RevisionRelationV63 = Nordeno.eRP.Magics.Communication.ServiceV63.RevisionRelation;
using OrderedPartInfoV63 = Nordeno.eRP.Magics.Communication.ServiceV63.OrderedPartInfo;
using PlatformInfoV63 = Nordeno.eRP.Magics.Communication.ServiceV63.PlatformInfo;
using PartLoadSettingV63 = Nordeno.eRP.Magics.Communication.ServiceV63.PartLoadSetting;

using PartInfoV65 = Nordeno.eRP.Magics.Communication.ServiceV65.PartInfo;
using RevisionRelationV65 = Nordeno.eRP.Magics.Communication.ServiceV65.RevisionRelation;
using VirtualCopyV65 = Nordeno.eRP.Magics.Communication.ServiceV65.VirtualCopy;
using PlatformInfoV65 = Nordeno.eRP.Magics.Communication.ServiceV65.PlatformInfo;
using OrderedPartInfoV65 = Nordeno.eRP.Magics.Communication.ServiceV65.OrderedPartInfo;
using PartLoadSettingV65 = Nordeno.eRP.Magics.Communication.ServiceV65.PartLoadSetting;
using PartMemorySettingV65 = Nordeno.eRP.Magics.Communication.ServiceV65.PartMemorySetting;

using PartInfoV90 = Nordeno.eRP.Magics.Communication.ServiceV90.PartInfo;
using RevisionRelationV90 = Nordeno.eRP.Magics.Communication.ServiceV90.RevisionRelation;
using VirtualCopyV90 = Nordeno.eRP.Magics.Communication.ServiceV90.VirtualCopy;
using PlatformInfoV90 = Nordeno.eRP.Magics.Communication.ServiceV90.PlatformInfo;
using OrderedPartInfoV90 = Nordeno.eRP.Magics.Communication.ServiceV90.OrderedPartInfo;
using PartLoadSettingV90 = Nordeno.eRP.Magics.Communication.ServiceV90.PartLoadSetting;
using PartMemorySettingV90 = Nordeno.eRP.Magics.Communication.ServiceV90.PartMemorySetting;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
    static partial class Conversions
    {
        #region V50 to V41 API model
        /// <summary>
        /// Field-for-field copy of the five split fields under the same names, SplitGUID spelling
        /// included; a null receiver throws NullReferenceException on the first property read.
        /// </summary>
        public static RevisionRelationV41 ToV41(this RevisionRelationV50 newRelation)
        {
            return new RevisionRelationV41
            {
                ChildGuid = newRelation.ChildGuid,
                ParentGuid = newRelation.ParentGuid,
                SplitGUID = newRelation.SplitGUID,
                SplitIndex = newRelation.SplitIndex,
                SplitWeight = newRelation.SplitWeight
            };
        }
        /// <summary>
        /// Copies the six per-axis min and max scalars under the same names; V50 and V41 keep them
        /// as separate fields, unlike the Point3D corners of V60.
        /// </summary>
        public static VirtualCopyV41 ToV41(this VirtualCopyV50 newVirtualCopy)
        {
            return new VirtualCopyV41
            {
                GUID = newVirtualCopy.GUID,
                XMin = newVirtualCopy.XMin,
                XMax = newVirtualCopy.XMax,
                YMin = newVirtualCopy.YMin,
                YMax = newVirtualCopy.YMax,
                ZMin = newVirtualCopy.ZMin,
                ZMax = newVirtualCopy.ZMax
            };
        }
        /// <summary>
        /// Null Parts and CustomFields are replaced on the source itself before copying, so the
        /// caller's V50 object keeps empty collections afterwards.
        /// </summary>
        public static PlatformInfoV41 ToV41(this PlatformInfoV50 other)
        {
            if (other.Parts == null)
            {
                other.Parts = new List<PartInfoV50>();
            }
            if (other.CustomFields == null)
            {
                other.CustomFields = new Dictionary<string, object>();
            }
            // CustomFields gets a new dictionary, so adding or removing keys on the result doesn't
            // touch the source, although the values are shared; each part goes through the
            // PartInfoV50 overload of ToV41, and an empty list gives an empty list.
            PlatformInfoV41 platformInfo = new PlatformInfoV41
            {
                SyncObject = other.SyncObject,
                ParentId = other.ParentId,
                MachineFilePath = other.MachineFilePath,
                PreviewFilePath = other.PreviewFilePath,
                BuildTimeEstimation = other.BuildTimeEstimation,
                DeltaX = other.DeltaX,
                DeltaY = other.DeltaY,
                DeltaZ = other.DeltaZ,
                UsedVolume = other.UsedVolume,
                Technology = other.Technology,
                Material = other.Material,
                Created = other.Created,
                CreatedBy = other.CreatedBy,
                Comment = other.Comment,
                CustomFields = new Dictionary<string, object>(other.CustomFields),
                Parts = other.Parts.Select(ToV41).ToList()
            };
            return platformInfo;
        }
        #endregion
        #region V50 to V60 API model
        /// <summary>
        /// Null Relations, VirtualCopies and CustomFields are replaced with empty collections on
        /// the V50 object itself, so the Select calls below never see null.
        /// </summary>
        public static PartInfoV60 ToV60(this PartInfoV50 other)
        {
            if (other.Relations == null)
            {
                other.Relations = new List<RevisionRelationV50>();
            }
            if (other.VirtualCopies == null)
            {
                other.VirtualCopies = new List<VirtualCopyV50>();
            }
            if (other.CustomFields == null)
            {
                other.CustomFields = new Dictionary<string, object>();
            }
            // PreviewFiles always holds exactly one entry, the V50 path as it is, which ToV50
            // reads back with FirstOrDefault; PartParameters is built from volume and surface
            // only, so the V50 DeltaX/Y/Z values are not carried over.
            var v60 = new PartInfoV60
            {
                SyncObject = other.SyncObject,
                File = other.FilePath,
                PreviewFiles = new List<string> {other.PreviewFilePath},
                RevisionGuid = other.PartGuid,
                ParentId = other.ParentId,
                PartParameters = new ServiceV60.PartParameters
                {
                    Volume = other.Volume,
                    SurfaceArea = other.Surface
                },
                CustomFields = new Dictionary<string, object>(other.CustomFields),
                Relations = other.Relations.Select(ToV60).ToList(),
                VirtualCopies = other.VirtualCopies.Select(ToV60).ToList()
            };
            // Unless the V50 ordered-part id has a value, OrderedPartId keeps whatever the
            // PartInfoV60 constructor gives it; otherwise the NullableInt overload copies it.
            if (other.OrderedPartId.HasValue)
            {
                v60.OrderedPartId = ToV60(other.OrderedPartId);
            }
            return v60;
        }
        /// <summary>
        /// Same in-place normalisation of Parts and CustomFields as the V41 path.
        /// </summary>
        public static PlatformInfoV60 ToV60(this PlatformInfoV50 other)
        {
            if (other.Parts == null)
            {
                other.Parts = new List<PartInfoV50>();
            }
            if (other.CustomFields == null)
            {
                other.CustomFields = new Dictionary<string, object>();
            }
            // MachineFilePath becomes PlatformFile and the single preview path becomes a
            // one-element list; the V50 deltas, used volume, technology, material and creation
            // data are not carried, and each part goes through ToV60(PartInfoV50), which
            // normalises that part's own collections in place too.
            var v60 = new PlatformInfoV60
            {
                SyncObject = other.SyncObject,
                ParentId = other.ParentId,
                PlatformFile = other.MachineFilePath,
                PreviewFiles = new List<string> { other.PreviewFilePath },
                BuildTimeEstimation = other.BuildTimeEstimation,
                Comment = other.Comment,
                CustomFields = new Dictionary<string, object>(other.CustomFields),
                Parts = other.Parts.Select(ToV60).ToList()
            };
            return v60;
        }
        /// <summary>
        /// Same five fields; only the split id is renamed, SplitGUID to SplitGuid.
        /// </summary>
        public static RevisionRelationV60 ToV60(this RevisionRelationV50 other)
        {
            var newRelation = new RevisionRelationV60
            {
                ChildGuid = other.ChildGuid,
                ParentGuid = other.ParentGuid,
                SplitGuid = other.SplitGUID,
                SplitIndex = other.SplitIndex,
                SplitWeight = other.SplitWeight
            };
            return newRelation;
        }
        /// <summary>
        /// Regroups the six scalars into two Point3D corners, e.g. XMin=0, YMin=5, ZMin=2 gives Min
        /// (0,5,2); ToV50(VirtualCopyV60) flattens them back.
        /// </summary>
        public static VirtualCopyV60 ToV60(this VirtualCopyV50 other)
        {
            var newVirtualCopy = new VirtualCopyV60
            {
                Guid = other.GUID,
                Max = new ServiceV60.Point3D {X = other.XMax, Y = other.YMax, Z = other.ZMax },
                Min = new ServiceV60.Point3D { X = other.XMin, Y = other.YMin, Z = other.ZMin },
            };
            return newVirtualCopy;
        }
        /// <summary>
        /// Counters and identifiers are copied directly; DueDate goes through the NullableDateTime
        /// overload and State through the enum switch below, which throws for a state it doesn't
        /// list.
        /// </summary>
        public static OrderedPartInfoV60 ToV60(this ServiceV50.OrderedPartInfo other)
        {
            var orderedPart = new OrderedPartInfoV60
            {
                AssignedToBuilds = other.AssignedToBuilds,
                BuildSuccessfully = other.BuildSuccessfully,
                BuildUnsuccessfully = other.BuildUnsuccessfully,
                DueDate = other.DueDate.ToV60(),
                LastComment = other.LastComment,
                Material = other.Material,
                OrderedPartId = other.OrderedPartId,
                OrderedQuantity = other.OrderedQuantity,
                State = other.State.ToV60(),
                Technology = other.Technology
            };
            return orderedPart;
        }
        /// <summary>
        /// Maps by member name instead of casting the underlying number, so the two enums may
        /// number their members differently; any other value, such as an integer cast to the enum,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static OrderedPartStateV60 ToV60(this ServiceV50.OrderedPartState other)
        {
            switch (other)
            {
                case ServiceV50.OrderedPartState.Default:
                    return OrderedPartStateV60.Default;
                case ServiceV50.OrderedPartState.Obsolete:
                    return OrderedPartStateV60.Obsolete;
                case ServiceV50.OrderedPartState.Split:
                    return OrderedPartStateV60.Split;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(other));
            }
        }
        /// <summary>
        /// Copies only Value into a fresh V60 instance.
        /// </summary>
        public static NullableDateTimeV60 ToV60(this NullableDateTimeV50 other)
        {
            var dt = new NullableDateTimeV60
            {
                Value = other.Value,
            };
            return dt;
        }
        /// <summary>
        /// Same name-based mapping; a value other than Active, Modeler or New throws.
        /// </summary>
        public static PartLoadSettingV60 ToV60(this PartLoadSettingV50 other)
        {
            switch (other)
            {
                case PartLoadSettingV50.Active:
                    return PartLoadSettingV60.Active;
                case PartLoadSettingV50.Modeler:
                    return PartLoadSettingV60.Modeler;
                case PartLoadSettingV50.New:
                    return PartLoadSettingV60.New;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(other));
            }
        }
        /// <summary>
        /// Compact, OnDisk and Standard map across by name; anything else throws.
        /// </summary>
        public static PartMemorySettingV60 ToV60(this PartMemorySettingV50 other)
        {
            switch (other)
            {
                case PartMemorySettingV50.Compact:
                    return PartMemorySettingV60.Compact;
                case PartMemorySettingV50.OnDisk:
                    return PartMemorySettingV60.OnDisk;
                case PartMemorySettingV50.Standard:
                    return PartMemorySettingV60.Standard;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(other));
            }
        }
        /// <summary>
        /// With a value, both members are copied, e.g. HasValue=true, Value=42 gives the same pair;
        /// without one, a default-constructed V60 instance is returned, so whatever Value the empty
        /// source held is dropped.
        /// </summary>
        public static NullableIntV60 ToV60(this NullableIntV50 other)
        {
            if (other.HasValue)
            {
                return new NullableIntV60
                {
                    Value = other.Value,
                    HasValue = other.HasValue
                };
            }
            return new NullableIntV60();
        }
        #endregion

        #region V60 to V60 compatiblity with V63 API model
        /// <summary>
        /// Upgrades in two steps, V50 to V60 and then the V60-to-V63 overload, so the V50 source is
        /// normalised in place and the V60 object in between is discarded.
        /// </summary>
        public static PartInfoV63 ToV63(this PartInfoV50 other)
        {
            return ToV63(other.ToV60());
        }
        /// <summary>
        /// Platform form of the same two-step route; every part passes through both steps.
        /// </summary>
        public static PlatformInfoV63 ToV63(this PlatformInfoV50 other)
        {
            return ToV63(other.ToV60());
        }
        public static RevisionRelationV63 ToV63(this RevisionRelationV50 other)
        {
            return ToV63(other.ToV60());
        }
        public static VirtualCopyV63 ToV63(this VirtualCopyV50 other)
        {
            return ToV63(other.ToV60());
        }
        /// <summary>
        /// State passes through the V50-to-V60 switch first, so an unlisted V50 state throws before
        /// the V63 step runs.
        /// </summary>
        public static OrderedPartInfoV63 ToV63(this ServiceV50.OrderedPartInfo other)
        {
            return ToV63(other.ToV60());
        }
        /// <summary>
        /// Enum settings take the same route, so an unlisted V50 value fails in the first step.
        /// </summary>
        public static PartMemorySettingV63 ToV63(this PartMemorySettingV50 other)
        {
            return ToV63(other.ToV60());
        }
        public static PartLoadSettingV63 ToV63(this PartLoadSettingV50 other)
        {
            return ToV63(other.ToV60());
        }
        #endregion
        #region V60 to V60 compatiblity with V65 API model
        /// <summary>
        /// Three steps, V50 to V60 to V63, then the V63-to-V65 overload; each intermediate object
        /// is used once and dropped.
        /// </summary>
        public static PartInfoV65 ToV65(this PartInfoV50 other)
        {
            return ToV65(other.ToV60().ToV63());
        }
        public static PlatformInfoV65 ToV65(this PlatformInfoV50 other)
        {
            return ToV65(other.ToV60().ToV63());
        }
        public static RevisionRelationV65 ToV65(this RevisionRelationV50 other)
        {
            return ToV65(other.ToV60().ToV63());
        }
        public static VirtualCopyV65 ToV65(this VirtualCopyV50 other)
        {
            return ToV65(other.ToV60().ToV63());
        }
        public static OrderedPartInfoV65 ToV65(this ServiceV50.OrderedPartInfo other)
        {
            return ToV65(other.ToV60().ToV63());
        }
        public static PartMemorySettingV65 ToV65(this PartMemorySettingV50 other)
        {
            return ToV65(other.ToV60().ToV63());
        }
        public static PartLoadSettingV65 ToV65(this PartLoadSettingV50 other)
        {
            return ToV65(other.ToV60().ToV63());
        }
        #endregion
        #region V60 to V60 compatiblity with V90 API model
        /// <summary>
        /// Four-step chain ending in the V65-to-V90 overload, so whatever any earlier step drops or
        /// renames also shows in the V90 result.
        /// </summary>
        public static PartInfoV90 ToV90(this PartInfoV50 other)
        {
            return ToV90(other.ToV60().ToV63().ToV65());
        }
        public static PlatformInfoV90 ToV90(this PlatformInfoV50 other)
        {
            return ToV90(other.ToV60().ToV63().ToV65());
        }
        public static RevisionRelationV90 ToV90(this RevisionRelationV50 other)
        {
            return ToV90(other.ToV60().ToV63().ToV65());
        }
        public static VirtualCopyV90 ToV90(this VirtualCopyV50 other)
        {
            return ToV90(other.ToV60().ToV63().ToV65());
        }
        public static OrderedPartInfoV90 ToV90(this ServiceV50.OrderedPartInfo other)
        {
            return ToV90(other.ToV60().ToV63().ToV65());
        }
        public static PartMemorySettingV90 ToV90(this PartMemorySettingV50 other)
        {
            return ToV90(other.ToV60().ToV63().ToV65());
        }
        public static PartLoadSettingV90 ToV90(this PartLoadSettingV50 other)
        {
            return ToV90(other.ToV60().ToV63().ToV65());
        }
        #endregion
        #region New model to old
        /// <summary>
        /// Downgrades through V50 first and then the PartInfoV50 overload of ToV40, so anything
        /// ToV50 leaves out is also absent in V40.
        /// </summary>
        public static PartInfoV40 ToV40(this PartInfoV60 other)
        {
            return ToV40(other.ToV50());
        }
        /// <summary>
        /// Same route through V50, ending in the PartInfoV50 overload of ToV41.
        /// </summary>
        public static PartInfoV41 ToV41(this PartInfoV60 other)
        {
            return ToV41(other.ToV50());
        }
        /// <summary>
        /// Two steps, V60 to V50 then V50 to V41; both normalise null collections in place, first
        /// on the V60 source and then on the intermediate V50 object.
        /// </summary>
        public static PlatformInfoV41 ToV41(this PlatformInfoV60 other)
        {
            return other.ToV50().ToV41();
        }
        /// <summary>
        /// Normalises four collections on the source in place, PreviewFiles included, before
        /// mapping.
        /// </summary>
        public static PartInfoV50 ToV50(this PartInfoV60 other)
        {
            if (other.Relations == null)
            {
                other.Relations = new List<RevisionRelationV60>();
            }
            if (other.VirtualCopies == null)
            {
                other.VirtualCopies = new List<VirtualCopyV60>();
            }
            if (other.CustomFields == null)
            {
                other.CustomFields = new Dictionary<string, object>();
            }
            if (other.PreviewFiles == null)
            {
                other.PreviewFiles = new List<string>();
            }
            // CustomFields is assigned by reference, so the V50 result and the V60 source share
            // one dictionary and changes to either show in both; only the first preview file is
            // kept, e.g. ["a.png", "b.png"] gives "a.png" and an empty list gives null.
            var v50 = new PartInfoV50
            {
                PartGuid = other.RevisionGuid,
                ParentId = other.ParentId,
                FilePath = other.File,
                Relations = other.Relations.Select(ToV50).ToList(),
                SyncObject = other.SyncObject,
                VirtualCopies = other.VirtualCopies.Select(ToV50).ToList(),
                CustomFields = other.CustomFields,
                PreviewFilePath = other.PreviewFiles.FirstOrDefault(),
            };
            // Without PartParameters, the V50 volume, surface and deltas keep their default
            // values.
            if (other.PartParameters != null)
            {
                v50.Volume = other.PartParameters.Volume;
                v50.Surface = other.PartParameters.SurfaceArea;

                // Each delta is the extent on that axis, max minus min; Min.X=10 and Max.X=35 give
                // DeltaX 25.
                v50.DeltaX = other.PartParameters.Max.X - other.PartParameters.Min.X;
                v50.DeltaY = other.PartParameters.Max.Y - other.PartParameters.Min.Y;
                v50.DeltaZ = other.PartParameters.Max.Z - other.PartParameters.Min.Z;
            }
            // As in the upgrade, a missing ordered-part id leaves the V50 field at its constructor
            // value.
            if (other.OrderedPartId.HasValue)
            {
                v50.OrderedPartId = ToV50(other.OrderedPartId);
            }
            return v50;
        }
        /// <summary>
        /// Inverse of ToV60(RevisionRelationV50): SplitGuid goes back to SplitGUID.
        /// </summary>
        public static RevisionRelationV50 ToV50(this RevisionRelationV60 other)
        {
            var newRelation = new RevisionRelationV50
            {
                ChildGuid = other.ChildGuid,
                ParentGuid = other.ParentGuid,
                SplitGUID = other.SplitGuid,
                SplitIndex = other.SplitIndex,
                SplitWeight = other.SplitWeight
            };
            return newRelation;
        }        
        /// <summary>
        /// Flattens the Min and Max corners into six scalars; only Guid and the bounds are copied,
        /// so the InstanceName and CustomFields of the V60 copy are left behind.
        /// </summary>
        public static VirtualCopyV50 ToV50(this VirtualCopyV60 other)
        {
            var newVirtualCopy = new VirtualCopyV50
            {
                GUID = other.Guid,
                XMin = other.Min.X,
                XMax = other.Max.X,
                YMin = other.Min.Y,
                YMax = other.Max.Y,
                ZMin = other.Min.Z,
                ZMax = other.Max.Z
            };
            return newVirtualCopy;
        }
        /// <summary>
        /// Normalises Parts, PreviewFiles and CustomFields on the source, then keeps only the first
        /// preview file and renames PlatformFile to MachineFilePath; MachineInfo is not carried to
        /// V50.
        /// </summary>
        public static PlatformInfoV50 ToV50(this PlatformInfoV60 other)
        {
            if (other.Parts == null)
            {
                other.Parts = new List<PartInfoV60>();
            }
            if (other.PreviewFiles == null)
            {
                other.PreviewFiles = new List<string>();
            }
            if (other.CustomFields == null)
            {
                other.CustomFields = new Dictionary<string, object>();
            }
            // Unlike the part downgrade, CustomFields is copied into a new dictionary here, so the
            // result doesn't share it with the source.
            PlatformInfoV50 platformInfo = new PlatformInfoV50
            {
                SyncObject = other.SyncObject,
                ParentId = other.ParentId,
                MachineFilePath = other.PlatformFile,
                PreviewFilePath = other.PreviewFiles.FirstOrDefault(),
                BuildTimeEstimation = other.BuildTimeEstimation,
                Comment = other.Comment,
                CustomFields = new Dictionary<string, object>(other.CustomFields),
                Parts = other.Parts.Select(ToV50).ToList()
            };
            return platformInfo;
        }
        /// <summary>
        /// Mirror of the V50-to-V60 NullableInt conversion; an empty source gives a default
        /// instance.
        /// </summary>
        public static NullableIntV50 ToV50(this NullableIntV60 other)
        {
            if (other.HasValue)
            {
                return new NullableIntV50
                {
                    Value = other.Value,
                    HasValue = other.HasValue
                };
            }
            return new NullableIntV50();
        }

        /// <summary>
        /// Normalises Relations, VirtualCopies and CustomFields on the source, but PreviewFiles is
        /// resolved with ?? so a null list is not written back.
        /// </summary>
        public static PartInfoV63 ToV63(this PartInfoV60 other)
        {
            if (other.Relations == null)
            {
                other.Relations = new List<RevisionRelationV60>();
            }
            if (other.VirtualCopies == null)
            {
                other.VirtualCopies = new List<VirtualCopyV60>();
            }
            if (other.CustomFields == null)
            {
                other.CustomFields = new Dictionary<string, object>();
            }
            // When the source has a preview list, the result reuses that same list instance, so
            // later edits to either list show in both.
            var previewFiles = other.PreviewFiles ?? new List<string>();

            // OrderedPartId is converted without a HasValue check here, unlike the ToV50 and ToV60
            // paths; CustomFields gets a new dictionary.
            var newPartInfo = new PartInfoV63
            {
                SyncObject = other.SyncObject,
                File = other.File,
                PreviewFiles = previewFiles,
                RevisionGuid = other.RevisionGuid,
                ParentId = other.ParentId,
                OrderedPartId = ToV63(other.OrderedPartId),
                CustomFields = new Dictionary<string, object>(other.CustomFields)
            };

            // Copied member by member only when present, otherwise the V63 property keeps its
            // constructor value; the Max and Min corners go through the Point3D ToV63 overload.
            if (other.PartParameters != null)
            {
                newPartInfo.PartParameters = new ServiceV63.PartParameters
                {
                    Max = ToV63(other.PartParameters.Max),
                    Min = ToV63(other.PartParameters.Min),
                    Name = other.PartParameters.Name,
                    NumBadCountours = other.PartParameters.NumBadCountours,
                    NumBadEdges = other.PartParameters.NumBadEdges,
                    NumCountours = other.PartParameters.NumCountours,
                    NumPoints = other.PartParameters.NumPoints,
                    NumShells = other.PartParameters.NumShells,
                    NumTriangles = other.PartParameters.NumTriangles,
                    SurfaceArea = other.PartParameters.SurfaceArea,
                    SurfaceAreaXY = other.PartParameters.SurfaceAreaXY,
                    SurroundingSurfaceArea = other.PartParameters.SurroundingSurfaceArea,
                    Volume = other.PartParameters.Volume
                };
            }

            // Nested relations and virtual copies are converted one by one with the V60-to-V63
            // overloads below.
            if (other.Relations != null)
            {
                newPartInfo.Relations = other.Relations.Select(ToV63).ToList();
            }

            if (other.VirtualCopies != null)
            {
                newPartInfo.VirtualCopies = other.VirtualCopies.Select(ToV63).ToList();
            }

            // SupportParameters is likewise rebuilt with all four estimates only when the source
            // has one.
            if (other.SupportParameters != null)
            {
                newPartInfo.SupportParameters = new ServiceV63.SupportParameters
                {
                    EstimatedNumberOfSupports = other.SupportParameters.EstimatedNumberOfSupports,
                    HeightEstimated = other.SupportParameters.HeightEstimated,
                    ProjectedArea = other.SupportParameters.ProjectedArea,
                    Volume = other.SupportParameters.Volume
                };
            }

            return newPartInfo;
        }

        /// <summary>
        /// Normalises Parts and CustomFields in place; PreviewFiles, as in the part conversion, is
        /// shared with the result and not copied.
        /// </summary>
        public static PlatformInfoV63 ToV63(this PlatformInfoV60 other)
        {
            if (other.Parts == null)
            {
                other.Parts = new List<PartInfoV60>();
            }

            if (other.CustomFields == null)
            {
                other.CustomFields = new Dictionary<string, object>();
            }

            var previewFiles = other.PreviewFiles ?? new List<string>();

            var newPlatformInfo = new PlatformInfoV63
            {
                SyncObject = other.SyncObject,
                ParentId = other.ParentId,
                PlatformFile = other.PlatformFile,
                PreviewFiles = previewFiles,
                BuildTimeEstimation = other.BuildTimeEstimation,
                Comment = other.Comment,
                CustomFields = new Dictionary<string, object>(other.CustomFields),
                Parts = other.Parts.Select(ToV63).ToList()
            };

            // MachineInfo is rebuilt with its name and build-processor machine id only when the
            // source has one.
            if (other.MachineInfo != null)
            {
                newPlatformInfo.MachineInfo = new ServiceV63.MachineInfo
                {
                    Name = other.MachineInfo.Name,
                    BuildProcessorMachineId = other.MachineInfo.BuildProcessorMachineId
                };
            }

            return newPlatformInfo;
        }

        /// <summary>
        /// Field-for-field copy; the V60 and V63 relations use the same member names.
        /// </summary>
        public static RevisionRelationV63 ToV63(this RevisionRelationV60 other)
        {
            var newRelation = new RevisionRelationV63
            {
                ChildGuid = other.ChildGuid,
                ParentGuid = other.ParentGuid,
                SplitGuid = other.SplitGuid,
                SplitIndex = other.SplitIndex,
                SplitWeight = other.SplitWeight
            };

            return newRelation;
        }

        /// <summary>
        /// Corners go through the Point3D overload; CustomFields is assigned by reference, so
        /// source and result share one dictionary.
        /// </summary>
        public static VirtualCopyV63 ToV63(this VirtualCopyV60 other)
        {
            var newVirtualCopy = new VirtualCopyV63
            {
                Guid = other.Guid,
                Max = other.Max.ToV63(),
                Min = other.Min.ToV63(),
                InstanceName = other.InstanceName,
                CustomFields = other.CustomFields
            };

            return newVirtualCopy;
        }

        /// <summary>
        /// Same member set as the V60 shape; DueDate and State are converted through their own V63
        /// overloads.
        /// </summary>
        public static OrderedPartInfoV63 ToV63(this ServiceV60.OrderedPartInfo other)
        {
            var orderedPart = new OrderedPartInfoV63
            {
                OrderedPartId = other.OrderedPartId,
                AssignedToBuilds = other.AssignedToBuilds,
                BuildSuccessfully = other.BuildSuccessfully,
                BuildUnsuccessfully = other.BuildUnsuccessfully,
                DueDate = other.DueDate.ToV63(),
                LastComment = other.LastComment,
                Material = other.Material,
                OrderedQuantity = other.OrderedQuantity,
                Technology = other.Technology,
                State = other.State.ToV63()
            };

            return orderedPart;
        }

        #endregion
    }
}
