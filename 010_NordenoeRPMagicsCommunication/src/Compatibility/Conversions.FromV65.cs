/*
 * Converts service data objects between contract versions as extension methods, mostly from the
 * ServiceV65 types down to V40, V41, V50, V60 and V63 and up to V90, plus one ServiceV63-to-V90
 * label set conversion. Each top-level conversion builds a new target object field by field and
 * calls the smaller conversions here for nested values such as relations, virtual copies, points,
 * nullable wrappers and enum states. The V40, V41 and V50 overloads in this file never read V65
 * fields themselves: they build the V60 form first and pass it to further overloads of the same
 * partial class. Several PartInfo and PlatformInfo conversions replace null collections on the
 * source object with empty ones before copying, so callers see their input changed after a call.
 */
using System;
using System.Linq;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
	internal static partial class Conversions
	{

        /// <summary>
        /// Copies a V63 label set into a new V90 set. A null set yields null, and a set whose Tags
        /// is null yields a set whose Tags keeps the new object's default. Each tag is rebuilt with
        /// its Title, Tag and Group in the same order, and a null entry in Tags throws
        /// NullReferenceException when its Title is read.
        /// </summary>
        public static ServiceV90.LabelTagSet ToV90(this ServiceV63.LabelTagSet other)
        {
            if (other == null)
            {
                return null;
            }

            ServiceV90.LabelTagSet result = new ServiceV90.LabelTagSet();
            if (other.Tags != null)
            {
                // A fresh list is built only when the source has tags, so an empty source list
                // gives an empty list rather than null.
                result.Tags = new System.Collections.Generic.List<ServiceV90.LabelTag>();
                foreach (ServiceV63.LabelTag labelTag in other.Tags)
                {
                    ServiceV90.LabelTag labelTagNew = new ServiceV90.LabelTag
                    {
                        Title = labelTag.Title,
                        Tag = labelTag.Tag,
                        Group = labelTag.Group
                    };

                    result.Tags.Add(labelTagNew);
                }
            }

            return result;
        }

		/// <summary>
		/// Downgrades in two hops: V65 to V50, which itself goes through V60, then the V50-to-V40
		/// overload of this class. A null argument fails inside ToV60 when its Relations is read.
		/// </summary>
		public static ServiceV40.PartInfo ToV40(this ServiceV65.PartInfo other)
		{
			return ToV40(ToV50(other));
		}

		/// <summary>
		/// Follows the same chain as ToV40 but ends in the V50-to-V41 overload, so every rule of
		/// the V60 step applies here too, including filling null collections on the source.
		/// </summary>
		public static ServiceV41.PartInfo ToV41(this ServiceV65.PartInfo other)
		{
			return ToV41(ToV50(other));
		}

		/// <summary>
		/// PlatformInfo takes the same V65 to V60 to V50 to V41 path, and the V60 step writes empty
		/// PreviewFiles and CustomFields back into the source when they are null.
		/// </summary>
		public static ServiceV41.PlatformInfo ToV41(this ServiceV65.PlatformInfo other)
		{
			return ToV41(ToV50(other));
		}

		/// <summary>
		/// Each V65-to-V50 overload builds the V60 form and hands it to the V60-to-V50 overload, so
		/// for these targets V65 fields are read only in the ToV60 conversions below.
		/// </summary>
		public static ServiceV50.PartInfo ToV50(this ServiceV65.PartInfo other)
		{
			return ToV50(ToV60(other));
		}

		public static ServiceV50.RevisionRelation ToV50(this ServiceV65.RevisionRelation other)
		{
			return ToV50(ToV60(other));
		}

		public static ServiceV50.VirtualCopy ToV50(this ServiceV65.VirtualCopy other)
		{
			return ToV50(ToV60(other));
		}

		public static ServiceV50.PlatformInfo ToV50(this ServiceV65.PlatformInfo other)
		{
			return ToV50(ToV60(other));
		}

		/// <summary>
		/// Builds a V60 part from a V65 part. It first writes empty collections into any null
		/// Relations, VirtualCopies, CustomFields and PreviewFiles of the source, which lets the
		/// initializer call Select without null checks but leaves the caller's object modified.
		/// </summary>
		public static ServiceV60.PartInfo ToV60(this ServiceV65.PartInfo other)
		{
			if (other.Relations == null)
			{
				other.Relations = new System.Collections.Generic.List<ServiceV65.RevisionRelation>();
			}

			if (other.VirtualCopies == null)
			{
				other.VirtualCopies = new System.Collections.Generic.List<ServiceV65.VirtualCopy>();
			}

			if (other.CustomFields == null)
			{
				other.CustomFields = new System.Collections.Generic.Dictionary<string, object>();
			}

			if (other.PreviewFiles == null)
			{
				other.PreviewFiles = new System.Collections.Generic.List<string>();
			}

			// Relations and VirtualCopies become new lists of converted elements, and a null
			// element in either list throws NullReferenceException. CustomFields is assigned from
			// the source dictionary directly instead of being built anew as in the PlatformInfo
			// conversions.
			ServiceV60.PartInfo result = new ServiceV60.PartInfo
			{
				RevisionGuid = other.RevisionGuid,
				ParentId = other.ParentId,
				File = other.File,
				Relations = other.Relations.Select(x => x.ToV60()).ToList(),
				SyncObject = other.SyncObject,
				VirtualCopies = other.VirtualCopies.Select(x => x.ToV60()).ToList(),
				CustomFields = other.CustomFields,
				OrderedPartId = other.OrderedPartId.ToV60()
			};

			// PartParameters keeps the result's default when the source has none. Otherwise every
			// count, area and volume is copied as is, and Max and Min go through the Point3D
			// conversion, which maps null to null.
			if (other.PartParameters != null)
			{
				result.PartParameters = new ServiceV60.PartParameters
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

			// Always true here because PreviewFiles was filled above. ToList gives the result its
			// own list, so adding to one list later does not change the other.
			if (other.PreviewFiles != null)
			{
				result.PreviewFiles = other.PreviewFiles.ToList();
			}

			// SupportParameters is rebuilt from its four estimates only when present; otherwise
			// the result keeps its default.
			if (other.SupportParameters != null)
			{
				result.SupportParameters = new ServiceV60.SupportParameters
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
		/// Copies the five relation fields one to one. There is no null check, so a null relation
		/// throws NullReferenceException.
		/// </summary>
		public static ServiceV60.RevisionRelation ToV60(this ServiceV65.RevisionRelation other)
		{
			return new ServiceV60.RevisionRelation
			{
				ChildGuid = other.ChildGuid,
				ParentGuid = other.ParentGuid,
				SplitGuid = other.SplitGuid,
				SplitIndex = other.SplitIndex,
				SplitWeight = other.SplitWeight
			};
		}

		/// <summary>
		/// Copies identity, bounds and name. Max and Min may be null and stay null, and
		/// CustomFields is assigned from the source without building a new dictionary.
		/// </summary>
		public static ServiceV60.VirtualCopy ToV60(this ServiceV65.VirtualCopy other)
		{
			return new ServiceV60.VirtualCopy
			{
				Guid = other.Guid,
				Max = other.Max.ToV60(),
				Min = other.Min.ToV60(),
				InstanceName = other.InstanceName,
				CustomFields = other.CustomFields
			};
		}

		/// <summary>
		/// Unlike the part conversion, a null Parts list is replaced only for this call through ??,
		/// so the source keeps its null Parts. PreviewFiles and CustomFields, by contrast, are
		/// written back to the source as empty collections.
		/// </summary>
		public static ServiceV60.PlatformInfo ToV60(this ServiceV65.PlatformInfo other)
		{
			if (other.PreviewFiles == null)
			{
				other.PreviewFiles = new System.Collections.Generic.List<string>();
			}

			if (other.CustomFields == null)
			{
				other.CustomFields = new System.Collections.Generic.Dictionary<string, object>();
			}

			// CustomFields is copied into a new dictionary, so adding or removing keys on the
			// result leaves the source unchanged, though the values are the same object
			// references. Each part goes through the PartInfo ToV60 above, which also fills that
			// part's null collections.
			ServiceV60.PlatformInfo result = new ServiceV60.PlatformInfo
			{
				SyncObject = other.SyncObject,
				ParentId = other.ParentId,
				PlatformFile = other.PlatformFile,
				BuildTimeEstimation = other.BuildTimeEstimation,
				Comment = other.Comment,
				CustomFields = new System.Collections.Generic.Dictionary<string, object>(other.CustomFields),
				Parts = (other.Parts ?? new System.Collections.Generic.List<ServiceV65.PartInfo>()).Select(x => x.ToV60()).ToList()
			};

			if (other.PreviewFiles != null)
			{
				result.PreviewFiles = other.PreviewFiles.ToList();
			}

			// Only Name and BuildProcessorMachineId are carried over, and a null MachineInfo
			// leaves the result's default in place.
			if (other.MachineInfo != null)
			{
				result.MachineInfo = new ServiceV60.MachineInfo
				{
					Name = other.MachineInfo.Name,
                    BuildProcessorMachineId = other.MachineInfo.BuildProcessorMachineId
				};
			}

			return result;
		}

		/// <summary>
		/// A set value is copied with its flag: for example, HasValue true and Value 42 gives
		/// HasValue true and Value 42. An unset value gives a freshly constructed instance, so
		/// whatever Value the source held is not carried across.
		/// </summary>
		public static ServiceV60.NullableInt ToV60(this ServiceV65.NullableInt other)
		{
			if (other.HasValue)
			{
				return new ServiceV60.NullableInt {Value = other.Value, HasValue = other.HasValue};
			}

			return new ServiceV60.NullableInt();
		}

		/// <summary>
		/// Null points map to null so optional bounds pass through; otherwise X, Y and Z are
		/// copied.
		/// </summary>
		public static ServiceV60.Point3D ToV60(this ServiceV65.Point3D point)
		{
			if (point == null)
			{
				return null;
			}

			return new ServiceV60.Point3D {X = point.X, Y = point.Y, Z = point.Z};
		}

		/// <summary>
		/// Like ToV60, this fills null Relations, VirtualCopies and CustomFields on the source
		/// object. PreviewFiles is not written back: a null list is replaced only in the local
		/// variable.
		/// </summary>
		public static ServiceV63.PartInfo ToV63(this ServiceV65.PartInfo other)
		{
			if (other.Relations == null)
			{
				other.Relations = new System.Collections.Generic.List<ServiceV65.RevisionRelation>();
			}

			if (other.VirtualCopies == null)
			{
				other.VirtualCopies = new System.Collections.Generic.List<ServiceV65.VirtualCopy>();
			}

			if (other.CustomFields == null)
			{
				other.CustomFields = new System.Collections.Generic.Dictionary<string, object>();
			}

		    // The result receives this list object itself rather than a ToList copy, so when the
		    // source had previews, both objects refer to one list.
		    var previewFiles = other.PreviewFiles ?? new System.Collections.Generic.List<string>();

            // Here CustomFields is copied into a new dictionary, unlike the V60 and V90 part
            // conversions, which assign the source dictionary.
            ServiceV63.PartInfo result = new ServiceV63.PartInfo
			{
				SyncObject = other.SyncObject,
				File = other.File,				
				PreviewFiles = previewFiles,
				RevisionGuid = other.RevisionGuid,
				ParentId = other.ParentId,				
				OrderedPartId = other.OrderedPartId.ToV63(),
				CustomFields = new System.Collections.Generic.Dictionary<string, object>(other.CustomFields)
			};

			if (other.PartParameters != null)
			{
				result.PartParameters = new ServiceV63.PartParameters
				{
					Max = other.PartParameters.Max.ToV63(),
					Min = other.PartParameters.Min.ToV63(),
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

			// Both checks always pass after the filling above, so Relations and VirtualCopies are
			// always new converted lists, empty when the source had none.
			if (other.Relations != null)
			{
				result.Relations = other.Relations.Select(x => x.ToV63()).ToList();
			}

			if (other.VirtualCopies != null)
			{
				result.VirtualCopies = other.VirtualCopies.Select(x => x.ToV63()).ToList();
			}

			if (other.SupportParameters != null)
			{
				result.SupportParameters = new ServiceV63.SupportParameters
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
		/// Writes empty Parts and CustomFields back to the source when they are null. PreviewFiles
		/// is only defaulted locally and is then shared with the result.
		/// </summary>
		public static ServiceV63.PlatformInfo ToV63(this ServiceV65.PlatformInfo other)
		{
			if (other.Parts == null)
			{
				other.Parts = new System.Collections.Generic.List<ServiceV65.PartInfo>();
			}

			if (other.CustomFields == null)
			{
				other.CustomFields = new System.Collections.Generic.Dictionary<string, object>();
			}

		    var previewFiles = other.PreviewFiles ?? new System.Collections.Generic.List<string>();

            // Parts are converted with the PartInfo ToV63 above, so each part's null collections
            // are filled as well.
            ServiceV63.PlatformInfo result = new ServiceV63.PlatformInfo
			{
				SyncObject = other.SyncObject,
				ParentId = other.ParentId,
				PlatformFile = other.PlatformFile,
				PreviewFiles = previewFiles,
				BuildTimeEstimation = other.BuildTimeEstimation,
				Comment = other.Comment,
				CustomFields = new System.Collections.Generic.Dictionary<string, object>(other.CustomFields),
				Parts = other.Parts.Select(x => x.ToV63()).ToList()
			};

			if (other.MachineInfo != null)
			{
				result.MachineInfo = new ServiceV63.MachineInfo
				{
					Name = other.MachineInfo.Name,
                    BuildProcessorMachineId = other.MachineInfo.BuildProcessorMachineId
				};
			}

			return result;
		}

		public static ServiceV63.RevisionRelation ToV63(this ServiceV65.RevisionRelation other)
		{
			return new ServiceV63.RevisionRelation
			{
				ChildGuid = other.ChildGuid,
				ParentGuid = other.ParentGuid,
				SplitGuid = other.SplitGuid,
				SplitIndex = other.SplitIndex,
				SplitWeight = other.SplitWeight
			};
		}

		public static ServiceV63.VirtualCopy ToV63(this ServiceV65.VirtualCopy other)
		{
			return new ServiceV63.VirtualCopy
			{
				Guid = other.Guid,
				Max = other.Max.ToV63(),
				Min = other.Min.ToV63(),
				InstanceName = other.InstanceName,
				CustomFields = other.CustomFields
			};
		}

		/// <summary>
		/// Copies the order tracking fields. DueDate and State go through the conversions below, so
		/// an unknown state throws ArgumentOutOfRangeException and aborts the whole part conversion
		/// that called this one.
		/// </summary>
		public static ServiceV63.OrderedPartInfo ToV63(this ServiceV65.OrderedPartInfo other)
		{
			return new ServiceV63.OrderedPartInfo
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
		}

		/// <summary>
		/// Maps the three known states by name. Any other value, such as an integer cast to the
		/// enum that matches no member, throws ArgumentOutOfRangeException naming the parameter.
		/// </summary>
		public static ServiceV63.OrderedPartState ToV63(this ServiceV65.OrderedPartState other)
		{
			switch (other)
			{
				case ServiceV65.OrderedPartState.Default:
					return ServiceV63.OrderedPartState.Default;
				case ServiceV65.OrderedPartState.Obsolete:
					return ServiceV63.OrderedPartState.Obsolete;
				case ServiceV65.OrderedPartState.Split:
					return ServiceV63.OrderedPartState.Split;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// Only Value is set on the result; no other member of the source is read.
		/// </summary>
		public static ServiceV63.NullableDateTime ToV63(this ServiceV65.NullableDateTime other)
		{
			return new ServiceV63.NullableDateTime {Value = other.Value};
		}

		/// <summary>
		/// Maps the three load settings by name; any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static ServiceV63.PartLoadSetting ToV63(this ServiceV65.PartLoadSetting other)
		{
			switch (other)
			{
				case ServiceV65.PartLoadSetting.Active:
					return ServiceV63.PartLoadSetting.Active;
				case ServiceV65.PartLoadSetting.Modeler:
					return ServiceV63.PartLoadSetting.Modeler;
				case ServiceV65.PartLoadSetting.New:
					return ServiceV63.PartLoadSetting.New;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// Maps the three memory settings by name; any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static ServiceV63.PartMemorySetting ToV63(this ServiceV65.PartMemorySetting other)
		{
			switch (other)
			{
				case ServiceV65.PartMemorySetting.Compact:
					return ServiceV63.PartMemorySetting.Compact;
				case ServiceV65.PartMemorySetting.OnDisk:
					return ServiceV63.PartMemorySetting.OnDisk;
				case ServiceV65.PartMemorySetting.Standard:
					return ServiceV63.PartMemorySetting.Standard;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// Same rule as the V60 wrapper: a set value keeps its Value and flag, and an unset one
		/// becomes a fresh default instance.
		/// </summary>
		public static ServiceV63.NullableInt ToV63(this ServiceV65.NullableInt other)
		{
			if (other.HasValue)
			{
				return new ServiceV63.NullableInt {Value = other.Value, HasValue = other.HasValue};
			}

			return new ServiceV63.NullableInt();
		}

		/// <summary>
		/// Null stays null; otherwise the three coordinates are copied into a new V63 point.
		/// </summary>
		public static ServiceV63.Point3D ToV63(this ServiceV65.Point3D point)
		{
			if (point == null)
			{
				return null;
			}

			return new ServiceV63.Point3D {X = point.X, Y = point.Y, Z = point.Z};
		}

        /// <summary>
        /// Mirrors the V63-to-V90 label set conversion: null in gives null, null Tags keeps the
        /// default, and each tag is copied field by field in order.
        /// </summary>
        public static ServiceV63.LabelTagSet ToV63(this ServiceV65.LabelTagSet other)
        {
            if (other == null)
            {
                return null;
            }

            ServiceV63.LabelTagSet result = new ServiceV63.LabelTagSet();
            if (other.Tags != null)
            {
                result.Tags = new System.Collections.Generic.List<ServiceV63.LabelTag>();
                foreach (ServiceV65.LabelTag labelTag in other.Tags)
                {
                    ServiceV63.LabelTag labelTagNew = new ServiceV63.LabelTag
                    {
                        Title = labelTag.Title,
                        Tag = labelTag.Tag,
                        Group = labelTag.Group
                    };

                    result.Tags.Add(labelTagNew);
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same steps as the V60 part conversion, including writing empty collections
        /// into the source, with every nested value converted to V90. CustomFields is again
        /// assigned from the source rather than rebuilt.
        /// </summary>
        public static ServiceV90.PartInfo ToV90(this ServiceV65.PartInfo other)
        {
            if (other.Relations == null)
            {
                other.Relations = new System.Collections.Generic.List<ServiceV65.RevisionRelation>();
            }

            if (other.VirtualCopies == null)
            {
                other.VirtualCopies = new System.Collections.Generic.List<ServiceV65.VirtualCopy>();
            }

            if (other.CustomFields == null)
            {
                other.CustomFields = new System.Collections.Generic.Dictionary<string, object>();
            }

            if (other.PreviewFiles == null)
            {
                other.PreviewFiles = new System.Collections.Generic.List<string>();
            }

            ServiceV90.PartInfo result = new ServiceV90.PartInfo
            {
                RevisionGuid = other.RevisionGuid,
                ParentId = other.ParentId,
                File = other.File,
                Relations = other.Relations.Select(x => x.ToV90()).ToList(),
                SyncObject = other.SyncObject,
                VirtualCopies = other.VirtualCopies.Select(x => x.ToV90()).ToList(),
                CustomFields = other.CustomFields,
                OrderedPartId = other.OrderedPartId.ToV90()
            };

            if (other.PartParameters != null)
            {
                result.PartParameters = new ServiceV90.PartParameters
                {
                    Max = other.PartParameters.Max.ToV90(),
                    Min = other.PartParameters.Min.ToV90(),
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

            if (other.PreviewFiles != null)
            {
                result.PreviewFiles = other.PreviewFiles.ToList();
            }

            if (other.SupportParameters != null)
            {
                result.SupportParameters = new ServiceV90.SupportParameters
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
        /// Copies the five relation fields unchanged; a null relation throws
        /// NullReferenceException.
        /// </summary>
        public static ServiceV90.RevisionRelation ToV90(this ServiceV65.RevisionRelation other)
        {
            return new ServiceV90.RevisionRelation
            {
                ChildGuid = other.ChildGuid,
                ParentGuid = other.ParentGuid,
                SplitGuid = other.SplitGuid,
                SplitIndex = other.SplitIndex,
                SplitWeight = other.SplitWeight
            };
        }
        /// <summary>
        /// Max and Min go through ToV90 point conversions, and CustomFields is assigned from the
        /// source directly.
        /// </summary>
        public static ServiceV90.VirtualCopy ToV90(this ServiceV65.VirtualCopy other)
        {
            return new ServiceV90.VirtualCopy
            {
                Guid = other.Guid,
                Max = other.Max.ToV90(),
                Min = other.Min.ToV90(),
                InstanceName = other.InstanceName,
                CustomFields = other.CustomFields
            };
        }

        /// <summary>
        /// Copies what the V60 platform conversion copies and adds BuildId. A null Parts list is
        /// substituted only for this call, while null PreviewFiles and CustomFields are written
        /// back to the source.
        /// </summary>
        public static ServiceV90.PlatformInfo ToV90(this ServiceV65.PlatformInfo other)
        {
            if (other.PreviewFiles == null)
            {
                other.PreviewFiles = new System.Collections.Generic.List<string>();
            }

            if (other.CustomFields == null)
            {
                other.CustomFields = new System.Collections.Generic.Dictionary<string, object>();
            }

            ServiceV90.PlatformInfo result = new ServiceV90.PlatformInfo
            {
                SyncObject = other.SyncObject,
                ParentId = other.ParentId,
                PlatformFile = other.PlatformFile,
                BuildTimeEstimation = other.BuildTimeEstimation,
                Comment = other.Comment,
                CustomFields = new System.Collections.Generic.Dictionary<string, object>(other.CustomFields),
                Parts = (other.Parts ?? new System.Collections.Generic.List<ServiceV65.PartInfo>()).Select(x => x.ToV90()).ToList(),
                BuildId = other.BuildId.ToV90()
            };

            if (other.PreviewFiles != null)
            {
                result.PreviewFiles = other.PreviewFiles.ToList();
            }

            if (other.MachineInfo != null)
            {
                result.MachineInfo = new ServiceV90.MachineInfo
                {
                    Name = other.MachineInfo.Name,
                    BuildProcessorMachineId = other.MachineInfo.BuildProcessorMachineId
                };
            }

            return result;
        }

        /// <summary>
        /// A set value keeps Value and flag. An unset one becomes a fresh default instance,
        /// dropping the source's Value.
        /// </summary>
        public static ServiceV90.NullableInt ToV90(this ServiceV65.NullableInt other)
        {
            if (other.HasValue)
            {
                return new ServiceV90.NullableInt { Value = other.Value, HasValue = other.HasValue };
            }

            return new ServiceV90.NullableInt();
        }

        /// <summary>
        /// Only Value is carried into the V90 wrapper.
        /// </summary>
        public static ServiceV90.NullableDateTime ToV90(this ServiceV65.NullableDateTime other)
        {
            return new ServiceV90.NullableDateTime { Value = other.Value };
        }

        /// <summary>
        /// Maps the three known states by name; any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static ServiceV90.OrderedPartState ToV90(this ServiceV65.OrderedPartState other)
        {
            switch (other)
            {
                case ServiceV65.OrderedPartState.Default:
                    return ServiceV90.OrderedPartState.Default;
                case ServiceV65.OrderedPartState.Obsolete:
                    return ServiceV90.OrderedPartState.Obsolete;
                case ServiceV65.OrderedPartState.Split:
                    return ServiceV90.OrderedPartState.Split;
                default:
                    throw new ArgumentOutOfRangeException("other");
            }
        }

        /// <summary>
        /// Maps the three load settings by name; any other value throws ArgumentOutOfRangeException
        /// naming oldLoadSetting.
        /// </summary>
        public static ServiceV90.PartLoadSetting ToV90(this ServiceV65.PartLoadSetting oldLoadSetting)
        {
            switch (oldLoadSetting)
            {
                case ServiceV65.PartLoadSetting.Active:
                    return ServiceV90.PartLoadSetting.Active;
                case ServiceV65.PartLoadSetting.Modeler:
                    return ServiceV90.PartLoadSetting.Modeler;
                case ServiceV65.PartLoadSetting.New:
                    return ServiceV90.PartLoadSetting.New;
                default:
                    throw new ArgumentOutOfRangeException("oldLoadSetting");
            }
        }

    }
}
