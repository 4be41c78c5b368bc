/*
 * Describes one property that the API exposes on a model type: its name, a data type
 * classification, getter and setter delegates, read-only and calculated flags, and, for enums, a
 * map from names to values. Delegate-based constructors describe calculated values that are only
 * read. The reflection-based constructor classifies a real PropertyInfo, and only it keeps that
 * PropertyInfo for ConvertInt and ConvertFloat. IsValidSlotObject uses DataSubType and the
 * property's current value on the parent to decide whether an object may go into a slot or strip.
 * CalculatedModelGetter supplies static object-to-object functions that read asset details through
 * AssetManager.
 */
using System;
using Elravo.Models.Assets;
using Elravo.Models.Assets.Tools;
using Elravo.Models.General;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;
using Elravo.ModelFramework.Custodian;
using Elravo.Utils.Data;
using Elravo.Utils.StaticUtils;

namespace Elravo.Api
{
	using System.Collections.Generic;
	using System.Reflection;

	public class ModelPropertyInfo
	{
		/// <summary>
		/// Assigned only by the reflection-based constructor. ConvertInt and ConvertFloat read its
		/// PropertyType, so they need an instance built that way.
		/// </summary>
		private readonly PropertyInfo mPropertyInfo;

		public string Name { get; internal set; }

		public bool IsLocalizeableProperty { get; private set; }

		public bool AlwaysReadonly { get; private set; }

		public ReflectUtils.ValueGetter GetValue { get; private set; }

		public ReflectUtils.ValueSetter SetValue { get; private set; }

        public bool Calculated { get; private set; }

		/// <summary>
		/// Stays null unless the property is an enum; CollectEnumValues fills it.
		/// </summary>
		public Dictionary<string, int> EnumValues { get; internal set; }

		public PropertyDataType DataType { get; private set; }

		public PropertyDataSubType DataSubType { get; private set; }

        /// <summary>
        /// Base for calculated values: no setter is assigned, so SetValue stays null while
        /// AlwaysReadonly and Calculated are both true.
        /// </summary>
        internal ModelPropertyInfo(ModelTypeDescriptor aModelTypeDescriptor, string aPropertyName, PropertyDataType aDataType, ReflectUtils.ValueGetter aGetter)
		{
			DataType = aDataType;
            GetValue = aGetter;
            Name = aPropertyName;
            IsLocalizeableProperty = false;
            AlwaysReadonly = true;
            Calculated = true; // everything that has not valueSetter needs to be calculated
		}

		/// <summary>
		/// Ctor for exposed enums
		/// </summary>
		internal ModelPropertyInfo(ModelTypeDescriptor aModelTypeDescriptor, string aPropertyName, Type aEnumType, ReflectUtils.ValueGetter aGetter)
			: this(aModelTypeDescriptor, aPropertyName, PropertyDataType.Enum, aGetter)
		{
            // Runs after the chained constructor has already set DataType to Enum.
            CollectEnumValues(aEnumType);
		}

