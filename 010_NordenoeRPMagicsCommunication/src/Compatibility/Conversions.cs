/*
 * Translates part, revision-relation, virtual-copy, platform and load/memory-setting objects
 * between the V40, V41 and V50 service models, and on to V60, V63, V65 and V90. Direct
 * field-by-field mappings exist for V40 to V41, V41 to V40, V41 to V50 and V50 to V41. Every other
 * conversion chains these hops, calling ToV60, ToV63, ToV65 and ToV90 on each intermediate result.
 * V40 keeps dimensions and bounding values in a string-keyed ExtProperties dictionary, while V41
 * and later use typed double properties, so converting across that boundary moves values between
 * dictionary entries and properties. Several converters first replace null collections on their
 * input with empty ones, which changes the caller's object. Enum values without a matching case
 * throw ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OldServiceModel = Nordeno.eRP.Magics.Communication.ServiceV40;
using ServiceModel41 = Nordeno.eRP.Magics.Communication.ServiceV41;
using ServiceModel50 = Nordeno.eRP.Magics.Communication.ServiceV50;
using ServiceModel60 = Nordeno.eRP.Magics.Communication.ServiceV60;
using ServiceModel63 = Nordeno.eRP.Magics.Communication.ServiceV63;
using ServiceModel65 = Nordeno.eRP.Magics.Communication.ServiceV65;
using ServiceModel90 = Nordeno.eRP.Magics.Communication.ServiceV90;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
  static partial class Conversions
  {
    /// <summary>
    /// Reads a numeric entry from a V40 ExtProperties dictionary and returns 0 whenever there is
    /// nothing to read. For example, {"Volume": 12} with "Volume" gives 12.0, and a missing
    /// "Surface" key gives 0. Because 0 is also the fallback, a stored zero cannot be told apart
    /// from an absent key.
    /// </summary>
    public static double GetDoubleExtProperty(this IDictionary<string, object> extProperties,  string propertyName)
    {
      // A null dictionary is accepted, so V40 objects whose ExtProperties was never set convert
      // with all their dimensions at 0 instead of throwing.
      if (extProperties == null || string.IsNullOrEmpty(propertyName))
      {
        return 0;
      }

      // Checking the key first avoids the KeyNotFoundException the indexer would throw for a
      // missing entry.
      if (!extProperties.ContainsKey(propertyName))
      {
        return 0;
      }

      return Convert.ToDouble(extProperties[propertyName]);
    }

    /// <summary>
    /// Maps a V40 part to V41. Nodes becomes Relations, ImagePreviewFilePath becomes
    /// PreviewFilePath, and the five ExtProperties entries DeltaX, DeltaY, DeltaZ, Volume and
    /// Surface become typed doubles. A null argument throws NullReferenceException at the first
    /// property access.
    /// </summary>
    public static ServiceModel41.PartInfo ToV41(this OldServiceModel.PartInfo oldPartInfo)
    {
      // Null Nodes and VirtualCopies are replaced on the input object itself so that the Select
      // calls below cannot throw. After this call the caller's part holds empty lists instead of
      // nulls.
      if (oldPartInfo.Nodes == null)
      {
        oldPartInfo.Nodes = new List<OldServiceModel.RevisionRelation>();
      }

      if (oldPartInfo.VirtualCopies == null)
      {
        oldPartInfo.VirtualCopies = new List<OldServiceModel.VirtualCopy>();
      }

      // Select(ToV41) resolves to the RevisionRelation and VirtualCopy overloads by element type.
      // Entries of ExtProperties other than the five keys read here are not carried over, and
      // CustomFields is not assigned.
      return new ServiceModel41.PartInfo
      {
        PartGuid = oldPartInfo.PartGuid,
        FilePath = oldPartInfo.FilePath,
        ParentId = oldPartInfo.ParentId,
        DeltaX = oldPartInfo.ExtProperties.GetDoubleExtProperty("DeltaX"),
        DeltaY = oldPartInfo.ExtProperties.GetDoubleExtProperty("DeltaY"),
        DeltaZ = oldPartInfo.ExtProperties.GetDoubleExtProperty("DeltaZ"),
        Volume = oldPartInfo.ExtProperties.GetDoubleExtProperty("Volume"),
        Surface = oldPartInfo.ExtProperties.GetDoubleExtProperty("Surface"),
        PreviewFilePath = oldPartInfo.ImagePreviewFilePath,
        Relations = oldPartInfo.Nodes.Select(ToV41).ToList(),
        VirtualCopies = oldPartInfo.VirtualCopies.Select(ToV41).ToList(),
        SyncObject = oldPartInfo.SyncObject,
      };
    }

    /// <summary>
    /// Copies all five split and guid fields unchanged, because V40 and V41 relations have the same
    /// shape.
    /// </summary>
    public static ServiceModel41.RevisionRelation ToV41(this OldServiceModel.RevisionRelation oldRelation)
    {
      return new ServiceModel41.RevisionRelation
      {
        ChildGuid = oldRelation.ChildGuid,
        ParentGuid = oldRelation.ParentGuid,
        SplitGUID = oldRelation.SplitGUID,
        SplitIndex = oldRelation.SplitIndex,
        SplitWeight = oldRelation.SplitWeight,
      };
    }

    /// <summary>
    /// Maps the lowercase guid member to GUID and reads the six bounding values from ExtProperties.
    /// Any missing key, or a null dictionary, yields 0 for that bound.
    /// </summary>
    public static ServiceModel41.VirtualCopy ToV41(this OldServiceModel.VirtualCopy oldVirtualCopy)
    {
      return new ServiceModel41.VirtualCopy
      {
        GUID = oldVirtualCopy.guid,
        XMin = oldVirtualCopy.ExtProperties.GetDoubleExtProperty("XMin"),
        XMax = oldVirtualCopy.ExtProperties.GetDoubleExtProperty("XMax"),
        YMin = oldVirtualCopy.ExtProperties.GetDoubleExtProperty("YMin"),
        YMax = oldVirtualCopy.ExtProperties.GetDoubleExtProperty("YMax"),
        ZMin = oldVirtualCopy.ExtProperties.GetDoubleExtProperty("ZMin"),
        ZMax = oldVirtualCopy.ExtProperties.GetDoubleExtProperty("ZMax"),
      };
    }

    /// <summary>
    /// Mapping by member name rather than by integer cast keeps the result correct even if the two
    /// enums number their members differently. An integer cast to the enum that matches no case
    /// reaches the default branch.
    /// </summary>
    public static ServiceModel41.PartLoadSetting ToV41(this OldServiceModel.PartLoadSetting oldLoadSetting)
    {
      switch (oldLoadSetting)
      {
        case OldServiceModel.PartLoadSetting.Active:
          return ServiceModel41.PartLoadSetting.Active;
        case OldServiceModel.PartLoadSetting.Modeler:
          return ServiceModel41.PartLoadSetting.Modeler;
        case OldServiceModel.PartLoadSetting.New:
          return ServiceModel41.PartLoadSetting.New;
        default:
          throw new ArgumentOutOfRangeException("oldLoadSetting");
      }
    }

    /// <summary>
    /// Uses the same name-by-name mapping for memory settings. Compact, OnDisk and Standard are the
    /// only values that convert.
    /// </summary>
    public static ServiceModel41.PartMemorySetting ToV41(this OldServiceModel.PartMemorySetting oldMemorySetting)
    {
      switch (oldMemorySetting)
      {
        case OldServiceModel.PartMemorySetting.Compact:
          return ServiceModel41.PartMemorySetting.Compact;
        case OldServiceModel.PartMemorySetting.OnDisk:
          return ServiceModel41.PartMemorySetting.OnDisk;
        case OldServiceModel.PartMemorySetting.Standard:
          return ServiceModel41.PartMemorySetting.Standard;
        default:
          throw new ArgumentOutOfRangeException("oldMemorySetting");
      }
    }

    /// <summary>
    /// Converts via V41, so the null-list replacement in the V40-to-V41 step also applies to the
    /// caller's object. The V41 intermediate's CustomFields is not set by that step; if it is null,
    /// the V41-to-V50 step substitutes an empty dictionary.
    /// </summary>
    public static ServiceModel50.PartInfo ToV50(this OldServiceModel.PartInfo oldPartInfo)
    {
      return oldPartInfo.ToV41().ToV50();
    }

    public static ServiceModel50.RevisionRelation ToV50(this OldServiceModel.RevisionRelation oldRelation)
    {
      return oldRelation.ToV41().ToV50();
    }

    public static ServiceModel50.VirtualCopy ToV50(this OldServiceModel.VirtualCopy oldVirtualCopy)
    {
      return oldVirtualCopy.ToV41().ToV50();
    }

    public static ServiceModel50.PartLoadSetting ToV50(this OldServiceModel.PartLoadSetting oldLoadSetting)
    {
      return oldLoadSetting.ToV41().ToV50();
    }

    public static ServiceModel50.PartMemorySetting ToV50(this OldServiceModel.PartMemorySetting oldMemorySetting)
    {
      return oldMemorySetting.ToV41().ToV50();
    }

    /// <summary>
    /// V40 conversions to V60 and later reuse the V40-to-V50 path and then apply the newer hops in
    /// order. Each hop builds fresh objects.
    /// </summary>
    public static ServiceModel60.PartInfo ToV60(this OldServiceModel.PartInfo other)
    {
      return other.ToV50().ToV60();
    }

    public static ServiceModel60.PartLoadSetting ToV60(this OldServiceModel.PartLoadSetting other)
    {
      return other.ToV50().ToV60();
    }

    public static ServiceModel60.PartMemorySetting ToV60(this OldServiceModel.PartMemorySetting other)
    {
      return other.ToV50().ToV60();
    }

    /// <summary>
    /// Takes three hops after reaching V50: V50 to V60, then V60 to V63.
    /// </summary>
    public static ServiceModel63.PartInfo ToV63(this OldServiceModel.PartInfo other)
    {
      return other.ToV50().ToV60().ToV63();
    }

    public static ServiceModel63.PartLoadSetting ToV63(this OldServiceModel.PartLoadSetting other)
    {
      return other.ToV50().ToV60().ToV63();
    }

    public static ServiceModel63.PartMemorySetting ToV63(this OldServiceModel.PartMemorySetting other)
    {
      return other.ToV50().ToV60().ToV63();
    }

    public static ServiceModel65.PartInfo ToV65(this OldServiceModel.PartInfo other)
    {
      return other.ToV50().ToV60().ToV63().ToV65();
    }

    public static ServiceModel65.PartLoadSetting ToV65(this OldServiceModel.PartLoadSetting other)
    {
      return other.ToV50().ToV60().ToV63().ToV65();
    }

    public static ServiceModel65.PartMemorySetting ToV65(this OldServiceModel.PartMemorySetting other)
    {
      return other.ToV50().ToV60().ToV63().ToV65();
    }

    /// <summary>
    /// The longest chain: V40 to V41, V50, V60, V63, V65 and finally V90, allocating a new object
    /// graph at each of the six steps.
    /// </summary>
    public static ServiceModel90.PartInfo ToV90(this OldServiceModel.PartInfo other)
    {
      return other.ToV50().ToV60().ToV63().ToV65().ToV90();
    }

    public static ServiceModel90.PartLoadSetting ToV90(this OldServiceModel.PartLoadSetting other)
    {
      return other.ToV50().ToV60().ToV63().ToV65().ToV90();
    }

    public static ServiceModel90.PartMemorySetting ToV90(this OldServiceModel.PartMemorySetting other)
    {
      return other.ToV50().ToV60().ToV63().ToV65().ToV90();
    }

    /// <summary>
    /// Maps a V41 part back to V40. The typed measurements are written into a new ExtProperties
    /// dictionary under the same five keys that the V40-to-V41 conversion reads, so a V40, V41, V40
    /// round trip keeps those values. CustomFields has no V40 target here and is dropped.
    /// </summary>
    public static OldServiceModel.PartInfo ToV40(this ServiceModel41.PartInfo oldPartInfo)
    {
      // Like the forward conversion, this fills null Relations and VirtualCopies on the argument
      // rather than on a copy.
      if (oldPartInfo.Relations == null)
      {
        oldPartInfo.Relations = new List<ServiceModel41.RevisionRelation>();
      }

      if (oldPartInfo.VirtualCopies == null)
      {
        oldPartInfo.VirtualCopies = new List<ServiceModel41.VirtualCopy>();
      }

      var newInfo = new OldServiceModel.PartInfo
      {
        PartGuid = oldPartInfo.PartGuid,
        FilePath = oldPartInfo.FilePath,
        ParentId = oldPartInfo.ParentId,
        ImagePreviewFilePath = oldPartInfo.PreviewFilePath,
        Nodes = oldPartInfo.Relations.Select(ToV40).ToList(),
        SyncObject = oldPartInfo.SyncObject,
        VirtualCopies = oldPartInfo.VirtualCopies.Select(ToV40).ToList(),
        ExtProperties = new Dictionary<string,object>()
      };

      newInfo.ExtProperties["DeltaX"] = oldPartInfo.DeltaX;
      newInfo.ExtProperties["DeltaY"] = oldPartInfo.DeltaY;
      newInfo.ExtProperties["DeltaZ"] = oldPartInfo.DeltaZ;
      newInfo.ExtProperties["Volume"] = oldPartInfo.Volume;
      newInfo.ExtProperties["Surface"] = oldPartInfo.Surface;

      return newInfo;
    }

    /// <summary>
    /// Copies the relation fields one-to-one back into the V40 shape.
    /// </summary>
    public static OldServiceModel.RevisionRelation ToV40(this ServiceModel41.RevisionRelation newRelation)
    {
      return new OldServiceModel.RevisionRelation
      {
        ChildGuid = newRelation.ChildGuid,
        ParentGuid = newRelation.ParentGuid,
        SplitGUID = newRelation.SplitGUID,
        SplitIndex = newRelation.SplitIndex,
        SplitWeight = newRelation.SplitWeight
      };
    }

    /// <summary>
    /// The nested initializer sets the six entries through the indexer of the ExtProperties
    /// instance that the new VirtualCopy already holds. It does not create a dictionary, so it
    /// depends on V40 VirtualCopy supplying one from its own construction.
    /// </summary>
    public static OldServiceModel.VirtualCopy ToV40(this ServiceModel41.VirtualCopy newVirtualCopy)
    {
      return new OldServiceModel.VirtualCopy
      {
        guid = newVirtualCopy.GUID,
        ExtProperties =
        {
          ["XMin"] = newVirtualCopy.XMin,
          ["XMax"] = newVirtualCopy.XMax,
          ["YMin"] = newVirtualCopy.YMin,
          ["YMax"] = newVirtualCopy.YMax,
          ["ZMin"] = newVirtualCopy.ZMin,
          ["ZMax"] = newVirtualCopy.ZMax
        }
      };
    }

    /// <summary>
    /// Maps V41 to V50 field by field. Null Relations, VirtualCopies and CustomFields on the input
    /// are first replaced in place with empty collections, so the result never has null lists and
    /// its CustomFields is never null.
    /// </summary>
    public static ServiceModel50.PartInfo ToV50(this ServiceModel41.PartInfo oldPartInfo)
    {
      if (oldPartInfo.Relations == null)
      {
        oldPartInfo.Relations = new List<ServiceModel41.RevisionRelation>();
      }

      if (oldPartInfo.VirtualCopies == null)
      {
        oldPartInfo.VirtualCopies = new List<ServiceModel41.VirtualCopy>();
      }

      if (oldPartInfo.CustomFields == null)
      {
        oldPartInfo.CustomFields = new Dictionary<string, object>();
      }

      // CustomFields is copied into a new dictionary, so adding or removing keys on either side
      // does not affect the other. The value objects themselves are still shared.
      return new ServiceModel50.PartInfo
      {
        SyncObject = oldPartInfo.SyncObject,
        FilePath = oldPartInfo.FilePath,
        PreviewFilePath = oldPartInfo.PreviewFilePath,
        PartGuid = oldPartInfo.PartGuid,
        ParentId = oldPartInfo.ParentId,
        DeltaX = oldPartInfo.DeltaX,
        DeltaY = oldPartInfo.DeltaY,
        DeltaZ = oldPartInfo.DeltaZ,
        Volume = oldPartInfo.Volume,
        Surface = oldPartInfo.Surface,
        CustomFields = new Dictionary<string, object>(oldPartInfo.CustomFields),
        Relations = oldPartInfo.Relations.Select(ToV50).ToList(),
        VirtualCopies = oldPartInfo.VirtualCopies.Select(ToV50).ToList(),
      };
    }

    public static ServiceModel50.RevisionRelation ToV50(this ServiceModel41.RevisionRelation oldRelation)
    {
      return new ServiceModel50.RevisionRelation
      {
        ChildGuid = oldRelation.ChildGuid,
        ParentGuid = oldRelation.ParentGuid,
        SplitGUID = oldRelation.SplitGUID,
        SplitIndex = oldRelation.SplitIndex,
        SplitWeight = oldRelation.SplitWeight,
      };
    }

    /// <summary>
    /// Copies the GUID and the six bounds directly, since V41 and V50 virtual copies use the same
    /// typed fields.
    /// </summary>
    public static ServiceModel50.VirtualCopy ToV50(this ServiceModel41.VirtualCopy oldVirtualCopy)
    {
      return new ServiceModel50.VirtualCopy
      {
        GUID = oldVirtualCopy.GUID,
        XMin = oldVirtualCopy.XMin,
        XMax = oldVirtualCopy.XMax,
        YMin = oldVirtualCopy.YMin,
        YMax = oldVirtualCopy.YMax,
        ZMax = oldVirtualCopy.ZMax,
        ZMin = oldVirtualCopy.ZMin,
      };
    }

    /// <summary>
    /// Converts a V41 platform with the same null-filling pattern applied to Parts and
    /// CustomFields. Each part then goes through the V41-to-V50 part conversion, which also fills
    /// that part's null lists in place.
    /// </summary>
    public static ServiceModel50.PlatformInfo ToV50(this ServiceModel41.PlatformInfo otherPlatform)
    {
      if (otherPlatform.Parts == null)
      {
        otherPlatform.Parts = new List<ServiceModel41.PartInfo>();
      }

      if (otherPlatform.CustomFields == null)
      {
        otherPlatform.CustomFields = new Dictionary<string, object>();
      }

      return new ServiceModel50.PlatformInfo
      {
        SyncObject = otherPlatform.SyncObject,
        ParentId = otherPlatform.ParentId,
        MachineFilePath = otherPlatform.MachineFilePath,
        PreviewFilePath = otherPlatform.PreviewFilePath,
        BuildTimeEstimation = otherPlatform.BuildTimeEstimation,
        DeltaX = otherPlatform.DeltaX,
        DeltaY = otherPlatform.DeltaY,
        DeltaZ = otherPlatform.DeltaZ,
        UsedVolume = otherPlatform.UsedVolume,
        Technology = otherPlatform.Technology,
        Material = otherPlatform.Material,
        Created = otherPlatform.Created,
        CreatedBy = otherPlatform.CreatedBy,
        Comment = otherPlatform.Comment,
        CustomFields = new Dictionary<string, object>(otherPlatform.CustomFields),
        Parts = otherPlatform.Parts.Select(ToV50).ToList(),
      };
    }

    /// <summary>
    /// Name-by-name enum mapping again. Any unmatched value throws, with the parameter name as the
    /// message argument.
    /// </summary>
    public static ServiceModel50.PartLoadSetting ToV50(this ServiceModel41.PartLoadSetting oldLoadSetting)
    {
      switch (oldLoadSetting)
      {
        case ServiceModel41.PartLoadSetting.Active:
          return ServiceModel50.PartLoadSetting.Active;
        case ServiceModel41.PartLoadSetting.Modeler:
          return ServiceModel50.PartLoadSetting.Modeler;
        case ServiceModel41.PartLoadSetting.New:
          return ServiceModel50.PartLoadSetting.New;
        default:
          throw new ArgumentOutOfRangeException("oldLoadSetting");
      }
    }

    /// <summary>
    /// Uses the same three-way mapping for memory settings as the V40-to-V41 step.
    /// </summary>
    public static ServiceModel50.PartMemorySetting ToV50(this ServiceModel41.PartMemorySetting oldMemorySetting)
    {
      switch (oldMemorySetting)
      {
        case ServiceModel41.PartMemorySetting.Compact:
          return ServiceModel50.PartMemorySetting.Compact;
        case ServiceModel41.PartMemorySetting.OnDisk:
          return ServiceModel50.PartMemorySetting.OnDisk;
        case ServiceModel41.PartMemorySetting.Standard:
          return ServiceModel50.PartMemorySetting.Standard;
        default:
          throw new ArgumentOutOfRangeException("oldMemorySetting");
      }
    }

    /// <summary>
    /// V41 conversions to V60 and later first build a V50 object and then apply each newer hop in
    /// sequence.
    /// </summary>
    public static ServiceModel60.PartInfo ToV60(this ServiceModel41.PartInfo other)
    {
      return other.ToV50().ToV60();
    }

    public static ServiceModel60.PlatformInfo ToV60(this ServiceModel41.PlatformInfo other)
    {
      return other.ToV50().ToV60();
    }

    public static ServiceModel60.RevisionRelation ToV60(this ServiceModel41.RevisionRelation other)
    {
      return other.ToV50().ToV60();
    }

    public static ServiceModel60.VirtualCopy ToV60(this ServiceModel41.VirtualCopy other)
    {
      return other.ToV50().ToV60();
    }

    public static ServiceModel60.PartLoadSetting ToV60(this ServiceModel41.PartLoadSetting other)
    {
      return other.ToV50().ToV60();
    }

    public static ServiceModel60.PartMemorySetting ToV60(this ServiceModel41.PartMemorySetting other)
    {
      return other.ToV50().ToV60();
    }

    /// <summary>
    /// Goes V41 to V50, then V60, then V63.
    /// </summary>
    public static ServiceModel63.PartInfo ToV63(this ServiceModel41.PartInfo other)
    {
      return other.ToV50().ToV60().ToV63();
    }

    public static ServiceModel63.PlatformInfo ToV63(this ServiceModel41.PlatformInfo other)
    {
      return other.ToV50().ToV60().ToV63();
    }

    public static ServiceModel63.RevisionRelation ToV63(this ServiceModel41.RevisionRelation other)
    {
      return other.ToV50().ToV60().ToV63();
    }

    public static ServiceModel63.VirtualCopy ToV63(this ServiceModel41.VirtualCopy other)
    {
      return other.ToV50().ToV60().ToV63();
    }

    public static ServiceModel63.PartLoadSetting ToV63(this ServiceModel41.PartLoadSetting other)
    {
      return other.ToV50().ToV60().ToV63();
    }

    public static ServiceModel63.PartMemorySetting ToV63(this ServiceModel41.PartMemorySetting other)
    {
      return other.ToV50().ToV60().ToV63();
    }

    public static ServiceModel65.PartInfo ToV65(this ServiceModel41.PartInfo other)
    {
      return other.ToV50().ToV60().ToV63().ToV65();
    }

    public static ServiceModel65.PlatformInfo ToV65(this ServiceModel41.PlatformInfo other)
    {
      return other.ToV50().ToV60().ToV63().ToV65();
    }

    public static ServiceModel65.RevisionRelation ToV65(this ServiceModel41.RevisionRelation other)
    {
      return other.ToV50().ToV60().ToV63().ToV65();
    }

    public static ServiceModel65.VirtualCopy ToV65(this ServiceModel41.VirtualCopy other)
    {
      return other.ToV50().ToV60().ToV63().ToV65();
    }

    public static ServiceModel65.PartLoadSetting ToV65(this ServiceModel41.PartLoadSetting other)
    {
      return other.ToV50().ToV60().ToV63().ToV65();
    }

    public static ServiceModel65.PartMemorySetting ToV65(this ServiceModel41.PartMemorySetting other)
    {
      return other.ToV50().ToV60().ToV63().ToV65();
    }

    /// <summary>
    /// The four hops after V41 each produce a new object graph. A V41 platform with three parts is
    /// rebuilt four times on its way to V90.
    /// </summary>
    public static ServiceModel90.PartInfo ToV90(this ServiceModel41.PartInfo other)
    {
      return other.ToV50().ToV60().ToV63().ToV65().ToV90();
    }

    public static ServiceModel90.PlatformInfo ToV90(this ServiceModel41.PlatformInfo other)
    {
      return other.ToV50().ToV60().ToV63().ToV65().ToV90();
    }

    public static ServiceModel90.RevisionRelation ToV90(this ServiceModel41.RevisionRelation other)
    {
      return other.ToV50().ToV60().ToV63().ToV65().ToV90();
    }

    public static ServiceModel90.VirtualCopy ToV90(this ServiceModel41.VirtualCopy other)
    {
      return other.ToV50().ToV60().ToV63().ToV65().ToV90();
    }

    public static ServiceModel90.PartLoadSetting ToV90(this ServiceModel41.PartLoadSetting other)
    {
      return other.ToV50().ToV60().ToV63().ToV65().ToV90();
    }

    public static ServiceModel90.PartMemorySetting ToV90(this ServiceModel41.PartMemorySetting other)
    {
      return other.ToV50().ToV60().ToV63().ToV65().ToV90();
    }

    /// <summary>
    /// Goes down through V41. CustomFields survives the V50-to-V41 step but is discarded by
    /// V41-to-V40, and the measurements end up in ExtProperties.
    /// </summary>
    public static OldServiceModel.PartInfo ToV40(this ServiceModel50.PartInfo oldPartInfo)
    {
      return oldPartInfo.ToV41().ToV40();
    }

    public static OldServiceModel.RevisionRelation ToV40(this ServiceModel50.RevisionRelation newRelation)
    {
      return newRelation.ToV41().ToV40();
    }

    public static OldServiceModel.VirtualCopy ToV40(this ServiceModel50.VirtualCopy newVirtualCopy)
    {
      return newVirtualCopy.ToV41().ToV40();
    }

    /// <summary>
    /// Maps a V50 part back to V41. Null Relations and VirtualCopies on the input are replaced in
    /// place, while CustomFields is left untouched on the input.
    /// </summary>
    public static ServiceModel41.PartInfo ToV41(this ServiceModel50.PartInfo oldPartInfo)
    {
      if (oldPartInfo.Relations == null)
      {
        oldPartInfo.Relations = new List<ServiceModel50.RevisionRelation>();
      }

      if (oldPartInfo.VirtualCopies == null)
      {
        oldPartInfo.VirtualCopies = new List<ServiceModel50.VirtualCopy>();
      }

      // Unlike the V41-to-V50 direction, a null CustomFields stays null in the result rather than
      // becoming empty. A non-null one is copied into a new dictionary.
      return new ServiceModel41.PartInfo
      {
        PartGuid = oldPartInfo.PartGuid,
        FilePath = oldPartInfo.FilePath,
        ParentId = oldPartInfo.ParentId,
        PreviewFilePath = oldPartInfo.PreviewFilePath,
        Relations = oldPartInfo.Relations.Select(ToV41).ToList(),
        SyncObject = oldPartInfo.SyncObject,
        VirtualCopies = oldPartInfo.VirtualCopies.Select(ToV41).ToList(),
        DeltaX = oldPartInfo.DeltaX,
        DeltaY = oldPartInfo.DeltaY,
        DeltaZ = oldPartInfo.DeltaZ,
        Volume = oldPartInfo.Volume,
        Surface = oldPartInfo.Surface,
        CustomFields = oldPartInfo.CustomFields == null ? null : new Dictionary<string, object>(oldPartInfo.CustomFields),
      };
    }
  }
}
