/*
 * Converts data objects from the 6.0 service schema up to the 6.3, 6.5 and 9.0 schemas as
 * extension methods, field by field, and converts 6.3 objects down to 5.0, 4.1 and 4.0 by chaining
 * through older schemas. Enum conversions map each named member to the member of the same name and
 * throw on anything else. Object conversions build nested results by calling the overload of the
 * same name for the member's type, so Point3D, NullableInt, NullableDateTime and the enums feed
 * into PartInfo, PlatformInfo and OrderedPartInfo. The PartInfo and PlatformInfo conversions write
 * empty collections back into the source object before copying, so callers see their input
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
	internal static partial class Conversions
	{
		#region Conversions from Version 6.0 to Version 6.3

		/// <summary>
		/// Any value outside the three named members throws ArgumentOutOfRangeException, with
		/// "other" as the parameter name. An enum can hold such a value, for example an integer
		/// cast from the wire. A state added to 6.0 needs a new case here and in the 6.5 and 9.0
		/// twins below, or conversion fails at run time.
		/// </summary>
		public static ServiceV63.OrderedPartState ToV63(this ServiceV60.OrderedPartState other)
		{
			switch (other)
			{
				case ServiceV60.OrderedPartState.Default:
					return ServiceV63.OrderedPartState.Default;
				case ServiceV60.OrderedPartState.Obsolete:
					return ServiceV63.OrderedPartState.Obsolete;
				case ServiceV60.OrderedPartState.Split:
					return ServiceV63.OrderedPartState.Split;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// Only Value is carried across; the source is read and not changed.
		/// </summary>
		public static ServiceV63.NullableDateTime ToV63(this ServiceV60.NullableDateTime other)
		{
			return new ServiceV63.NullableDateTime
			{
				Value = other.Value,
			};
		}

		/// <summary>
		/// Same pattern as the state mapping: each of Active, Modeler and New maps by name, and any
		/// unnamed value throws ArgumentOutOfRangeException.
		/// </summary>
		public static ServiceV63.PartLoadSetting ToV63(this ServiceV60.PartLoadSetting other)
		{
			switch (other)
			{
				case ServiceV60.PartLoadSetting.Active:
					return ServiceV63.PartLoadSetting.Active;
				case ServiceV60.PartLoadSetting.Modeler:
					return ServiceV63.PartLoadSetting.Modeler;
				case ServiceV60.PartLoadSetting.New:
					return ServiceV63.PartLoadSetting.New;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// Each of Compact, OnDisk and Standard maps by name; any other value throws, as with the
		/// other enum conversions.
		/// </summary>
		public static ServiceV63.PartMemorySetting ToV63(this ServiceV60.PartMemorySetting other)
		{
			switch (other)
			{
				case ServiceV60.PartMemorySetting.Compact:
					return ServiceV63.PartMemorySetting.Compact;
				case ServiceV60.PartMemorySetting.OnDisk:
					return ServiceV63.PartMemorySetting.OnDisk;
				case ServiceV60.PartMemorySetting.Standard:
					return ServiceV63.PartMemorySetting.Standard;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// Value is copied only when HasValue is true. Otherwise the result is
		/// default(ServiceV63.NullableInt), so a source with HasValue false and Value 7 does not
		/// pass the 7 on.
		/// </summary>
		public static ServiceV63.NullableInt ToV63(this ServiceV60.NullableInt other)
		{
			if (other.HasValue)
			{
				return new ServiceV63.NullableInt
				{
					Value = other.Value,
					HasValue = other.HasValue,
				};
			}
			return default(ServiceV63.NullableInt);
		}

		/// <summary>
		/// A null point gives null, so unset Max or Min bounds in PartParameters and VirtualCopy
		/// stay unset instead of failing.
		/// </summary>
		public static ServiceV63.Point3D ToV63(this ServiceV60.Point3D point)
		{
			if (point == null)
				return null;

			return new ServiceV63.Point3D
			{
				X = point.X,
				Y = point.Y,
				Z = point.Z,
			};
		}

		/// <summary>
		/// A null set gives null. A null Tags list stays null in the result, while an empty list
		/// becomes a new empty list. Each tag is copied into a new 6.3 LabelTag in the same order,
		/// with Title, Tag and Group taken over as they are.
		/// </summary>
		public static ServiceV63.LabelTagSet ToV63(this ServiceV60.LabelTagSet other)
		{
			if (other == null) return null;
			var converted = new ServiceV63.LabelTagSet();
			if (other.Tags != null)
			{
				converted.Tags = new List<ServiceV63.LabelTag>();
				foreach (var tag in other.Tags)
				{
					var tagConverted = new ServiceV63.LabelTag()
					{
						Title = tag.Title,
						Tag = tag.Tag,
						Group = tag.Group
					};
					converted.Tags.Add(tagConverted);
				}
			}
			return converted;
		}

		#endregion

		#region Conversions from Version 6.0 to Version 6.5

		/// <summary>
		/// This changes the caller's object: null Relations, VirtualCopies or CustomFields on the
		/// 6.0 source are replaced with empty collections before anything is copied. Because of
		/// this, the later null checks on Relations and VirtualCopies always pass, and the result
		/// gets empty lists rather than null.
		/// </summary>
		public static ServiceV65.PartInfo ToV65(this ServiceV60.PartInfo other)
		{
			if (other.Relations == null)
				other.Relations = new List<ServiceV60.RevisionRelation>();
			if (other.VirtualCopies == null)
				other.VirtualCopies = new List<ServiceV60.VirtualCopy>();
			if (other.CustomFields == null)
				other.CustomFields = new Dictionary<String, Object>();

			// A null PreviewFiles is swapped for a new empty list without touching the source. A
			// non-null list is assigned by reference, so source and result share the same list
			// instance.
			var previewFiles = other.PreviewFiles ?? new List<string>();

			// CustomFields is copied into a new dictionary, so adding or removing keys on the
			// result does not affect the source. The values themselves are the same objects in
			// both.
			var result = new ServiceV65.PartInfo
			{
				SyncObject = other.SyncObject,
				File = other.File,
				PreviewFiles = previewFiles,
				RevisionGuid = other.RevisionGuid,
				ParentId = other.ParentId,
				OrderedPartId = other.OrderedPartId.ToV65(),
				CustomFields = new Dictionary<String, Object>(other.CustomFields),
			};
			// A null PartParameters stays null in the result. Max and Min go through the Point3D
			// conversion, which passes null through.
			if (other.PartParameters != null)
			{
				result.PartParameters = new ServiceV65.PartParameters
				{
					Max = other.PartParameters.Max.ToV65(),
					Min = other.PartParameters.Min.ToV65(),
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
					Volume = other.PartParameters.Volume,
				};
			}
			if (other.Relations != null)
			{
				// Select(ToV65) binds to the RevisionRelation overload by element type and keeps
				// the list order; each relation becomes a new 6.5 object.
				result.Relations = other.Relations.Select(ToV65).ToList();
			}
			if (other.VirtualCopies != null)
			{
				result.VirtualCopies = other.VirtualCopies.Select(ToV65).ToList();
			}
			// A null SupportParameters stays null; otherwise its four values are copied.
			if (other.SupportParameters != null)
			{
				result.SupportParameters = new ServiceV65.SupportParameters
				{
					EstimatedNumberOfSupports = other.SupportParameters.EstimatedNumberOfSupports,
					HeightEstimated = other.SupportParameters.HeightEstimated,
					ProjectedArea = other.SupportParameters.ProjectedArea,
					Volume = other.SupportParameters.Volume,
				};
			}
			return result;
		}

		/// <summary>
		/// Like the PartInfo conversion, this writes empty Parts and CustomFields collections back
		/// into the source when they are null. Each part is then converted with the PartInfo
		/// overload, which also normalizes that part's own collections in place.
		/// </summary>
		public static ServiceV65.PlatformInfo ToV65(this ServiceV60.PlatformInfo other)
		{
			if (other.Parts == null)
				other.Parts = new List<ServiceV60.PartInfo>();
			if (other.CustomFields == null)
				other.CustomFields = new Dictionary<string, object>();

			var previewFiles = other.PreviewFiles ?? new List<string>();

			var result = new ServiceV65.PlatformInfo
			{
				SyncObject = other.SyncObject,
				ParentId = other.ParentId,
				PlatformFile = other.PlatformFile,
				PreviewFiles = previewFiles,
				BuildTimeEstimation = other.BuildTimeEstimation,
				Comment = other.Comment,
				CustomFields = new Dictionary<string, object>(other.CustomFields),
				Parts = other.Parts.Select(ToV65).ToList(),
			};
			// MachineInfo is created only when the source has one, and only Name and
			// BuildProcessorMachineId are carried over.
			if (other.MachineInfo != null)
			{
				result.MachineInfo = new ServiceV65.MachineInfo
				{
					Name = other.MachineInfo.Name,
					BuildProcessorMachineId = other.MachineInfo.BuildProcessorMachineId,
				};
			}
			return result;
		}

		/// <summary>
		/// There is no null check here, unlike Point3D, so a null element in Relations throws
		/// NullReferenceException while the list is being converted.
		/// </summary>
		public static ServiceV65.RevisionRelation ToV65(this ServiceV60.RevisionRelation other)
		{
			return new ServiceV65.RevisionRelation
			{
				ChildGuid = other.ChildGuid,
				ParentGuid = other.ParentGuid,
				SplitGuid = other.SplitGuid,
				SplitIndex = other.SplitIndex,
				SplitWeight = other.SplitWeight,
			};
		}

		/// <summary>
		/// CustomFields is assigned by reference rather than copied as in PartInfo, so the source
		/// and result copies share one dictionary. A null element also throws
		/// NullReferenceException, because other is dereferenced directly.
		/// </summary>
		public static ServiceV65.VirtualCopy ToV65(this ServiceV60.VirtualCopy other)
		{
			return new ServiceV65.VirtualCopy
			{
				Guid = other.Guid,
				Max = other.Max.ToV65(),
				Min = other.Min.ToV65(),
				InstanceName = other.InstanceName,
				CustomFields = other.CustomFields,
			};
		}

		/// <summary>
		/// DueDate and State go through their own overloads. A State outside Default, Obsolete and
		/// Split throws, which aborts conversion of any PartInfo that holds this object.
		/// </summary>
		public static ServiceV65.OrderedPartInfo ToV65(this ServiceV60.OrderedPartInfo other)
		{
			return new ServiceV65.OrderedPartInfo
			{
				OrderedPartId = other.OrderedPartId,
				AssignedToBuilds = other.AssignedToBuilds,
				BuildSuccessfully = other.BuildSuccessfully,
				BuildUnsuccessfully = other.BuildUnsuccessfully,
				DueDate = other.DueDate.ToV65(),
				LastComment = other.LastComment,
				Material = other.Material,
				OrderedQuantity = other.OrderedQuantity,
				Technology = other.Technology,
				State = other.State.ToV65(),
			};
		}

		/// <summary>
		/// Same name-for-name mapping as the 6.3 version; unnamed values throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static ServiceV65.OrderedPartState ToV65(this ServiceV60.OrderedPartState other)
		{
			switch (other)
			{
				case ServiceV60.OrderedPartState.Default:
					return ServiceV65.OrderedPartState.Default;
				case ServiceV60.OrderedPartState.Obsolete:
					return ServiceV65.OrderedPartState.Obsolete;
				case ServiceV60.OrderedPartState.Split:
					return ServiceV65.OrderedPartState.Split;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// Copies Value only.
		/// </summary>
		public static ServiceV65.NullableDateTime ToV65(this ServiceV60.NullableDateTime other)
		{
			return new ServiceV65.NullableDateTime
			{
				Value = other.Value,
			};
		}

		/// <summary>
		/// Each of Active, Modeler and New maps by name; anything else throws.
		/// </summary>
		public static ServiceV65.PartLoadSetting ToV65(this ServiceV60.PartLoadSetting other)
		{
			switch (other)
			{
				case ServiceV60.PartLoadSetting.Active:
					return ServiceV65.PartLoadSetting.Active;
				case ServiceV60.PartLoadSetting.Modeler:
					return ServiceV65.PartLoadSetting.Modeler;
				case ServiceV60.PartLoadSetting.New:
					return ServiceV65.PartLoadSetting.New;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// Each of Compact, OnDisk and Standard maps by name; anything else throws.
		/// </summary>
		public static ServiceV65.PartMemorySetting ToV65(this ServiceV60.PartMemorySetting other)
		{
			switch (other)
			{
				case ServiceV60.PartMemorySetting.Compact:
					return ServiceV65.PartMemorySetting.Compact;
				case ServiceV60.PartMemorySetting.OnDisk:
					return ServiceV65.PartMemorySetting.OnDisk;
				case ServiceV60.PartMemorySetting.Standard:
					return ServiceV65.PartMemorySetting.Standard;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// When HasValue is false, the 6.0 Value is dropped and the default 6.5 value is returned.
		/// </summary>
		public static ServiceV65.NullableInt ToV65(this ServiceV60.NullableInt other)
		{
			if (other.HasValue)
			{
				return new ServiceV65.NullableInt
				{
					Value = other.Value,
					HasValue = other.HasValue,
				};
			}
			return default(ServiceV65.NullableInt);
		}

		/// <summary>
		/// Passes null through so optional bounds stay unset.
		/// </summary>
		public static ServiceV65.Point3D ToV65(this ServiceV60.Point3D point)
		{
			if (point == null)
				return null;

			return new ServiceV65.Point3D
			{
				X = point.X,
				Y = point.Y,
				Z = point.Z,
			};
		}

		/// <summary>
		/// Null set gives null and null Tags stays null; otherwise each tag is copied into a new
		/// 6.5 LabelTag in order.
		/// </summary>
		public static ServiceV65.LabelTagSet ToV65(this ServiceV60.LabelTagSet other)
		{
			if (other == null) return null;
			var converted = new ServiceV65.LabelTagSet();
			if (other.Tags != null)
			{
				converted.Tags = new List<ServiceV65.LabelTag>();
				foreach (var tag in other.Tags)
				{
					var tagConverted = new ServiceV65.LabelTag()
					{
						Title = tag.Title,
						Tag = tag.Tag,
						Group = tag.Group
					};
					converted.Tags.Add(tagConverted);
				}
			}
			return converted;
		}
		#endregion

		#region Conversions from Version 6.0 to Version 9.0

		/// <summary>
		/// Follows the 6.5 PartInfo conversion step for step, including writing empty Relations,
		/// VirtualCopies and CustomFields back into the source. A change to one usually belongs in
		/// both.
		/// </summary>
		public static ServiceV90.PartInfo ToV90(this ServiceV60.PartInfo other)
		{
			if (other.Relations == null)
				other.Relations = new List<ServiceV60.RevisionRelation>();
			if (other.VirtualCopies == null)
				other.VirtualCopies = new List<ServiceV60.VirtualCopy>();
			if (other.CustomFields == null)
				other.CustomFields = new Dictionary<String, Object>();

			// A null PreviewFiles gives a new empty list; a non-null list is shared by reference
			// with the source.
			var previewFiles = other.PreviewFiles ?? new List<string>();

			var result = new ServiceV90.PartInfo
			{
				SyncObject = other.SyncObject,
				File = other.File,
				PreviewFiles = previewFiles,
				RevisionGuid = other.RevisionGuid,
				ParentId = other.ParentId,
				OrderedPartId = other.OrderedPartId.ToV90(),
				CustomFields = new Dictionary<String, Object>(other.CustomFields),
			};
			// PartParameters stays null when absent. The Point3D conversion lets a null Max or Min
			// through.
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
					Volume = other.PartParameters.Volume,
				};
			}
			// Always true after the normalization above, so the result gets a list, empty when the
			// source had none.
			if (other.Relations != null)
			{
				result.Relations = other.Relations.Select(ToV90).ToList();
			}
			if (other.VirtualCopies != null)
			{
				result.VirtualCopies = other.VirtualCopies.Select(ToV90).ToList();
			}
			if (other.SupportParameters != null)
			{
				result.SupportParameters = new ServiceV90.SupportParameters
				{
					EstimatedNumberOfSupports = other.SupportParameters.EstimatedNumberOfSupports,
					HeightEstimated = other.SupportParameters.HeightEstimated,
					ProjectedArea = other.SupportParameters.ProjectedArea,
					Volume = other.SupportParameters.Volume,
				};
			}
			return result;
		}

		/// <summary>
		/// Writes empty Parts and CustomFields back into the source when they are null, then
		/// converts each part with the 9.0 PartInfo overload.
		/// </summary>
		public static ServiceV90.PlatformInfo ToV90(this ServiceV60.PlatformInfo other)
		{
			if (other.Parts == null)
				other.Parts = new List<ServiceV60.PartInfo>();
			if (other.CustomFields == null)
				other.CustomFields = new Dictionary<string, object>();

			var previewFiles = other.PreviewFiles ?? new List<string>();

			var result = new ServiceV90.PlatformInfo
			{
				SyncObject = other.SyncObject,
				ParentId = other.ParentId,
				PlatformFile = other.PlatformFile,
				PreviewFiles = previewFiles,
				BuildTimeEstimation = other.BuildTimeEstimation,
				Comment = other.Comment,
				CustomFields = new Dictionary<string, object>(other.CustomFields),
				Parts = other.Parts.Select(ToV90).ToList(),
			};
			// MachineInfo is copied only when present, keeping Name and BuildProcessorMachineId.
			if (other.MachineInfo != null)
			{
				result.MachineInfo = new ServiceV90.MachineInfo
				{
					Name = other.MachineInfo.Name,
					BuildProcessorMachineId = other.MachineInfo.BuildProcessorMachineId,
				};
			}
			return result;
		}

		/// <summary>
		/// No null check, so a null relation throws NullReferenceException.
		/// </summary>
		public static ServiceV90.RevisionRelation ToV90(this ServiceV60.RevisionRelation other)
		{
			return new ServiceV90.RevisionRelation
			{
				ChildGuid = other.ChildGuid,
				ParentGuid = other.ParentGuid,
				SplitGuid = other.SplitGuid,
				SplitIndex = other.SplitIndex,
				SplitWeight = other.SplitWeight,
			};
		}

		/// <summary>
		/// CustomFields is shared by reference between source and result rather than copied.
		/// </summary>
		public static ServiceV90.VirtualCopy ToV90(this ServiceV60.VirtualCopy other)
		{
			return new ServiceV90.VirtualCopy
			{
				Guid = other.Guid,
				Max = other.Max.ToV90(),
				Min = other.Min.ToV90(),
				InstanceName = other.InstanceName,
				CustomFields = other.CustomFields,
			};
		}

		/// <summary>
		/// An unnamed State value throws here through the enum conversion.
		/// </summary>
		public static ServiceV90.OrderedPartInfo ToV90(this ServiceV60.OrderedPartInfo other)
		{
			return new ServiceV90.OrderedPartInfo
			{
				OrderedPartId = other.OrderedPartId,
				AssignedToBuilds = other.AssignedToBuilds,
				BuildSuccessfully = other.BuildSuccessfully,
				BuildUnsuccessfully = other.BuildUnsuccessfully,
				DueDate = other.DueDate.ToV90(),
				LastComment = other.LastComment,
				Material = other.Material,
				OrderedQuantity = other.OrderedQuantity,
				Technology = other.Technology,
				State = other.State.ToV90(),
			};
		}

		/// <summary>
		/// Maps each of the three named states by name; anything else throws.
		/// </summary>
		public static ServiceV90.OrderedPartState ToV90(this ServiceV60.OrderedPartState other)
		{
			switch (other)
			{
				case ServiceV60.OrderedPartState.Default:
					return ServiceV90.OrderedPartState.Default;
				case ServiceV60.OrderedPartState.Obsolete:
					return ServiceV90.OrderedPartState.Obsolete;
				case ServiceV60.OrderedPartState.Split:
					return ServiceV90.OrderedPartState.Split;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// Copies Value only.
		/// </summary>
		public static ServiceV90.NullableDateTime ToV90(this ServiceV60.NullableDateTime other)
		{
			return new ServiceV90.NullableDateTime
			{
				Value = other.Value,
			};
		}

		/// <summary>
		/// Name-for-name mapping; unnamed values throw.
		/// </summary>
		public static ServiceV90.PartLoadSetting ToV90(this ServiceV60.PartLoadSetting other)
		{
			switch (other)
			{
				case ServiceV60.PartLoadSetting.Active:
					return ServiceV90.PartLoadSetting.Active;
				case ServiceV60.PartLoadSetting.Modeler:
					return ServiceV90.PartLoadSetting.Modeler;
				case ServiceV60.PartLoadSetting.New:
					return ServiceV90.PartLoadSetting.New;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// Name-for-name mapping; unnamed values throw.
		/// </summary>
		public static ServiceV90.PartMemorySetting ToV90(this ServiceV60.PartMemorySetting other)
		{
			switch (other)
			{
				case ServiceV60.PartMemorySetting.Compact:
					return ServiceV90.PartMemorySetting.Compact;
				case ServiceV60.PartMemorySetting.OnDisk:
					return ServiceV90.PartMemorySetting.OnDisk;
				case ServiceV60.PartMemorySetting.Standard:
					return ServiceV90.PartMemorySetting.Standard;
				default:
					throw new ArgumentOutOfRangeException("other");
			}
		}

		/// <summary>
		/// Keeps Value only when HasValue is true; otherwise returns
		/// default(ServiceV90.NullableInt).
		/// </summary>
		public static ServiceV90.NullableInt ToV90(this ServiceV60.NullableInt other)
		{
			if (other.HasValue)
			{
				return new ServiceV90.NullableInt
				{
					Value = other.Value,
					HasValue = other.HasValue,
				};
			}
			return default(ServiceV90.NullableInt);
		}

		/// <summary>
		/// A null point gives null.
		/// </summary>
		public static ServiceV90.Point3D ToV90(this ServiceV60.Point3D point)
		{
			if (point == null)
				return null;

			return new ServiceV90.Point3D
			{
				X = point.X,
				Y = point.Y,
				Z = point.Z,
			};
		}

		/// <summary>
		/// Null set and null Tags both stay null; otherwise the tags are copied in order into new
		/// 9.0 LabelTag objects.
		/// </summary>
		public static ServiceV90.LabelTagSet ToV90(this ServiceV60.LabelTagSet other)
		{
			if (other == null) return null;
			var converted = new ServiceV90.LabelTagSet();
			if (other.Tags != null)
			{
				converted.Tags = new List<ServiceV90.LabelTag>();
				foreach (var tag in other.Tags)
				{
					var tagConverted = new ServiceV90.LabelTag()
					{
						Title = tag.Title,
						Tag = tag.Tag,
						Group = tag.Group
					};
					converted.Tags.Add(tagConverted);
				}
			}
			return converted;
		}

		#endregion

		#region From 6.3 to 4.0

		/// <summary>
		/// Goes 6.3 to 5.0 first, which itself passes through 6.0, and then to 4.0. Each step
		/// builds new intermediate objects, and each step's null and enum rules apply along the
		/// way.
		/// </summary>
		public static ServiceV40.PartInfo ToV40(this ServiceV63.PartInfo other)
		{
			return ToV40(ToV50(other));
		}

		#endregion

		#region From 6.3 to 4.1

		/// <summary>
		/// Chains 6.3 to 5.0, then 5.0 to 4.1.
		/// </summary>
		public static ServiceV41.PartInfo ToV41(this ServiceV63.PartInfo other)
		{
			return ToV41(ToV50(other));
		}

		/// <summary>
		/// Same chain for a whole platform: 6.3 to 5.0, then 4.1.
		/// </summary>
		public static ServiceV41.PlatformInfo ToV41(this ServiceV63.PlatformInfo other)
		{
			return ToV41(ToV50(other));
		}

		#endregion

		#region From 6.3 to 5.0

		/// <summary>
		/// Steps down one schema at a time, from 6.3 to 6.0 and then from 6.0 to 5.0.
		/// </summary>
		public static ServiceV50.PartInfo ToV50(this ServiceV63.PartInfo other)
		{
			return ToV50(ToV60(other));
		}

		/// <summary>
		/// Converts via the 6.0 relation, so fields that exist only in 6.3 do not reach the 5.0
		/// result.
		/// </summary>
		public static ServiceV50.RevisionRelation ToV50(this ServiceV63.RevisionRelation other)
		{
			return ToV50(ToV60(other));
		}

		/// <summary>
		/// Same two-step route as the other 6.3-to-5.0 conversions.
		/// </summary>
		public static ServiceV50.VirtualCopy ToV50(this ServiceV63.VirtualCopy other)
		{
			return ToV50(ToV60(other));
		}

		/// <summary>
		/// Same two-step route through 6.0 for a whole platform.
		/// </summary>
		public static ServiceV50.PlatformInfo ToV50(this ServiceV63.PlatformInfo other)
		{
			return ToV50(ToV60(other));
		}

		#endregion
	}
}
