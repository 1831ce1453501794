/*
 * Converts data objects between the ServiceV90 contract and older service versions (V65, V63, V60,
 * V50, V41, V40), and upgrades a few V65 types to V90: memory settings, points, ordered-part info
 * and label tags. Downgrades to V60, V63 and V65 map each field by hand and recurse into
 * relations, virtual copies, parts, points and enums through same-named overloads. V50, V41 and
 * V40 are reached by first running the V60 converter and then handing its result down the chain.
 * The PartInfo and PlatformInfo converters to V60, V63 and V65 write empty collections back into
 * the input where fields are null, so callers see those changes afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
	internal static partial class Conversions
	{
		#region ToV90
		/// <summary>
		/// Maps each V65 memory setting to the V90 member of the same name. Any other value, such
		/// as an undefined integer cast to the enum, reaches default and throws
		/// ArgumentOutOfRangeException naming "other".
		/// </summary>
		public static ServiceV90.PartMemorySetting ToV90(this ServiceV65.PartMemorySetting other)
		{
			switch (other)
			{
				case ServiceV65.PartMemorySetting.Compact:
					return ServiceV90.PartMemorySetting.Compact;
				case ServiceV65.PartMemorySetting.OnDisk:
					return ServiceV90.PartMemorySetting.OnDisk;
				case ServiceV65.PartMemorySetting.Standard:
					return ServiceV90.PartMemorySetting.Standard;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		public static ServiceV90.Point3D ToV90(this ServiceV65.Point3D point)
		{
			// Null maps to null rather than throwing, so an optional point stays absent. Otherwise
			// X, Y and Z are copied into a new V90 instance, so (1.5, 2, 3) stays (1.5, 2, 3).
			if (point == null)
			{
				return null;
			}

			return new ServiceV90.Point3D
			{
				X = point.X,
				Y = point.Y,
				Z = point.Z
			};
		}

		public static ServiceV90.OrderedPartInfo ToV90(this ServiceV65.OrderedPartInfo other)
		{
			// Scalar fields are copied as they are. DueDate and State go through the matching
			// ToV90 overloads rather than direct assignment.
			return new ServiceV90.OrderedPartInfo
				{
					OrderedPartId = other.OrderedPartId,
					AssignedToBuilds = other.AssignedToBuilds,
					BuildSuccessfully = other.BuildSuccessfully,
					BuildUnsuccessfully = other.BuildUnsuccessfully,
					DueDate = ToV90(other.DueDate),
					LastComment = other.LastComment,
					Material = other.Material,
					OrderedQuantity = other.OrderedQuantity,
					Technology = other.Technology,
					State = ToV90(other.State)
				};
		}

		public static ServiceV90.LabelTagSet ToV90(this ServiceV65.LabelTagSet other)
		{
			// A null set yields null. If Tags is null, the result's Tags keeps whatever its
			// constructor set, so a missing tag list is not turned into an empty one. Otherwise
			// each tag is rebuilt from Title, Tag and Group in source order.
			if (other == null)
			{
				return null;
			}

			var result = new ServiceV90.LabelTagSet();

			if (other.Tags != null)
			{
				result.Tags = new List<ServiceV90.LabelTag>();

				foreach (var tag in other.Tags)
				{
					var newTag = new ServiceV90.LabelTag
						{
							Title = tag.Title,
							Tag = tag.Tag,
							Group = tag.Group
						};

					result.Tags.Add(newTag);
				}
			}

			return result;
		}
		#endregion

		#region V40
		/// <summary>
		/// Reaches V40 in three hops: ToV60, then V60 to V50, then V50 to V40. Any change the V60
		/// step makes to the input therefore also happens here.
		/// </summary>
		public static ServiceV40.PartInfo ToV40(this ServiceV90.PartInfo other)
		{
			return ToV40(ToV50(other));
		}
		#endregion

		#region V41
		/// <summary>
		/// Lowers the part to V50 through the V60 step, then converts it with the V50-to-V41
		/// overload.
		/// </summary>
		public static ServiceV41.PartInfo ToV41(this ServiceV90.PartInfo other)
		{
			return ToV41(ToV50(other));
		}

		/// <summary>
		/// Runs ToV60(PlatformInfo) first, so every part on the platform is converted, and has its
		/// null collections filled, before the V50 and V41 steps.
		/// </summary>
		public static ServiceV41.PlatformInfo ToV41(this ServiceV90.PlatformInfo other)
		{
			return ToV41(ToV50(other));
		}
		#endregion

		#region ToV50
		public static ServiceV50.PartInfo ToV50(this ServiceV90.PartInfo other)
		{
			// Each V50 converter routes through the V60 converter for the same type and then the
			// V60-to-V50 overload, so V50 output holds only what the V60 step kept.
			return ToV50(ToV60(other));
		}

		public static ServiceV50.RevisionRelation ToV50(this ServiceV90.RevisionRelation other)
		{
			return ToV50(ToV60(other));
		}

		public static ServiceV50.VirtualCopy ToV50(this ServiceV90.VirtualCopy other)
		{
			return ToV50(ToV60(other));
		}

		public static ServiceV50.PlatformInfo ToV50(this ServiceV90.PlatformInfo other)
		{
			return ToV50(ToV60(other));
		}
		#endregion

		#region V60
		public static ServiceV60.PartInfo ToV60(this ServiceV90.PartInfo other)
		{
			// Null collections are replaced with empty ones on the input object itself before
			// mapping. This keeps the Select calls below from seeing null, and the caller's
			// PartInfo keeps these empty collections afterward.
			if (other.Relations == null)
			{
				other.Relations = new List<ServiceV90.RevisionRelation>();
			}

			if (other.VirtualCopies == null)
			{
				other.VirtualCopies = new List<ServiceV90.VirtualCopy>();
			}

			if (other.CustomFields == null)
			{
				other.CustomFields = new Dictionary<string, object>();
			}

		    if (other.PreviewFiles == null)
		    {
		        other.PreviewFiles = new List<string>();
		    }

			// Relations and virtual copies are converted one by one into new lists. CustomFields
			// is assigned from the input as it is, whereas the V63 and V65 converters build a new
			// Dictionary from it.
			var result = new ServiceV60.PartInfo
				{
					RevisionGuid = other.RevisionGuid,
					ParentId = other.ParentId,
					File = other.File,
					Relations = other.Relations.Select(x => ToV60(x)).ToList(),
					SyncObject = other.SyncObject,
					VirtualCopies = other.VirtualCopies.Select(x => ToV60(x)).ToList(),
					CustomFields = other.CustomFields,
                    OrderedPartId = ToV60(other.OrderedPartId)
				};

			// PartParameters stays unset when the input has none. Its Max and Min corners go
			// through ToV60(Point3D), so a null corner stays null.
			if (other.PartParameters != null)
			{
				result.PartParameters = new ServiceV60.PartParameters()
					{
						Max = ToV60(other.PartParameters.Max),
						Min = ToV60(other.PartParameters.Min),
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

		    // PreviewFiles was made non-null above, so this branch always runs and gives the
		    // result its own list through ToList.
		    if (other.PreviewFiles != null)
		    {
		        result.PreviewFiles = other.PreviewFiles.ToList();
		    }

			// SupportParameters is copied only when present, with its four values passed through
			// unchanged.
			if (other.SupportParameters != null)
			{
				result.SupportParameters = new ServiceV60.SupportParameters()
					{
						EstimatedNumberOfSupports = other.SupportParameters.EstimatedNumberOfSupports,
						HeightEstimated = other.SupportParameters.HeightEstimated,
						ProjectedArea = other.SupportParameters.ProjectedArea,
						Volume = other.SupportParameters.Volume
					};
			}

			return result;
		}

		public static ServiceV60.RevisionRelation ToV60(this ServiceV90.RevisionRelation other)
		{
			// Copies the split link unchanged: an index of 2 with a weight of 0.5 stays 2 and 0.5.
			return new ServiceV60.RevisionRelation
				{
					ChildGuid = other.ChildGuid,
					ParentGuid = other.ParentGuid,
					SplitGuid = other.SplitGuid,
					SplitIndex = other.SplitIndex,
					SplitWeight = other.SplitWeight
				};
		}

		public static ServiceV60.VirtualCopy ToV60(this ServiceV90.VirtualCopy other)
		{
			// The corners convert with null preserved, and CustomFields is passed through from the
			// input rather than rebuilt.
			return new ServiceV60.VirtualCopy
				{
					Guid = other.Guid,
					Max = ToV60(other.Max),
					Min = ToV60(other.Min),
					InstanceName = other.InstanceName,
					CustomFields = other.CustomFields
				};
		}

		public static ServiceV60.PlatformInfo ToV60(this ServiceV90.PlatformInfo other)
		{
			// PreviewFiles and CustomFields are filled in on the input object. Parts is only
			// defaulted locally with ?? below, so a null Parts on the caller stays null.
			if (other.PreviewFiles == null)
			{
				other.PreviewFiles = new List<string>();
			}

			if (other.CustomFields == null)
			{
				other.CustomFields = new Dictionary<string, object>();
			}

			// CustomFields is copied into a new Dictionary, so adding or removing keys on the
			// result does not change the input's dictionary. Each part goes through
			// ToV60(PartInfo), which fills that part's null collections in place.
			var result = new ServiceV60.PlatformInfo()
				{
					SyncObject = other.SyncObject,
					ParentId = other.ParentId,
					PlatformFile = other.PlatformFile,
					BuildTimeEstimation = other.BuildTimeEstimation,
					Comment = other.Comment,
					CustomFields = new Dictionary<string, object>(other.CustomFields),
					Parts = (other.Parts ?? new List<ServiceV90.PartInfo>()).Select(x => ToV60(x)).ToList()
				};

			if (other.PreviewFiles != null)
			{
				result.PreviewFiles = other.PreviewFiles.ToList();
			}

			// MachineInfo is rebuilt from Name and BuildProcessorMachineId only when the input has
			// one. Otherwise the result keeps what its constructor set.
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

		public static ServiceV60.NullableInt ToV60(this ServiceV90.NullableInt other)
		{
			// Copies only a value that is present: HasValue true with Value 7 becomes Value 7 with
			// HasValue true. HasValue false returns the target type's default, whatever Value
			// held.
			return other.HasValue ? new ServiceV60.NullableInt
			{
				Value = other.Value,
				HasValue = other.HasValue
			} : default(ServiceV60.NullableInt);
		}

		public static ServiceV60.Point3D ToV60(this ServiceV90.Point3D point)
		{
			// Uses the same null-preserving copy as the V65-to-V90 point converter, here for part
			// bounds and virtual copy corners.
			if (point == null)
			{
				return null;
			}

			return new ServiceV60.Point3D
			{
				X = point.X,
				Y = point.Y,
				Z = point.Z
			};
		}
		#endregion

		#region ToV63
		public static ServiceV63.PartInfo ToV63(this ServiceV90.PartInfo other)
		{
			// Relations, VirtualCopies and CustomFields are filled in on the input object.
			// PreviewFiles is not; it is read through ?? instead, so the caller's PreviewFiles
			// stays null if it was.
			if (other.Relations == null)
			{
				other.Relations = new List<ServiceV90.RevisionRelation>();
			}

			if (other.VirtualCopies == null)
			{
				other.VirtualCopies = new List<ServiceV90.VirtualCopy>();
			}

			if (other.CustomFields == null)
			{
				other.CustomFields = new Dictionary<string, object>();
			}

			var previewFiles = other.PreviewFiles ?? new List<string>();

			// The result gets the input's PreviewFiles list itself when there is one, not a copy
			// made here. CustomFields, by contrast, is copied into a new Dictionary.
			var result = new ServiceV63.PartInfo
				{
					SyncObject = other.SyncObject,
					File = other.File,
					PreviewFiles = previewFiles,
					RevisionGuid = other.RevisionGuid,
					ParentId = other.ParentId,
					OrderedPartId = ToV63(other.OrderedPartId),
					CustomFields = new Dictionary<string, object>(other.CustomFields)
				};

			if (other.PartParameters != null)
			{
				result.PartParameters = new ServiceV63.PartParameters()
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

			// Relations and VirtualCopies were made non-null above, so these branches always map
			// them into new lists.
			if (other.Relations != null)
			{
				result.Relations = other.Relations.Select(x => ToV63(x)).ToList();
			}

			if (other.VirtualCopies != null)
			{
				result.VirtualCopies = other.VirtualCopies.Select(x => ToV63(x)).ToList();
			}

			if (other.SupportParameters != null)
			{
				result.SupportParameters = new ServiceV63.SupportParameters()
					{
						EstimatedNumberOfSupports = other.SupportParameters.EstimatedNumberOfSupports,
						HeightEstimated = other.SupportParameters.HeightEstimated,
						ProjectedArea = other.SupportParameters.ProjectedArea,
						Volume = other.SupportParameters.Volume
					};
			}

			return result;
		}

		public static ServiceV63.PlatformInfo ToV63(this ServiceV90.PlatformInfo other)
		{
			// Unlike the V60 platform converter, this one writes a default Parts list back to the
			// input. It leaves PreviewFiles untouched and reads it through ?? below.
			if (other.Parts == null)
			{
				other.Parts = new List<ServiceV90.PartInfo>();
			}

			if (other.CustomFields == null)
			{
				other.CustomFields = new Dictionary<string, object>();
			}

			var previewFiles = other.PreviewFiles ?? new List<string>();

			// Each part goes through ToV63(PartInfo), which fills that part's null Relations,
			// VirtualCopies and CustomFields in place.
			var result = new ServiceV63.PlatformInfo
				{
					SyncObject = other.SyncObject,
					ParentId = other.ParentId,
					PlatformFile = other.PlatformFile,
					PreviewFiles = previewFiles,
					BuildTimeEstimation = other.BuildTimeEstimation,
					Comment = other.Comment,
					CustomFields = new Dictionary<string, object>(other.CustomFields),
					Parts = other.Parts.Select(x => ToV63(x)).ToList()
				};

			// MachineInfo is copied only when present.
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

		public static ServiceV63.RevisionRelation ToV63(this ServiceV90.RevisionRelation other)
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

		public static ServiceV63.VirtualCopy ToV63(this ServiceV90.VirtualCopy other)
		{
			return new ServiceV63.VirtualCopy
				{
					Guid = other.Guid,
					Max = ToV63(other.Max),
					Min = ToV63(other.Min),
					InstanceName = other.InstanceName,
					CustomFields = other.CustomFields
				};
		}

		public static ServiceV63.OrderedPartInfo ToV63(this ServiceV90.OrderedPartInfo other)
		{
			// Copies field by field; DueDate and State use their ToV63 overloads. A State outside
			// Default, Obsolete and Split throws there and aborts the whole conversion.
			return new ServiceV63.OrderedPartInfo
				{
					OrderedPartId = other.OrderedPartId,
					AssignedToBuilds = other.AssignedToBuilds,
					BuildSuccessfully = other.BuildSuccessfully,
					BuildUnsuccessfully = other.BuildUnsuccessfully,
					DueDate = ToV63(other.DueDate),
					LastComment = other.LastComment,
					Material = other.Material,
					OrderedQuantity = other.OrderedQuantity,
					Technology = other.Technology,
					State = ToV63(other.State)
				};
		}

		public static ServiceV63.OrderedPartState ToV63(this ServiceV90.OrderedPartState other)
		{
			// Each listed state maps by name. Any other value throws ArgumentOutOfRangeException.
			switch (other)
			{
				case ServiceV90.OrderedPartState.Default:
					return ServiceV63.OrderedPartState.Default;
				case ServiceV90.OrderedPartState.Obsolete:
					return ServiceV63.OrderedPartState.Obsolete;
				case ServiceV90.OrderedPartState.Split:
					return ServiceV63.OrderedPartState.Split;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		public static ServiceV63.NullableDateTime ToV63(this ServiceV90.NullableDateTime other)
		{
			// Builds a new instance from Value alone; no other member of the target is set here.
			return new ServiceV63.NullableDateTime
				{
					Value = other.Value
				};
		}

		public static ServiceV63.PartLoadSetting ToV63(this ServiceV90.PartLoadSetting other)
		{
			// Maps Active, Modeler and New by name. Any other value throws
			// ArgumentOutOfRangeException.
			switch (other)
			{
				case ServiceV90.PartLoadSetting.Active:
					return ServiceV63.PartLoadSetting.Active;
				case ServiceV90.PartLoadSetting.Modeler:
					return ServiceV63.PartLoadSetting.Modeler;
				case ServiceV90.PartLoadSetting.New:
					return ServiceV63.PartLoadSetting.New;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		public static ServiceV63.PartMemorySetting ToV63(this ServiceV90.PartMemorySetting other)
		{
			// Mirrors the V65-to-V90 memory setting mapper, in the downward direction to V63.
			switch (other)
			{
				case ServiceV90.PartMemorySetting.Compact:
					return ServiceV63.PartMemorySetting.Compact;
				case ServiceV90.PartMemorySetting.OnDisk:
					return ServiceV63.PartMemorySetting.OnDisk;
				case ServiceV90.PartMemorySetting.Standard:
					return ServiceV63.PartMemorySetting.Standard;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		public static ServiceV63.NullableInt ToV63(this ServiceV90.NullableInt other)
		{
			// Follows the same presence rule as ToV60(NullableInt): a missing value yields the
			// target default.
			return other.HasValue ? new ServiceV63.NullableInt
			{
				Value = other.Value,
				HasValue = other.HasValue
			} : default(ServiceV63.NullableInt);
		}

		public static ServiceV63.Point3D ToV63(this ServiceV90.Point3D point)
		{
			if (point == null)
			{
				return null;
			}

			return new ServiceV63.Point3D
			{
				X = point.X,
				Y = point.Y,
				Z = point.Z
			};
		}

		public static ServiceV63.LabelTagSet ToV63(this ServiceV90.LabelTagSet other)
		{
			// Takes the same shape as the V65-to-V90 label mapper: a null set gives null, a null
			// Tags leaves Tags unset, and each tag's Title, Tag and Group are copied into a new
			// V63 tag.
			if (other == null)
			{
				return null;
			}

			var result = new ServiceV63.LabelTagSet();

			if (other.Tags != null)
			{
				result.Tags = new List<ServiceV63.LabelTag>();

				foreach (var tag in other.Tags)
				{
					var newTag = new ServiceV63.LabelTag()
						{
							Title = tag.Title,
							Tag = tag.Tag,
							Group = tag.Group
						};

					result.Tags.Add(newTag);
				}
			}

			return result;
		}
		#endregion

		#region ToV65
		public static ServiceV65.PartInfo ToV65(this ServiceV90.PartInfo other)
		{
			// Takes the same steps as ToV63(PartInfo) with V65 target types. Null Relations,
			// VirtualCopies and CustomFields are replaced on the input, while PreviewFiles is
			// defaulted only locally.
			if (other.Relations == null)
			{
				other.Relations = new List<ServiceV90.RevisionRelation>();
			}

			if (other.VirtualCopies == null)
			{
				other.VirtualCopies = new List<ServiceV90.VirtualCopy>();
			}

			if (other.CustomFields == null)
			{
				other.CustomFields = new Dictionary<string, object>();
			}

			var previewFiles = other.PreviewFiles ?? new List<string>();

			var result = new ServiceV65.PartInfo
			{
				SyncObject = other.SyncObject,
				File = other.File,
				PreviewFiles = previewFiles,
				RevisionGuid = other.RevisionGuid,
				ParentId = other.ParentId,
				OrderedPartId = ToV65(other.OrderedPartId),
				CustomFields = new Dictionary<string, object>(other.CustomFields)
			};

			if (other.PartParameters != null)
			{
				result.PartParameters = new ServiceV65.PartParameters()
				{
					Max = ToV65(other.PartParameters.Max),
					Min = ToV65(other.PartParameters.Min),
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

			if (other.Relations != null)
			{
				// Both lists were made non-null above, so relations and virtual copies are always
				// mapped.
				result.Relations = other.Relations.Select(x => ToV65(x)).ToList();
			}

			if (other.VirtualCopies != null)
			{
				result.VirtualCopies = other.VirtualCopies.Select(x => ToV65(x)).ToList();
			}

			if (other.SupportParameters != null)
			{
				result.SupportParameters = new ServiceV65.SupportParameters()
				{
					EstimatedNumberOfSupports = other.SupportParameters.EstimatedNumberOfSupports,
					HeightEstimated = other.SupportParameters.HeightEstimated,
					ProjectedArea = other.SupportParameters.ProjectedArea,
					Volume = other.SupportParameters.Volume
				};
			}

			return result;
		}

		public static ServiceV65.PlatformInfo ToV65(this ServiceV90.PlatformInfo other)
		{
			// Writes a default Parts list back to the input. Each part then passes through
			// ToV65(PartInfo), which fills that part's null collections too.
			if (other.Parts == null)
			{
				other.Parts = new List<ServiceV90.PartInfo>();
			}

			if (other.CustomFields == null)
			{
				other.CustomFields = new Dictionary<string, object>();
			}

			var previewFiles = other.PreviewFiles ?? new List<string>();

			// Matches ToV63(PlatformInfo) except for BuildId, which is converted through ToV65 and
			// set here; the V63 result has no BuildId assignment.
			var result = new ServiceV65.PlatformInfo
				{
					SyncObject = other.SyncObject,
					ParentId = other.ParentId,
					PlatformFile = other.PlatformFile,
					PreviewFiles = previewFiles,
					BuildTimeEstimation = other.BuildTimeEstimation,
					Comment = other.Comment,
					CustomFields = new Dictionary<string, object>(other.CustomFields),
					Parts = other.Parts.Select(x => ToV65(x)).ToList(),
					BuildId = ToV65(other.BuildId)
				};

			if (other.MachineInfo != null)
			{
				result.MachineInfo = new ServiceV65.MachineInfo
					{
						Name = other.MachineInfo.Name,
						BuildProcessorMachineId = other.MachineInfo.BuildProcessorMachineId
					};
			}

			return result;
		}

		public static ServiceV65.RevisionRelation ToV65(this ServiceV90.RevisionRelation other)
		{
			// Copies the split link fields unchanged.
			return new ServiceV65.RevisionRelation
				{
					ChildGuid = other.ChildGuid,
					ParentGuid = other.ParentGuid,
					SplitGuid = other.SplitGuid,
					SplitIndex = other.SplitIndex,
					SplitWeight = other.SplitWeight
				};
		}

		public static ServiceV65.VirtualCopy ToV65(this ServiceV90.VirtualCopy other)
		{
			// Converts the corners through ToV65(Point3D) with null preserved, and passes
			// CustomFields through from the input.
			return new ServiceV65.VirtualCopy
				{
					Guid = other.Guid,
					Max = ToV65(other.Max),
					Min = ToV65(other.Min),
					InstanceName = other.InstanceName,
					CustomFields = other.CustomFields
				};
		}

		public static ServiceV65.OrderedPartInfo ToV65(this ServiceV90.OrderedPartInfo other)
		{
			// Copies field by field, with DueDate and State going through their ToV65 overloads.
			return new ServiceV65.OrderedPartInfo
				{
					OrderedPartId = other.OrderedPartId,
					AssignedToBuilds = other.AssignedToBuilds,
					BuildSuccessfully = other.BuildSuccessfully,
					BuildUnsuccessfully = other.BuildUnsuccessfully,
					DueDate = ToV65(other.DueDate),
					LastComment = other.LastComment,
					Material = other.Material,
					OrderedQuantity = other.OrderedQuantity,
					Technology = other.Technology,
					State = ToV65(other.State)
				};
		}
		#endregion
	}
}