		/// <summary>
		/// Ctor for simple types
		/// </summary>
		internal ModelPropertyInfo(ModelTypeDescriptor aModelTypeDescriptor, PropertyInfo aPropertyInfo, ApiExposedPropertyAttribute aAttr)
		{
            Name = aPropertyInfo.Name;

			mPropertyInfo = aPropertyInfo;
            
            var isReadOnly	= false;
			// Only DisplayName can be made read-only here, and only when the owning type is a
			// system folder.
			if (Name == "DisplayName")
			{
				isReadOnly = aModelTypeDescriptor.IsSystemFolder;
			}

            // First of all, determin what kind of property this is and which data types we work with
            // To get to know, if this property is calculated or not
            var custAttributes = aPropertyInfo.GetCustomAttributes(typeof(CalculatedModelPropertyAttribute), true);
            Calculated = (custAttributes != null && custAttributes.Length > 0);

            // Start: Assume defaults
			AlwaysReadonly = (Calculated) || (aAttr.ReadOnly) || isReadOnly;
			IsLocalizeableProperty = false;

            // try to get manually set properties
            custAttributes = aPropertyInfo.GetCustomAttributes(typeof(LocalizedStringModelPropertyAttribute), true);
			IsLocalizeableProperty = (custAttributes != null && custAttributes.Length > 0);

            GetValue = ReflectUtils.GetGetterDelegate(aPropertyInfo); // Let's create the getter for GetValue (in all cases)
            // SetValue stays null whenever AlwaysReadonly is true, so callers must check before
            // invoking it.
            if (!AlwaysReadonly)
			{
                SetValue = ReflectUtils.GetSetterDelegate(aPropertyInfo); // Only create the setter if not calculated and not readonly
			}

            // And now recognize the data type
            var propType = aPropertyInfo.PropertyType;

			// Checks run in order and the first match wins. A list type that also implements
			// IModelReference becomes Strip, because Strip is tested before Slot.
			if (propType.IsEnum)
			{
				DataType = PropertyDataType.Enum;
				CollectEnumValues(propType);
			}
			else if (propType == typeof(string))
			{
				DataType = PropertyDataType.Text;
			}
            else if ((propType == typeof(float)) || (propType == typeof(double)))
            {
                DataType = PropertyDataType.Float;
            }
			else if ((propType == typeof(int))
					 || (propType == typeof(uint))
					 || (propType == typeof(long)) 
					 || (propType == typeof(ulong))
                     || (propType == typeof(byte))
                     || (propType == typeof(short))) 
			{
				// The six integer types here match the cases in ConvertInt, so any type added here
				// needs a matching case there.
				DataType = PropertyDataType.Int;
			}
			else if (propType == typeof(bool))
			{
				DataType = PropertyDataType.Bool;
			}
			else if (propType == typeof(Elravo.ModelFramework.Types.Color))
			{
				DataType = PropertyDataType.Color;
			}
			else if (propType == typeof(DateTime))
			{
				DataType = PropertyDataType.DateTime;
			}
            else if (typeof(ICustodianObservableList).IsAssignableFrom(propType))
            {
                DataType = PropertyDataType.Strip;
                // The element type comes from a public static property whose name is given by
                // ExtendableObservableListBase.ElementTypeStaticProperty. FlattenHierarchy lets a
                // base list class declare it, and null is passed because the property is static.
                // Its TypeInfo's DotNetType then decides DataSubType.
                var elemTypeInfo = aPropertyInfo.PropertyType.GetProperty(ExtendableObservableListBase.ElementTypeStaticProperty, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                var elemType = ((ModelFramework.TypeInfo)elemTypeInfo.GetValue(null, null)).DotNetType;
                DataSubType = ToPropertyDataSubType(elemType);
            }
			else if ((propType == typeof(ModelDependency)) || (typeof(IModelReference).IsAssignableFrom(propType)) || (typeof(BusinessModel).IsAssignableFrom(propType)))
			{
				DataType = PropertyDataType.Slot;
				DataSubType = ToPropertyDataSubType(propType);
			}
            else
            {
                // Should not happen, if it does, we need to fix some more cases above.
                throw new Exception(string.Format("Unexpected property type '{0}' for '{1}.{2}'", propType.FullName, aPropertyInfo.DeclaringType.FullName, aPropertyInfo.Name));
            }
		}

        /// <summary>
        /// Coerces an incoming value to the property's exact integer type through Convert. For
        /// example, 3.0 for a byte property returns (byte)3, 300 throws OverflowException, and 2.5
        /// converted to int rounds to even, giving 2.
        /// </summary>
        public object ConvertInt(object aValue)
        {
            var propType = mPropertyInfo.PropertyType;

            if (propType == typeof(int))
            {
                return Convert.ToInt32(aValue);
            }
            if (propType == typeof(uint))
            {
                return Convert.ToUInt32(aValue);
            }
            if (propType == typeof(long))
            {
                return Convert.ToInt64(aValue);
            }
            if (propType == typeof(ulong))
            {
                return Convert.ToUInt64(aValue);
            }
            if (propType == typeof(byte))
            {
                return Convert.ToByte(aValue);
            }
            if (propType == typeof(short))
            {
                return Convert.ToInt16(aValue);
            }

            // Should not happen, if it does, we need to fix some more cases above.
            throw new Exception(string.Format("Unexpected property type '{0}' for '{1}.{2}'", propType.FullName, mPropertyInfo.DeclaringType.FullName, mPropertyInfo.Name));
        }

        /// <summary>
        /// Same as ConvertInt for the two floating-point types; a double value narrowed to float
        /// loses precision instead of throwing.
        /// </summary>
        public object ConvertFloat(object aValue)
        {
            var propType = mPropertyInfo.PropertyType;

            if (propType == typeof(float))
            {
                return Convert.ToSingle(aValue);
            }
            if (propType == typeof(double))
            {
                return Convert.ToDouble(aValue);
            }

            // Should not happen, if it does, we need to fix some more cases above.
            throw new Exception(string.Format("Unexpected property type '{0}' for '{1}.{2}'", propType.FullName, mPropertyInfo.DeclaringType.FullName, mPropertyInfo.Name));
        }

        /// <summary>
        /// Determines whether <paramref name="aGuid"/> points to a valid object
        /// for usage in slot or strip properties.
        /// Attention: Always true for guid empty.
        /// </summary>
        /// <param name="aParent"></param>
        /// <param name="aGuid"></param>
        /// <returns></returns>
        public bool IsValidSlotObject(BusinessModel aParent, Guid aGuid)
        {
            if (aGuid == Guid.Empty)
            {
                return true;
            }

            // The "as" cast gives null both for an unknown id and for a model that is not a
            // BusinessModel, and the overload below rejects both.
            var child = ModelRepository.Instance.GetModel(aGuid) as BusinessModel;

            return IsValidSlotObject(aParent, child);
        }

        public bool IsValidSlotObject(BusinessModel aParent, BusinessModel aCandidate)
        {
            if (aCandidate == null)
            {
                // maybe the object (e.g. DialogueFragment) is not loaded
                return false;
            }

            // ModelDependency defers to the custodian's attribute constraints for this property
            // name. ModelReference accepts any candidate whose runtime type is assignable to the
            // reference's ModelType, and Unknown rejects everything.
            switch (DataSubType)
            {
                case PropertyDataSubType.ModelDependency:
                    // Reads the current value from aParent, so aParent must be the model instance
                    // that owns this property.
                    var dependency = (ModelDependency)GetValue(aParent);
                    return ModelDependencyCustodian.DoesModelFitAttributeConstraints(aParent, Name, dependency, aCandidate);

                case PropertyDataSubType.ModelReference:
                    var reference = (IModelReference)GetValue(aParent);
                    return reference.ModelType.IsAssignableFrom(aCandidate.GetType());
                case PropertyDataSubType.Model:
                    // slots can reference all models
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Order matters: ModelDependency is matched exactly first, then IModelReference, then
        /// BusinessModel, and a type that fits several gets the first.
        /// </summary>
        public static PropertyDataSubType ToPropertyDataSubType(Type aType)
        {
            if (aType == typeof(ModelDependency))
            {
                return PropertyDataSubType.ModelDependency;
            }
            if (typeof(IModelReference).IsAssignableFrom(aType))
            {
                return PropertyDataSubType.ModelReference;
            }
            if (typeof(BusinessModel).IsAssignableFrom(aType))
            {
                return PropertyDataSubType.Model;
            }
            return PropertyDataSubType.Unknown;
        }

        /// <summary>
        /// Enum.GetNames and Enum.GetValues return their entries in the same order, so index i
        /// pairs each name with its value. Aliased names map to the same int, and a value outside
        /// int range makes Convert.ToInt32 throw OverflowException.
        /// </summary>
        private void CollectEnumValues(Type aEnumType)
		{
			string[] names = Enum.GetNames(aEnumType);
			Array values = Enum.GetValues(aEnumType);

			EnumValues = new Dictionary<string, int>();

			for(int i = 0; i < names.Length;++i)
			{
				EnumValues[names[i]] = Convert.ToInt32(values.GetValue(i));
			}
		}

	}

    /// <summary>
    /// Each getter takes the model as object and returns null when the model is not of the expected
    /// type.
    /// </summary>
    public static class CalculatedModelGetter
    {
	    public static object GetAssetFileSize(object aModel)
	    {
		    var asset = aModel as Asset;
		    // The cast to object gives both branches of the conditional a common type, so the size
		    // is boxed.
		    return asset == null ? null : (object)AssetManager.GetFileSize(asset);
	    }

	    public static object GetRelativeAssetFilePath(object aModel)
	    {
		    var asset = aModel as Asset;
		    return asset == null ? null : AssetManager.GetRepositoryKey(asset);
	    }

	    public static object GetAbsoluteAssetFilePath(object aModel)
	    {
		    var asset = aModel as Asset;
		    return asset != null ? AssetManager.GetFullFilePath(asset) : null;
	    }

	    public static object GetAssetCategory(object aModel)
	    {
		    var asset = aModel as Asset;
		    if (asset == null)
		    {
			    return null;
		    }

		    var category = AssetManager.GetCategory(asset);
		    // Falls back to FileCategory.Names.Undefined when AssetManager returns no category for
		    // the asset.
		    return (category != null) ? category.Category : FileCategory.Names.Undefined;
	    }

	    public static object GetAssetState(object aModel)
	    {
		    var asset = aModel as Asset;
		    return asset == null ? null : (object)AssetManager.GetState(asset);
	    }

        public static object GetProjectDetailName(object aModel)
        {
            var project = aModel as Project;
            if (project == null)
            {
                return null;
            }

            return null;
        }
    }
}
