using Elravo.Utils;
using Elravo.Utils.Data;
using Elravo.ModelFramework.Search;

namespace Elravo.Api.Parsing
{
  /// <summary>
  /// Description for a property that can be queried or for the
  /// property of a feature that can be queried.
  /// </summary>
  public class FieldDescriptor
  {
    /// <summary>
    /// Internal constructor only, because don't want to fix whether field descriptors are going to be removed.
    /// </summary>
    internal FieldDescriptor()
    {
      SortDirection = SortDirection.None;
    }

    /// <summary>
    /// Entry index of the field in the return list
    /// </summary>
    public int Index
    {
      get; set;
    }

    /// <summary>
    /// True, if the group filter should be inverted.
    /// </summary>
    public bool InvertGroup
    {
      get; set;
    }

    /// <summary>
    /// The name of the field.
    /// </summary>
    public string FieldName
    {
      get; set;
    }

    /// <summary>
    /// The name of the feature.
    /// </summary>
    /// <remarks>If this property is empty or null, then no feature is queried.</remarks>
    public string FeatureName
    {
      get; set;
    }

    /// <summary>
    /// True, if the field descriptor addresses all fields.
    /// </summary>
    public bool AllFields
    {
      get; set;
    }

    /// <summary>
    /// <see cref="SortDirection"/> for the field
    /// </summary>
    public SortDirection SortDirection
    {
      get; set;
    }

    /// <summary>
    /// Token of starting field descriptor entry
    /// </summary>
    /// <remarks>This needs to be set directly instead of calling <see cref="TokenList.SetEntryToken"/>.</remarks>
    public Token EntryToken
    {
      get; set;
    }

    /// <summary>
    /// When FeatureInfo is set, the feature's type takes precedence and the setter's value is
    /// ignored; the stored value is used again once FeatureInfo becomes null.
    /// </summary>
    public PropertyDataType DataType
    {
      get
      {
        return FeatureInfo == null 
          ? mDataType 
          : FeatureInfo.DataType;
      }
      set
      {
        mDataType = value;
      }
    }

    public PropertyDataSubType DataSubType
    {
      get
      {
        return FeatureInfo == null
          ? mDataSubType
          : FeatureInfo.DataSubType;
      }
      set
      {
        mDataSubType = value;
      }
    }

    /// <summary>
    /// null, if this is a standard model field, non-null if it's a feature based field
    /// </summary>
    public FeatureInfo FeatureInfo
    {
      get; set;
    }

    /// <summary>
    /// Custom properties are printed as "Feature.Field", for example "Quest.State"; plain fields
    /// are printed by their name alone.
    /// </summary>
    public override string ToString()
    {
      if (!string.IsNullOrEmpty(FeatureName))
      {
        return FeatureName + "." + FieldName;
      }
      return FieldName;
    }

    /// <summary>
    /// Derived only from FeatureName, not from FeatureInfo, so the two can disagree if only one of
    /// them is set.
    /// </summary>
    public bool IsCustomProperty
    {
      get { return !string.IsNullOrEmpty(FeatureName); }
    }

    private PropertyDataType mDataType;
    private PropertyDataSubType mDataSubType;
  }
}
