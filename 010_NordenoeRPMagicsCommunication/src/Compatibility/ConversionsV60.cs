/*
 * Converts ServiceV63 data contracts into their ServiceV60 counterparts through extension methods
 * that all share the name ToV60 and are told apart by parameter type. The platform conversion is
 * the entry point for a whole build: it maps each part through the part conversion. The part
 * conversion in turn calls the smaller overloads for revision relations, virtual copies, the
 * ordered part id and Max/Min points. Several conversions first replace null collections on the
 * V63 input with empty ones, so the caller's source objects are changed as a side effect.
 */
using System.Linq;
using Nordeno.eRP.Magics.Communication.ServiceV60;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
    internal static partial class Conversions
    {
        /// <summary>
        /// Before mapping, null Relations, VirtualCopies, CustomFields and PreviewFiles on the
        /// input are replaced with empty collections, so after the call the caller's V63 part never
        /// holds null in these four.
        /// </summary>
        public static PartInfo ToV60(this Nordeno.eRP.Magics.Communication.ServiceV63.PartInfo other)
        {
            if (other.Relations == null)
            {
                other.Relations = new System.Collections.Generic.List<Nordeno.eRP.Magics.Communication.ServiceV63.RevisionRelation>();
            }
            if (other.VirtualCopies == null)
            {
                other.VirtualCopies = new System.Collections.Generic.List<Nordeno.eRP.Magics.Communication.ServiceV63.VirtualCopy>();
            }
            if (other.CustomFields == null)
            {
                other.CustomFields = new System.Collections.Generic.Dictionary<string, object>();
            }
            if (other.PreviewFiles == null)
            {
                other.PreviewFiles = new System.Collections.Generic.List<string>();
            }
            // Select(ToV60) binds to the RevisionRelation or VirtualCopy overload by element type,
            // and each element becomes a new V60 object; an empty source gives an empty list,
            // never null. CustomFields is assigned as is, not passed to a new Dictionary as the
            // platform conversion does.
            var result = new PartInfo
            {
                RevisionGuid = other.RevisionGuid,
                ParentId = other.ParentId,
                File = other.File,
                Relations = other.Relations.Select(ToV60).ToList(),
                SyncObject = other.SyncObject,
                VirtualCopies = other.VirtualCopies.Select(ToV60).ToList(),
                CustomFields = other.CustomFields,
                OrderedPartId = other.OrderedPartId.ToV60()
            };
            // With no PartParameters on the source, the result's property keeps whatever the V60
            // type initializes it to; Max and Min go through the Point3D overload, so a missing
            // point stays null.
            if (other.PartParameters != null)
            {
                result.PartParameters = new PartParameters
                {
                    Max = other.PartParameters.Max.ToV60(),
                    Min = other.PartParameters.Min.ToV60(),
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
            // ToList gives the result its own list, so later adds or removes on either preview
            // list do not reach the other.
            if (other.PreviewFiles != null)
            {
                result.PreviewFiles = other.PreviewFiles.ToList();
            }
            if (other.SupportParameters != null)
            {
                result.SupportParameters = new SupportParameters
                {
                    EstimatedNumberOfSupports = other.SupportParameters.EstimatedNumberOfSupports,
                    HeightEstimated = other.SupportParameters.HeightEstimated,
                    ProjectedArea = other.SupportParameters.ProjectedArea,
                    Volume = other.SupportParameters.Volume
                };
            }
            return result;
        }

        /// <summary>
        /// Copies the five relation fields one to one; a null element in Relations fails here when
        /// its members are read.
        /// </summary>
        public static RevisionRelation ToV60(this Nordeno.eRP.Magics.Communication.ServiceV63.RevisionRelation other)
        {
            return new RevisionRelation
            {
                ChildGuid = other.ChildGuid,
                ParentGuid = other.ParentGuid,
                SplitGuid = other.SplitGuid,
                SplitIndex = other.SplitIndex,
                SplitWeight = other.SplitWeight
            };
        }

        public static VirtualCopy ToV60(this Nordeno.eRP.Magics.Communication.ServiceV63.VirtualCopy other)
        {
            return new VirtualCopy
            {
                Guid = other.Guid,
                Max = other.Max.ToV60(),
                Min = other.Min.ToV60(),
                InstanceName = other.InstanceName,
                CustomFields = other.CustomFields
            };
        }

        /// <summary>
        /// Fills null PreviewFiles and CustomFields on the input just as the part conversion does,
        /// but Parts gets no default, so a null Parts makes Select throw ArgumentNullException.
        /// </summary>
        public static PlatformInfo ToV60(this Nordeno.eRP.Magics.Communication.ServiceV63.PlatformInfo other)
        {
            if (other.PreviewFiles == null)
            {
                other.PreviewFiles = new System.Collections.Generic.List<string>();
            }

            if (other.CustomFields == null)
            {
                other.CustomFields = new System.Collections.Generic.Dictionary<string, object>();
            }

            // CustomFields is copied into a fresh Dictionary, so later key changes on either side
            // stay apart while the stored object values are still shared; each part also goes
            // through ToV60(PartInfo), which fills that part's null collections in place.
            var result = new PlatformInfo
            {
                SyncObject = other.SyncObject,
                ParentId = other.ParentId,
                PlatformFile = other.PlatformFile,
                BuildTimeEstimation = other.BuildTimeEstimation,
                Comment = other.Comment,
                CustomFields = new System.Collections.Generic.Dictionary<string, object>(other.CustomFields),
                Parts = other.Parts.Select(ToV60).ToList()
            };
            if (other.PreviewFiles != null)
            {
                result.PreviewFiles = other.PreviewFiles.ToList();
            }

            // MachineInfo is rebuilt only when present; otherwise the result keeps its default.
            if (other.MachineInfo != null)
            {
                result.MachineInfo = new MachineInfo { Name = other.MachineInfo.Name, BuildProcessorMachineId = other.MachineInfo.BuildProcessorMachineId };
            }

            return result;
        }

        /// <summary>
        /// Only a set value is carried over. {HasValue = true, Value = 7} becomes a new {Value = 7,
        /// HasValue = true}, while any input with HasValue false yields default(NullableInt),
        /// dropping whatever Value it held.
        /// </summary>
        public static NullableInt ToV60(this Nordeno.eRP.Magics.Communication.ServiceV63.NullableInt other)
        {
            return other.HasValue
                 ? new NullableInt { Value = other.Value, HasValue = other.HasValue }
                 : default(NullableInt);
        }

        /// <summary>
        /// A null point maps to null, so optional Max/Min points pass through without a check at
        /// each call site.
        /// </summary>
        public static Point3D ToV60(this Nordeno.eRP.Magics.Communication.ServiceV63.Point3D point)
        {
            if (point == null)
            {
                return null;
            }
            return new Point3D
            {
                X = point.X,
                Y = point.Y,
                Z = point.Z
            };
        }
    }
}
