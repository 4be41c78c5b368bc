using System.Collections.Generic;
using Elravo.Api.Parsing;

namespace Elravo.Api
{
  /// <summary>
  /// An object containing some information about a property.
  /// </summary>
  public class ObjectPropertyInfo
  {
    /// <summary>
    /// The data type of the property.
    /// </summary>
    public PropertyDataType DataType
    {
      get; private set;
    }

    /// <summary>
    /// True, if the property is read only ("visually update only").
    /// </summary>
    public bool ReadOnly
    {
      get; private set;
    }

    /// <summary>
    /// True, if the property is a user defined property.
    /// </summary>
    /// <remarks>Note, that techincal properties always have this property set to false.</remarks>
    public bool IsCustomProperty
    {
      get; private set;
    }

    /// <summary>
    /// True, if the property is calculated, e.g. text_dialog.varname.
    /// </summary>
    public bool IsCalculated
    {
      get; private set;
    }

    /// <summary>
    /// The name of the property.
    /// </summary>
    public string Name
    {
      get; set;
    }

    /// <summary>
    /// Holds all enum values and their constant counterparts for enum properties.
    /// </summary>
    /// <remarks>This member is null for all other non enum property data types.</remarks>
    public Dictionary<int, string> EnumValues
    {
      get; private set;
    }

    /// <summary>
    /// Creates the property infos for the given model property.
    /// </summary>
    /// <param name="aModelTypeDescriptor">Holds the model properties.</param>
    /// <param name="aModelProp">The model property for which the infos shall be created</param>
    internal ObjectPropertyInfo(ModelTypeDescriptor aModelTypeDescriptor, FieldDescriptor aModelProp)
    {
      DataType = aModelProp.DataType;
      Name = aModelProp.FieldName;

      IsCustomProperty = aModelProp.IsCustomProperty;
      // Built-in properties take their metadata from the type descriptor, while custom properties
      // take it from FeatureInfo and are always writable and never calculated.
      if (!IsCustomProperty)
      {
        ModelPropertyInfo theModelInfo;
        // A built-in property missing from the descriptor throws PropertyNotFound rather than
        // producing partial info.
        if (!aModelTypeDescriptor.Properties.TryGetValue(Name, out theModelInfo))
        {
          throw new ElravoApiException(ErrorCode.PropertyNotFound);
        }
        ReadOnly = theModelInfo.AlwaysReadonly;
        IsCalculated = theModelInfo.Calculated;

        // check for enum value
        if (DataType == PropertyDataType.Enum)
        {
          SetupEnumValues(theModelInfo.EnumValues);
        }
      }
      else
      {
        ReadOnly = false;
        // check for enum value
        if (DataType == PropertyDataType.Enum)
        {
          SetupEnumValues(aModelProp.FeatureInfo.EnumValues);
        }
      }
    }

    /// <summary>
    /// Inverts the map from name to value. If two names share a value, the last one enumerated
    /// wins, and Dictionary order is unspecified, so which name survives is undefined.
    /// </summary>
    private void SetupEnumValues(Dictionary<string, int> aNameToValueMap)
    {
      EnumValues = new Dictionary<int, string>(aNameToValueMap.Count);
      foreach (KeyValuePair<string, int> thePair in aNameToValueMap)
      {
        EnumValues[thePair.Value] = thePair.Key;
      }
    }

    /// <summary>
    /// Gets the enum constant for the given value.
    /// </summary>
    /// <param name="aVal">The enum value.</param>
    /// <returns>
    /// The enum value or null, if aVal is null or if aVal is not a valid enum value
    /// or if this enum property info is not describing an enum property.
    /// </returns>
    public string GetNameOfEnumValue(object aVal)
    {
      if (EnumValues == null || aVal == null)
      {
        return null;
      }
      // Convert.ToInt32 throws on values that cannot be converted, so only null and unknown values
      // return null.
      int theValue = System.Convert.ToInt32(aVal);
      string theString;
      if (!EnumValues.TryGetValue(theValue, out theString))
      {
        return null;
      }
      return theString;
    }

  }
}
