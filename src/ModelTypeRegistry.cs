/*
 * Keeps a process-wide registry of model type descriptors, looked up by .NET type, by API type
 * name and by technical-name prefix, and uses it to read and write model properties named by
 * dotted field strings. Initialize must run first. It registers a descriptor for each listed model
 * type plus the invalid-reference descriptor, adds calculated Asset properties, builds the
 * property-name and system-folder tables, and checks coverage of ObjectType. CreateFieldDescriptor
 * turns 'Name' or 'Feature.Trait' into a FieldDescriptor, typed either from the shared
 * known-property table or through FeatureInfo. GetModelValue and SetModelValue then send each
 * field either to a reflected ModelPropertyInfo getter or setter or, for custom properties, to the
 * matching TraitOverride through TraitManager. UpdateSystemFolderReferences replaces the
 * system-folder GUIDs with the folder ids of the loaded project.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Elravo.Models.Assets;
using Elravo.Models.Entities;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Models.Journeys;
using Elravo.Models.Story;
using Elravo.Models.Worlds;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Custodian;
using Elravo.ModelFramework.Types;
using Elravo.ModelFramework.Utils;
using Elravo.Models.Notes;
using Elravo.Utils;
using Elravo.Utils.Data;
using Elravo.Utils.Manifests;
using Elravo.Utils.StaticUtils;
using Elravo.Utils.Exceptions;
using Elravo.Api.Parsing;

namespace Elravo.Api
{
	public static class ModelTypeRegistry
	{
		/// <summary>
		/// Primary lookup by exact .NET model type; HasProperty, GetModelValue and SetModelValue
		/// return false, return null or throw for any model whose runtime type is not a key here.
		/// The invalid-reference descriptor has no .NET type and is not stored in this map.
		/// </summary>
		private static readonly Dictionary<Type, ModelTypeDescriptor> sTypeDescriptors = new Dictionary<Type, ModelTypeDescriptor>();

		/// <summary>
		/// Lookup by API type name, used by GetInternalType and Dump; BuildLookupTables sorts its
		/// key list so that the known-property table is filled in name order.
		/// </summary>
		private static readonly ListDictionary<string, ModelTypeDescriptor> sTypeDescriptorsByName = new ListDictionary<string, ModelTypeDescriptor>();

		/// <summary>
		/// Union of fixed property names across every registered type, each mapped to the first
		/// ModelPropertyInfo seen. SetupColumnType and GetEnumValueForName use it because they have
		/// no model instance. It is also the lock object, and a non-empty table marks Initialize as
		/// done.
		/// </summary>
		private static readonly Dictionary<string, ModelPropertyInfo> sKnownProperties = new Dictionary<string, ModelPropertyInfo>();
		/// <summary>
		/// Maps a technical-name prefix to each .NET type whose descriptor reports
		/// HasTechnicalName; several types may share one prefix, hence the list.
		/// </summary>
		private static readonly Dictionary<string, List<Type>> sTypeDescriptorsByTechNamePrefix = new Dictionary<string, List<Type>>();
		/// <summary>
		/// System folder GUIDs keyed by lowercase type name. BuildLookupTables fills it from static
		/// sId fields, and UpdateSystemFolderReferences replaces those entries with the folder ids
		/// of the open project.
		/// </summary>
		private static readonly Dictionary<string, Guid> sSystemFolderGuidsByName = new Dictionary<string, Guid>();

		/// <summary>
		/// Set by CreateInvalidModelReferenceDescriptor during Initialize and null before that.
		/// </summary>
		private static ModelTypeDescriptor sInvalidModelReferenceTypeDescriptor;

		private const string TechnicalNameProperty = "TechnicalName";

		/// <summary>
		/// Starts as every ObjectType enum name, and AddDescriptor removes each name it registers;
		/// Validate reports whatever remains as missing. It stays null until Initialize assigns it,
		/// so AddDescriptor depends on Initialize having run.
		/// </summary>
		private static HashSet<String> sKnownObjectTypeNames;

		public static ModelTypeDescriptor GetOrCreateDescriptor(Type aModelType)
		{
			// A type seen for the first time is registered on the spot, so descriptors can be
			// obtained for types not listed in Initialize.
			return GetDescriptor(aModelType) ?? CreateDescriptor(aModelType);
		}

		public static ModelTypeDescriptor GetDescriptor(Type aModelType)
		{
			ModelTypeDescriptor result = null;
			// Returns null rather than throwing when the type has not been registered.
			if (sTypeDescriptors.TryGetValue(aModelType, out result) == false)
				return null;

			return result;
		}
		public static ModelTypeDescriptor GetInvalidModelReferenceDescriptor()
		{
			return sInvalidModelReferenceTypeDescriptor;
		}

		private static ModelTypeDescriptor CreateInvalidModelReferenceDescriptor()
		{
			ModelTypeDescriptor descriptor = ModelTypeDescriptor.CreateInvalidModelReferenceDescriptor();
			// AddDescriptor skips the type map when DotNetType is null, so this descriptor is
			// reachable only by name and through the field below.
			AddDescriptor(descriptor);
			sInvalidModelReferenceTypeDescriptor = descriptor;
			return descriptor;
		}


		private static ModelTypeDescriptor CreateDescriptor(Type aModelType)
		{
			// No existence check is done here. Registering the same type twice makes
			// Dictionary.Add throw, which is why GetOrCreateDescriptor checks first.
			ModelTypeDescriptor descriptor = new ModelTypeDescriptor(aModelType);

			AddDescriptor(descriptor);

			return descriptor;
		}

		private static void AddDescriptor(ModelTypeDescriptor aDescriptor)
		{
			// Ticks this type name off the ObjectType checklist that Validate inspects; a name
			// that is not an ObjectType member is simply not found.
			sKnownObjectTypeNames.Remove(aDescriptor.TypeName);

			if (aDescriptor.DotNetType != null) // == null for invalid model references
				sTypeDescriptors.Add(aDescriptor.DotNetType, aDescriptor);

			sTypeDescriptorsByName.Add(aDescriptor.TypeName, aDescriptor);

			if (aDescriptor.HasTechnicalName)
			{
				List<Type> tlist;
				// Groups types under their technical-name prefix and creates the list on first
				// use, so two types with the same prefix end up in one list in registration order.
				if (!sTypeDescriptorsByTechNamePrefix.TryGetValue(aDescriptor.TechnicalNamePrefix, out tlist))
				{
					tlist = new List<Type>();
					sTypeDescriptorsByTechNamePrefix.Add(aDescriptor.TechnicalNamePrefix, tlist);
				}
				tlist.Add(aDescriptor.DotNetType);
			}
		}

		public static PropertyDataType SetupColumnType(FieldDescriptor aField)
		{
			// Fixed properties take their type and subtype from the shared known-property table,
			// keyed by name alone. A name unknown to every registered type is a parse error
			// reported at the field's entry token.
			if (!aField.IsCustomProperty)
			{
				ModelPropertyInfo info;
				if (sKnownProperties.TryGetValue(aField.FieldName, out info))
				{
					aField.DataType = info.DataType;
					aField.DataSubType = info.DataSubType;
					return aField.DataType;
				}
				throw new ParseException(aField.EntryToken, "Unknown/unsupported model property '{0}'", aField.FieldName);
			}

			// customizeable model property
			FeatureInfo fi = new FeatureInfo(aField);
			// In this branch the method does not assign DataType itself; it returns whatever the
			// field holds after FeatureInfo has been constructed.
			aField.FeatureInfo = fi;

			return aField.DataType;
		}

		public static bool HasProperty(BaseModel aModel, FieldDescriptor aField)
		{
			// The lookup uses the exact runtime type, so a subclass that is not itself registered
			// yields false.
			Type type = aModel.GetType();

			ModelTypeDescriptor descriptor;
			if (sTypeDescriptors.TryGetValue(type, out descriptor) == false)
			{
				return false;
			}
			// A custom property counts as present only when the type is customizable and FindTrait
			// finds the trait in the model's feature storage; every other custom case falls
			// through to false.
			if (aField.IsCustomProperty)
			{
				if (descriptor.IsCustomizeable == false)
					return false;

				if (FindTrait(aModel, aField) != null)
					return true;
			}
			else
			{
				ModelPropertyInfo info;
				if (descriptor.Properties.TryGetValue(aField.FieldName, out info) == false)
					return false;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Walks the model's features and keeps those whose home feature id equals the field's home
		/// feature GUID. It returns the first trait whose technical name equals the field name, and
		/// null for non-customizable models, models without an origin template, or fields whose
		/// feature is not in that template.
		/// </summary>
		private static TraitOverride FindTrait(BaseModel aModel, FieldDescriptor aField)
		{
			ICustomizableModel cm = aModel as ICustomizableModel;

			if (cm == null)
				return null;

			Guid homeTemplateId = cm.FeatureStorage.OriginTemplate.Guid;
			if (homeTemplateId == Guid.Empty)
				return null;

			// if the model declares her custom props using an object template, then her custom props may derive from both
			// the template of the model and the object template itself
			// if this is the case then field might have different templates, i.e. the template of the model and the object template
			// first check, if the model actually derives from the FieldDescriptor's home template
			FeatureInfo fi = aField.FeatureInfo;
			if (fi.IsInTemplate(homeTemplateId) == false)
				return null;

			TraitManager tm = TraitManager.Instance;

			foreach (FeatureOverride feature in cm.FeatureStorage.Features)
			{
				if (tm.GetHomeFeature(feature).Id != fi.HomeFeatureGuid)
					continue;

				foreach (TraitOverride trait in feature.Traits)
				{
					if (trait.TechnicalName != aField.FieldName)
						continue;

					return trait; // value present or not!
				}
			}

			// Reaching this point means the template check passed but no trait matched. That is
			// unexpected; it is reported and null is returned.
			DebugUtils.Fail("The field should already have been found - check code");
			return null;
		}

		public static object GetModelValue(BaseModel aModel, FieldDescriptor aField)
		{
			// Returns null in every "not available" case: unregistered type, missing trait, unset
			// trait value, unknown fixed property or missing getter. A null result therefore does
			// not separate an unset value from a stored null.
			Type type = aModel.GetType();

			ModelTypeDescriptor descriptor;
			if (sTypeDescriptors.TryGetValue(type, out descriptor) == false)
			{
				return null;
			}

			if (aField.IsCustomProperty)
			{
				TraitOverride cmdata = FindTrait(aModel, aField);
				if (cmdata == null)
					return null;

				PropertyDataType csType = aField.DataType;
				// Enum traits store the internal index of an entry, not its value, so the stored
				// number is mapped back through the enum definition. For example, a stored index 2
				// returns Entries[2].Value, which is the ordinal callers see and the one
				// SetCmtEnum accepts.
				if (csType == PropertyDataType.Enum)
				{
					// -1 is only a starting value for the ref parameter; the index is used only
					// when TryToGetResolvedUserMetaData reports success.
					int resolvedEnumInternalIndex = -1;
					if (TraitManager.Instance.TryToGetResolvedUserMetaData<int>(cmdata, "Value", TraitOverrideMetaData.MetaDataTypes.ExpandedUserMetaData, ref resolvedEnumInternalIndex))
					{
						EnumTraitValueEntry enumEntry = aField.FeatureInfo.EnumDefinition.Entries[resolvedEnumInternalIndex];
						return enumEntry.Value;
					}
					return null; // value was not set
				}

				object resolvedValue = null;
				if (TraitManager.Instance.TryToGetResolvedUserMetaData<object>(cmdata, "Value", TraitOverrideMetaData.MetaDataTypes.ExpandedUserMetaData, ref resolvedValue))
				{
					return resolvedValue;
				}
				return null; // value was not set
			}
			else
			{

				ModelPropertyInfo info;
				if (descriptor.Properties.TryGetValue(aField.FieldName, out info) == false)
					return null;

				// TechnicalName and DisplayName come from model methods rather than the reflected
				// getter, and DisplayName comes back in its localized form.
				if (aField.FieldName == TechnicalNameProperty)
					return aModel.GetTechnicalName();

				if (aField.FieldName == "DisplayName")
					return aModel.GetLocalizedDisplayname();

				return info.GetValue == null ? null : info.GetValue(aModel);
			}
		}

		// actual setting of properties, also technical name, displayname and so on
		public static void SetModelValue(BaseModel aModel, FieldDescriptor aField, Object aValue)
		{
			// Unlike GetModelValue, every failure here throws an ElravoApiException with its own
			// ErrorCode instead of returning quietly.
			Type type = aModel.GetType();

			ModelTypeDescriptor descriptor;
			if (sTypeDescriptors.TryGetValue(type, out descriptor) == false)
			{
				throw new ElravoApiException(ErrorCode.SettingPropertyForInvalidType);
			}

			// Repeats FindTrait's search, but throws at each step where FindTrait would return
			// null, then dispatches on the field's DataType.
			if (aField.IsCustomProperty)
			{
				ICustomizableModel cm = aModel as ICustomizableModel;
				if (cm == null)
					throw new ElravoApiException(ErrorCode.ModelNotCustomizable);

				Guid homeTemplateId = cm.FeatureStorage.OriginTemplate.Guid;
				if (homeTemplateId == Guid.Empty)
					throw new ElravoApiException(ErrorCode.NoTemplateAssigned);

				// if the model declares her custom props using an object template, then her custom props may derive from both
				// the template of the model and the object template itself
				// if this is the case then field might have different templates, i.e. the template of the model and the object template
				// first check, if the model actually derives from the FieldDescriptor's home template
				FeatureInfo fi = aField.FeatureInfo;
				if (fi.IsInTemplate(homeTemplateId) == false)
					throw new ElravoApiException(ErrorCode.SettingPropertyForInvalidTemplate);

				TraitManager tm = TraitManager.Instance;

				foreach (FeatureOverride feature in cm.FeatureStorage.Features)
				{
					if (tm.GetHomeFeature(feature).Id != fi.HomeFeatureGuid)
						continue;

					foreach (TraitOverride trait in feature.Traits)
					{
						if (trait.TechnicalName != aField.FieldName)
							continue;

						// found it, now set it
						PropertyDataType csType = aField.DataType;
						// Int and Float traits are both stored as double through SetCmtFloat, and
						// Color and ObjectList throw. DateTime, or any other type, reaches the
						// NotSupported throw after the switch.
						switch (csType)
						{
							case PropertyDataType.Boolean:
								SetCmtBoolean(trait, aValue, fi);
								return;
							case PropertyDataType.Color:
								throw new ElravoApiException(ErrorCode.NotSupported, "Colors are not supported for customization"); // colors would not be supported for marketplace solution as well -> there's no unified color picker
							case PropertyDataType.Enum:
								SetCmtEnum(trait, aValue, fi);
								return;
							case PropertyDataType.Float:
								SetCmtFloat(trait, aValue, fi);
								return;
							case PropertyDataType.Int:
								SetCmtInt(trait, aValue, fi);
								return;
							case PropertyDataType.Reference:
								SetCmtSlot(trait, aValue, fi);
								return;
							case PropertyDataType.ObjectList:
								throw new ElravoApiException(ErrorCode.ObjectListNotSupported); // reference-list custom props can not be set for now
							case PropertyDataType.String:
								SetCmtText(trait, aValue, fi);
								return;
						}

						throw new ElravoApiException(ErrorCode.NotSupported);
					}
				}

				// Reached only when the template check passed but the feature storage holds no
				// trait with this home feature and name.
				DebugUtils.Fail("The field should already have been found - check code");
				throw new InvalidOperationException("The field should already have been found - check code");
			}

			{
				ModelPropertyInfo info;
				if (descriptor.Properties.TryGetValue(aField.FieldName, out info) == false) // normal property
				{
					throw new ElravoApiException(ErrorCode.UnknownModelProperty);
				}

				// Calculated properties, such as the Asset values from AddSyntheticProperties, are
				// rejected before the readonly check.
				if (info.Calculated)
					throw new ElravoApiException(ErrorCode.CalculatedModelProperty);

				// A writable property without a setter is reported by DebugUtils.Verify and then
				// handled like AlwaysReadonly, so a null SetValue is never invoked.
				if (info.AlwaysReadonly || !DebugUtils.Verify(info.SetValue != null, "Property is not readonly but has no setter!")) // should not happen
				{
					throw new ElravoApiException(ErrorCode.ReadonlyModelProperty);
				}

				// Technical names must not be blank. The value is passed through
				// EnsureValidTechnicalIdentifier and its result replaces aValue; any failure there
				// is rewrapped as InvalidValueForTechnicalName with the original as the inner
				// exception.
				if (aField.FieldName == TechnicalNameProperty)
				{
					if (aValue == null || String.IsNullOrWhiteSpace(aValue.ToString()))
					{
						throw new ElravoApiException(ErrorCode.InvalidValueForTechnicalName);
					}
					try
					{
						aValue = CustodianHelpers.EnsureValidTechnicalIdentifier(aValue.ToString(), true, aModel);
					}
					catch (Exception ex)
					{
						throw new ElravoApiException(ErrorCode.InvalidValueForTechnicalName, ex);
					}
				}
				// DisplayName rejects null and whitespace-only text, whereas an ordinary string
				// property turns null into an empty string.
				if (aField.FieldName == "DisplayName")
				{
					if (aValue == null || String.IsNullOrWhiteSpace(aValue.ToString()))
					{
						throw new ElravoApiException(ErrorCode.InvalidValueForDisplayName);
					}
				}

				// Dispatches on the field's DataType from SetupColumnType. BuildLookupTables makes
				// every same-named property share one DataType, so this matches the property's own
				// type.
				switch (aField.DataType)
				{
					case PropertyDataType.Boolean:
						SetMdlBoolean(aModel, aValue, info);
						return;
					case PropertyDataType.Color:
						SetMdlColor(aModel, aValue, info);
						return;
					case PropertyDataType.Enum:
						SetMdlEnum(aModel, aValue, info);
						return;
					case PropertyDataType.Float:
						SetMdlFloat(aModel, aValue, info);
						return;
					case PropertyDataType.Int:
						SetMdlInt(aModel, aValue, info);
						return;
					case PropertyDataType.Reference:
						SetMdlSlot(aModel, aValue, info);
						return;
					case PropertyDataType.String:
						SetMdlText(aModel, aValue, info);
						return;
					case PropertyDataType.DateTime:
						SetMdlDateTime(aModel, aValue, info);
						return;
					case PropertyDataType.ObjectList:
						throw new ElravoApiException(ErrorCode.ObjectListNotSupported);
				}

				throw new ElravoApiException(ErrorCode.NotSupported);
			}
		}

		private static void SetMdlBoolean(BaseModel aModel, Object aValue, ModelPropertyInfo aMpi)
		{
			if (aValue == null)
				throw new ElravoApiException(ErrorCode.InvalidValue, "Null is not allowed for boolean model values");

			// since this method is a generic function which gets its information out
			// of a model property information we can be sure that exactly the type expected by the property is
			// used for the conversion
			bool converted = Convert.ToBoolean(aValue);
			aMpi.SetValue(aModel, converted);
		}

		private static void SetMdlColor(BaseModel aModel, Object aValue, ModelPropertyInfo aMpi)
		{
			if (aValue == null)
				throw new ElravoApiException(ErrorCode.InvalidValue, "Null is not allowed for model color values");

			// Accepts a WPF Color directly, or a string that WPF's ColorConverter can parse, such
			// as a named color or a "#AARRGGBB" hex form. Either is wrapped in the model's Color
			// type; empty strings and any other type throw InvalidValue.
			Color convertedColor;
			if (aValue is System.Windows.Media.Color)
			{
				convertedColor = new Color((System.Windows.Media.Color)aValue);
				aMpi.SetValue(aModel, convertedColor);
				return;
			}
			if (aValue is String)
			{
				String stringValue = aValue.ToString();
				if (!String.IsNullOrEmpty(stringValue))
				{
					try
					{
						var actual = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(stringValue);
						convertedColor = new Color(actual);
						aMpi.SetValue(aModel, convertedColor);
						return;
					}
					catch
					{
						throw new ElravoApiException(ErrorCode.InvalidValue, String.Format("the given value '{0}' is not a color value", stringValue));
					}
				}
				throw new ElravoApiException(ErrorCode.InvalidValue, String.Format("the given value '{0}' is not allowed for color values", stringValue));
			}
			throw new ElravoApiException(ErrorCode.InvalidValue, String.Format("the given value of type '{0}' is not allowed for color values", aValue.GetType().FullName));
		}

		private static void SetMdlEnum(BaseModel aModel, Object aValue, ModelPropertyInfo aMpi)
		{
			if (aValue == null)
				throw new ElravoApiException(ErrorCode.InvalidValue, "Null is not allowed for enum model values");

			// Strings are resolved by name through EnumValues, and other values go through
			// Convert.ToInt32. Either way the resulting integer must appear among the EnumValues
			// values before it is written, so an integer 7 with no matching entry is rejected.
			Int32 actualEnumValue;
			String stringValue;
			if (aValue is String)
			{
				stringValue = aValue.ToString();
				actualEnumValue = 0;
				if (!aMpi.EnumValues.TryGetValue(stringValue, out actualEnumValue))
				{
					throw new ElravoApiException(ErrorCode.InvalidValue, String.Format("The name '{0}' is not an allowed enum name for '{1}'", stringValue, aMpi.Name));
				}
				// for enum properties it might be an issue that they are based on ints but the string properties have to be enum members (of an extended enum!) - so convert the value properly if possible
			}
			else
			{
				actualEnumValue = Convert.ToInt32(aValue);
			}
			if (aMpi.EnumValues.ContainsValue(actualEnumValue))
			{
				aMpi.SetValue(aModel, actualEnumValue);
				return;
			}
			throw new ElravoApiException(ErrorCode.InvalidValue, String.Format(" '{0}' is not an allowed enum value for '{1}'", actualEnumValue, aMpi.Name));
		}

		private static void SetMdlText(BaseModel aModel, Object aValue, ModelPropertyInfo aMpi)
		{
			// Null is stored as an empty string and anything else via ToString, so numbers arrive
			// as current-culture text.
			if (aValue == null)
				aValue = String.Empty;

			String valueAsString = aValue.ToString();
			aMpi.SetValue(aModel, valueAsString);
		}

		private static void SetMdlFloat(BaseModel aModel, Object aValue, ModelPropertyInfo aMpi)
		{
			if (aValue == null)
				throw new ElravoApiException(ErrorCode.InvalidValue, "Null is not allowed for float model values");

			// Conversion to the property's exact numeric type is left to
			// ModelPropertyInfo.ConvertFloat.
			aMpi.SetValue(aModel, aMpi.ConvertFloat(aValue));
		}

		private static void SetMdlInt(BaseModel aModel, Object aValue, ModelPropertyInfo aMpi)
		{
			if (aValue == null)
				throw new ElravoApiException(ErrorCode.InvalidValue, "Null is not allowed for integer model values");

			aMpi.SetValue(aModel, aMpi.ConvertInt(aValue));
		}

		private static void SetMdlSlot(BaseModel aModel, Object aValue, ModelPropertyInfo aMpi)
		{
			// Null, or a value that is neither ObjectProxy nor Guid, leaves the GUID empty;
			// IsValidSlotObject decides whether the GUID is acceptable.
			Guid guid = Guid.Empty;

			if (aValue != null)
			{
				if (aValue is ObjectProxy)
				{
					guid = (aValue as ObjectProxy).Id;
				}
				else if (aValue is Guid)
				{
					guid = (Guid)aValue;
				}
			}

			if (!aMpi.IsValidSlotObject(aModel as BusinessModel, guid))
				throw new ElravoApiException(ErrorCode.InvalidValue, "Invalid object for slot");

			// ModelDependency properties are changed in place, so the dependency object itself
			// stays the same. ModelReference properties are replaced by a clone that points at the
			// new GUID, and model aggregates cannot be set.
			switch (aMpi.DataSubType)
			{
				case PropertyDataSubType.ModelDependency:
					{
						ModelDependency dep = (ModelDependency)aMpi.GetValue(aModel);
						dep.CurrentModel = new ModelReference<BaseModel>(guid);
						break;
					}
				case PropertyDataSubType.ModelReference:
					{
						IModelReference mr = (IModelReference)aMpi.GetValue(aModel);
						aMpi.SetValue(aModel, mr.Clone(guid));
						break;
					}
				case PropertyDataSubType.Model:
					throw new ElravoApiException(ErrorCode.ModelAggregateNotSettable, "Cannot set model aggregates, property should be read-only");
			}
		}

		private static void SetMdlDateTime(BaseModel aModel, Object aValue, ModelPropertyInfo aMpi)
		{
			if (aValue == null)
				throw new ElravoApiException(ErrorCode.InvalidValue, "Null is not allowed for date time model values");

			if (aValue is DateTime)
			{
				aMpi.SetValue(aModel, (DateTime)aValue);
				return;
			}
			// An Int64 is taken as a tick count since DateTime.MinValue, marked UTC; a DateTime
			// value keeps whatever Kind it already has.
			if (aValue is Int64)
			{
				aMpi.SetValue(aModel, new DateTime((Int64)aValue, DateTimeKind.Utc));
				return;
			}

			throw new ElravoApiException(ErrorCode.InvalidValue, String.Format("Values of type '{0}' are not allowed for date time model values", aValue.GetType().Name));
		}


		private static void SetCmtBoolean(TraitOverride aModel, Object aValue, FeatureInfo aFeatureInfo)
		{
			// In the custom setters, null clears the trait's user value instead of storing a
			// default, so GetModelValue then returns null for that field.
			if (aValue == null)
			{
				TraitManager.Instance.ClearPropertyMetaData(aModel, "Value", TraitOverrideMetaData.MetaDataTypes.ExpandedUserMetaData);
				return;
			}
			bool convertedValue = Convert.ToBoolean(aValue);
			TraitManager.Instance.OverrideTraitDataValue<bool>(aModel, "Value", convertedValue);
		}

		private static void SetCmtText(TraitOverride aModel, Object aValue, FeatureInfo aFeatureInfo)
		{
			if (aValue == null)
			{
				TraitManager.Instance.ClearPropertyMetaData(aModel, "Value", TraitOverrideMetaData.MetaDataTypes.ExpandedUserMetaData);
				return;
			}
			// Convert.ToString formats numbers with the current culture; text goes through
			// SetTextTraitValue rather than the generic OverrideTraitDataValue.
			string convertedValue = Convert.ToString(aValue);
			TraitManager.Instance.SetTextTraitValue(aModel, "Value", convertedValue);
		}

		private static void SetCmtEnum(TraitOverride aModel, Object aValue, FeatureInfo aFeatureInfo)
		{
			if (aValue == null)
			{
				TraitManager.Instance.ClearPropertyMetaData(aModel, "Value", TraitOverrideMetaData.MetaDataTypes.ExpandedUserMetaData);
				return;
			}
			// aValue might either be the ordinal value directly or a member of the feature info's dictionary that should return the ordinal value
			int actualEnumValue = 0;
			String stringValue;
			if (aValue is String)
			{
				stringValue = aValue.ToString();
				if (!aFeatureInfo.EnumValues.TryGetValue(stringValue, out actualEnumValue))
				{
					throw new ElravoApiException(ErrorCode.InvalidValue, String.Format("The name '{0}' is not an allowed enum name for '{1}.{2}'", stringValue, aFeatureInfo.FeatureName, aFeatureInfo.TraitName));
				}
				// for enum properties it might be an issue that they are based on ints but the string properties have to be enum members (of an extended enum!) - so convert the value properly if possible
			}
			else
			{
				actualEnumValue = Convert.ToInt32(aValue);
			}

			// now check if the resulting value is actually a valid ordinal value of an enum value entry in the trait's enum definition
			// first fetch the actual model we can query - home feature and home template
			foreach (EnumTraitValueEntry enumEntry in aFeatureInfo.EnumDefinition.Entries)
			{
				if (enumEntry.Value == actualEnumValue)
				{
					// The trait stores the entry's internal index, not its ordinal, and
					// GetModelValue indexes Entries with it. For example, an entry with Value 10
					// and InternalIndex 1 is stored as 1 and read back as 10; the first entry with
					// a matching value wins.
					int internalIndex = enumEntry.InternalIndex;
					TraitManager.Instance.OverrideTraitDataValue<int>(aModel, "Value", internalIndex);
					return;
				}
			}

			throw new ElravoApiException(ErrorCode.InvalidValue, String.Format("Unable to resolve value '{0}' to an allowed enum value for '{1}.{2}'", actualEnumValue, aFeatureInfo.FeatureName, aFeatureInfo.TraitName));
		}

		private static void SetCmtInt(TraitOverride aModel, Object aValue, FeatureInfo aFeatureInfo)
		{
			// Integer traits share the double representation, so an int 5 is stored as 5.0; no
			// range or whole-number check happens on this path.
			SetCmtFloat(aModel, aValue, aFeatureInfo);
		}

		private static void SetCmtFloat(TraitOverride aModel, Object aValue, FeatureInfo aFeatureInfo)
		{
			if (aValue == null)
			{
				TraitManager.Instance.ClearPropertyMetaData(aModel, "Value", TraitOverrideMetaData.MetaDataTypes.ExpandedUserMetaData);
				return;
			}

			// number traits in elravo use doubles as representation
			double convertedValue = Convert.ToDouble(aValue);
			TraitManager.Instance.OverrideTraitDataValue<double>(aModel, "Value", convertedValue);
		}


		private static void SetCmtSlot(TraitOverride aModel, Object aValue, FeatureInfo aFeatureInfo)
		{
			// Null and an empty GUID both mean "clear the slot", and the override is removed only
			// if one exists.
			if (aValue == null || ((aValue is Guid) && ((Guid)aValue) == Guid.Empty))
			{
				if (TraitManager.Instance.ContainsOverride(aModel, "Value", TraitOverrideMetaData.MetaDataTypes.ExpandedUserMetaData))
					TraitManager.Instance.ClearPropertyMetaData(aModel, "Value", TraitOverrideMetaData.MetaDataTypes.ExpandedUserMetaData);

				return;
			}

			// Gets the trait's dependency object from TraitManager; the new reference is then
			// assigned to its CurrentModel, as SetMdlSlot does for ModelDependency properties.
			ModelDependency dep = TraitManager.Instance.GetOrOverrideReferenceSlotTraitDataValue(aModel);

			Guid guid = Guid.Empty;

			if (aValue != null)
			{
				if (aValue is ObjectProxy)
				{
					guid = (aValue as ObjectProxy).Id;
				}
				else if (aValue is Guid)
				{
					guid = (Guid)aValue;
				}
			}

			if (!IsValidCmtSlotObject(dep, guid))
				throw new ElravoApiException(ErrorCode.InvalidValue, "Invalid object for slot");

			dep.CurrentModel = new ModelReference<BaseModel>(guid);
		}

		public static bool IsValidCmtSlotObject(ModelDependency aModelDependency, Guid aGuid)
		{
			// Resolves the GUID through the model repository; anything that is not a BusinessModel
			// becomes null and is rejected by the overload below.
			BusinessModel candidate = ModelRepository.Instance.GetModel(aGuid) as BusinessModel;
			return IsValidCmtSlotObject(aModelDependency, candidate);
		}

		public static bool IsValidCmtSlotObject(ModelDependency aModelDependency, BusinessModel aCandidate)
		{
			if (aCandidate == null)
				return false;
			// Defers to the custodian's attribute constraints, using the dependency's parent model
			// and property name as context.
			return ModelDependencyCustodian.DoesModelFitAttributeConstraints(aModelDependency.Parent as BusinessModel, aModelDependency.ParentPropertyName, aModelDependency, aCandidate);
		}


		public static FieldDescriptor CreateFieldDescriptor(String aFieldName)
		{
			// Null or empty names raise NullReferenceException rather than a parse error.
			if (String.IsNullOrEmpty(aFieldName))
				throw new NullReferenceException("Fieldname must not be null");

			String[] fieldParts = aFieldName.Split('.');

			// rules: length 1 : simple property like Id,
			//        length 2 : feature and trait  like Shop.Price, meaning the Price trait in the Shop feature

			if (fieldParts.Length == 1) // simple property
			{
				FieldDescriptor fd = new FieldDescriptor { FieldName = fieldParts[0] };
				SetupColumnType(fd);
				return fd;
			}

			if (fieldParts.Length == 2)
			{
				FieldDescriptor fd = new FieldDescriptor
				{
					FeatureName = fieldParts[0],
					FieldName = fieldParts[1],
				};
				SetupColumnType(fd);
				return fd;
			}

			// Three or more parts, such as "A.B.C", are rejected here; "A." splits into two parts,
			// the second one empty, and is accepted as two.
			throw new ParseException(null, "{0} is no valid field name", aFieldName);
		}


		/// <summary>
		/// Compiled only into DEBUG builds, so calls to it disappear from other builds. It logs
		/// each descriptor and its fixed properties in key-list order and checks that each name key
		/// equals the descriptor's TypeName.
		/// </summary>
		[Conditional("DEBUG")]
		private static void Dump()
		{
			ILogger logger = ApplicationManifest.GetLogger();

			foreach (String apiModelName in sTypeDescriptorsByName.KeyList)
			{
				ModelTypeDescriptor pmtd = sTypeDescriptorsByName[apiModelName];
				DebugUtils.Verify(apiModelName == pmtd.TypeName, "Is it expected that typename and dictionary key are the same (type: {0})",
						pmtd.DotNetType?.FullName);
				logger.Debug("ApiModelName:    {0}", pmtd.TypeName);
				logger.Debug("NetModelName:    {0}", pmtd.DotNetType?.FullName);
				logger.Debug("  IsCustomizeable: {0}", pmtd.IsCustomizeable);
				logger.Debug("  IsConnectable:   {0}", pmtd.IsConnectable);
				logger.Debug("  Attachments?:    {0}", pmtd.CanHaveAttachments);
				logger.Debug("  Children?:       {0}", pmtd.CanHaveChildren);
				logger.Debug("  TechnicalName?:  {0}", pmtd.HasTechnicalName);
				logger.Debug("  PreviewImage?:   {0}", pmtd.HasPreviewImage);
				logger.Debug("  DisplayName?:    {0}", pmtd.HasDisplayName);
				logger.Debug("  SystemFolder?:   {0}", pmtd.IsSystemFolder);

				logger.Debug("  #FixedProps:     {0}", pmtd.Properties.Count);

				foreach (string name in pmtd.Properties.KeyList)
				{
					ModelPropertyInfo mpi = pmtd.Properties[name];

					logger.Debug("   ApiPropName: {0}", name);
					logger.Debug("   ClsPropName: {0}", mpi.Name);
					logger.Debug("   ReadOnly:    {0}", mpi.AlwaysReadonly);
					logger.Debug("   L18N:        {0}", mpi.IsLocalizeableProperty);
					logger.Debug("   DataType:    {0}", mpi.DataType);

					logger.Debug("   Getter avail:{0}", mpi.GetValue != null);
					logger.Debug("   Setter avail:{0}", mpi.SetValue != null);
					logger.Debug("   ApiCalc:     {0}", mpi.Calculated);
					logger.Debug("------");
				}
				logger.Debug("========");
			}
		}

		private static void BuildLookupTables()
		{
			// Sorting first makes the merge repeatable: when several types expose the same
			// property name, the type whose name sorts first supplies the shared
			// ModelPropertyInfo.
			sTypeDescriptorsByName.KeyList.Sort();

			foreach (String model_key in sTypeDescriptorsByName.KeyList)
			{
				ModelTypeDescriptor mtd = sTypeDescriptorsByName[model_key];
				foreach (String prop_key in mtd.Properties.KeyList)
				{
					ModelPropertyInfo mpi = mtd.Properties[prop_key];

					ModelPropertyInfo oldmpi;
					if (sKnownProperties.TryGetValue(prop_key, out oldmpi))
					{
						// Same-named properties must share one DataType across all types, because
						// SetupColumnType types a field by its name alone. A name that is a string
						// on one type and an Int on another aborts initialization.
						if (oldmpi.DataType != mpi.DataType)
							throw new InvalidOperationException(String.Format("DataType of '{0}' in class '{1}' differs from datatypes of other properties with the same name. (current: {2}, this: {3}",
																				mpi.Name, mtd.DotNetType.FullName, oldmpi.DataType, mpi.DataType));
					}
					else
					{
						sKnownProperties[prop_key] = mpi;
					}
				}
			}

			// Seeds system-folder GUIDs from each folder type's public static sId field and skips
			// types without one. Lowercase keys let GetSystemFolderGuid ignore case.
			sSystemFolderGuidsByName.Clear();

			foreach (KeyValuePair<Type, ModelTypeDescriptor> pair in sTypeDescriptors)
			{
				if (pair.Value.IsSystemFolder == false)
					continue;

				FieldInfo fieldInfo = pair.Value.DotNetType.GetField("sId", BindingFlags.Static | BindingFlags.Public);
				if (fieldInfo != null)
				{
					Guid guid = (Guid)fieldInfo.GetValue(null);
					sSystemFolderGuidsByName[pair.Value.TypeName.ToLowerInvariant()] = guid;
				}
			}

			// Dump runs only with the dumpmtr switch and, being conditional, only in DEBUG builds.
			if (CommandLineParams.HasSwitch("dumpmtr"))
				Dump();
		}

		public static void Initialize()
		{
			// The lock serializes concurrent calls, and a non-empty known-property table means
			// setup already ran.
			lock (sKnownProperties)
			{
				// required to determine if properties are missing (which would cause runtime exceptions later on)
				sKnownObjectTypeNames = new HashSet<string>(Enum.GetNames(typeof(ObjectType)));

				if (sKnownProperties.Count != 0)
					return;

				// add all valid "main" models here
				CreateDescriptor(typeof(Project));
				CreateDescriptor(typeof(Comment));

				CreateDescriptor(typeof(Asset));
				CreateDescriptor(typeof(AssetsFolder));
				CreateDescriptor(typeof(AssetsUserFolder));

				CreateDescriptor(typeof(Entity));
				CreateDescriptor(typeof(ActorsFolder));
				CreateDescriptor(typeof(ActorsUserFolder));

				CreateDescriptor(typeof(StoryFolder));
				CreateDescriptor(typeof(DialogFragment));
				CreateDescriptor(typeof(FlowFragment));
				CreateDescriptor(typeof(Dialog));
				CreateDescriptor(typeof(Jump));
				CreateDescriptor(typeof(Hub));
				CreateDescriptor(typeof(Connection));
				CreateDescriptor(typeof(Pin));

				CreateDescriptor(typeof(JourneysFolder));
				CreateDescriptor(typeof(JourneysUserFolder));
				CreateDescriptor(typeof(Journey));
				CreateDescriptor(typeof(JourneyPoint));

				CreateDescriptor(typeof(WorldsFolder));
				CreateDescriptor(typeof(WorldsUserFolder));
				CreateDescriptor(typeof(Location));
				CreateDescriptor(typeof(Zone));
				CreateDescriptor(typeof(Path));
				CreateDescriptor(typeof(Link));
				CreateDescriptor(typeof(Spot));

				CreateDescriptor(typeof(NotesFolder));
				CreateDescriptor(typeof(NotesUserFolder));
				CreateDescriptor(typeof(Note));

				// special awesome type that does not comply to any ObjectType enum value ;)
				CreateInvalidModelReferenceDescriptor();

				// The order matters here. Synthetic properties must be on the Asset descriptor
				// before BuildLookupTables merges property names, and Validate needs both the
				// checklist left by registration and the finished descriptors.
				AddSyntheticProperties();


				BuildLookupTables();

				Validate();
			}
		}

		private static void AddSyntheticProperties()
		{
			// Exposes five computed Asset values as fields. The enum-typed ones pass their enum
			// type so that names can be resolved, and the others pass a PropertyDataType directly.
			ModelTypeDescriptor assetDescriptor = GetDescriptor(typeof(Asset));
			AddCalculatedProperty(assetDescriptor, "FileSize", PropertyDataType.Int, CalculatedModelGetter.GetAssetFileSize);
			AddCalculatedProperty(assetDescriptor, "AssetCategory", typeof(FileCategory.Names), CalculatedModelGetter.GetAssetCategory);
			AddCalculatedProperty(assetDescriptor, "AssetState", typeof(AssetState), CalculatedModelGetter.GetAssetState);
			AddCalculatedProperty(assetDescriptor, "AssetRelativeFilePath", PropertyDataType.String, CalculatedModelGetter.GetRelativeAssetFilePath);
			AddCalculatedProperty(assetDescriptor, "AssetAbsoluteFilePath", PropertyDataType.String, CalculatedModelGetter.GetAbsoluteAssetFilePath);
		}

		private static void AddCalculatedProperty(ModelTypeDescriptor aModelTypeDescriptor, String aPropertyName, PropertyDataType aDataType, ReflectUtils.ValueGetter aValueGetter)
		{
			ModelPropertyInfo mpi = new ModelPropertyInfo(aModelTypeDescriptor, aPropertyName, aDataType, aValueGetter);
			aModelTypeDescriptor.Properties.Add(aPropertyName, mpi);
		}

		private static void AddCalculatedProperty(ModelTypeDescriptor aModelTypeDescriptor, String aPropertyName, Type aEnumType, ReflectUtils.ValueGetter aValueGetter)
		{
			ModelPropertyInfo mpi = new ModelPropertyInfo(aModelTypeDescriptor, aPropertyName, aEnumType, aValueGetter);
			aModelTypeDescriptor.Properties.Add(aPropertyName, mpi);
		}

		private static void Validate()
		{
			// Any ObjectType name that AddDescriptor did not tick off means a model type is absent
			// from Initialize; the names are joined with commas and initialization fails.
			if (sKnownObjectTypeNames.Count > 0)
			{
				StringBuilder missing = new StringBuilder();
				foreach (String item in sKnownObjectTypeNames)
				{
					missing.Append(item).Append(", ");
				}
				if (missing.Length > 0)
				{
					// Strips the trailing ", " left by the loop; the set is non-empty here, so at
					// least one item was appended.
					missing.Remove(missing.Length - 2, 2);
				}
				String msg = String.Format("missing descriptors for types: '{0}'", missing.ToString());
				DebugUtils.Fail(msg);
				throw new Exception(msg);
			}

			foreach (KeyValuePair<Type, ModelTypeDescriptor> pair in sTypeDescriptors)
			{
				// Every type that reports a preview image must expose a "PreviewImageAsset"
				// property, or initialization fails.
				if (pair.Value.HasPreviewImage && !pair.Value.Properties.ContainsKey("PreviewImageAsset"))
				{
					String msg = String.Format("missing exposal of '{0}' for type '{1}'", "PreviewImageAsset", pair.Key.Name);
					DebugUtils.Fail(msg);
					throw new Exception(msg);
				}
			}
		}

		public static Boolean GetEnumValueForName(FieldDescriptor aField, String aIdentifier, out Int32 aEnumValue)
		{
			// Resolves an enum name to its integer without a model instance: custom fields use the
			// FeatureInfo map and fixed fields the shared known-property table. Non-enum fields
			// and unknown names return false with aEnumValue left at 0.
			aEnumValue = 0;

			// check if the field is an enum field, i.e. we are only interested in enum fields here
			if (aField.DataType != PropertyDataType.Enum)
				return false;

			int result = 0;
			if (aField.IsCustomProperty) // handling of enum encoded custom fields
			{
				if (aField.FeatureInfo.EnumValues.TryGetValue(aIdentifier, out result))
				{
					aEnumValue = result;
					return true;
				}
				return false;
			}

			// if not a custom field -> check the fixed fields for enum field types
			ModelPropertyInfo mpi;
			if (sKnownProperties.TryGetValue(aField.FieldName, out mpi))
			{
				Int32 enumValue;
				if (mpi.EnumValues.TryGetValue(aIdentifier, out enumValue))
				{
					aEnumValue = enumValue;
					return true;
				}
				return false;
			}

			return false;
		}


		public static List<Type> FindTypeForPrefix(String aPrefix)
		{
			List<Type> types;
			// Returns the registry's own list rather than a copy, or null for an unknown prefix.
			if (!sTypeDescriptorsByTechNamePrefix.TryGetValue(aPrefix, out types))
			{
				return null;
			}
			return types;
		}

		public static Guid GetSystemFolderGuid(String aFolderName)
		{
			Guid value;
			// Lowercase keys make this case-insensitive. Unknown names give Guid.Empty, and a null
			// name throws from ToLowerInvariant.
			if (!sSystemFolderGuidsByName.TryGetValue(aFolderName.ToLowerInvariant(), out value))
			{
				return Guid.Empty;
			}
			return value;
		}

		public static Type GetInternalType(String aApiTypeName)
		{
			ModelTypeDescriptor value = null;
			// Returns null for an unknown API type name, and also for the invalid-reference
			// descriptor, whose DotNetType is null.
			if (!sTypeDescriptorsByName.TryGetValue(aApiTypeName, out value))
			{
				return null;
			}
			return value.DotNetType;
		}

		public static Type GetInternalType(ObjectType aApiObjectType)
		{
			// Relies on ObjectType member names matching descriptor type names, which is the link
			// Validate checks.
			return GetInternalType(aApiObjectType.ToString());
		}

		public static void AddBaseFieldsForModel(ModelTypeDescriptor aModelTypeDescriptor, List<string> aResult)
		{
			// Appends the fixed property names in key-list order, synthetic ones included, without
			// removing duplicates already in aResult.
			foreach (string propertyName in aModelTypeDescriptor.Properties.KeyList)
			{
				aResult.Add(propertyName);
			}
		}

		public static void AddCmtFieldsForModel(ICustomizableModel aModel, List<string> aResult)
		{
			// Lists custom fields as "Feature.Trait" from each feature's home blueprint, which is
			// the form CreateFieldDescriptor parses. Trait names come from the blueprint rather
			// than from the model's overrides.
			Guid homeTemplateId = aModel.FeatureStorage.OriginTemplate.Guid;
			if (homeTemplateId == Guid.Empty)
				return; // no traits at all

			TraitManager tm = TraitManager.Instance;

			foreach (FeatureOverride feature in aModel.FeatureStorage.Features)
			{
				FeatureBlueprint home = tm.GetHomeFeature(feature);
				string featureTechName = home.TechnicalName + ".";
				foreach (TraitOverride trait in home.Traits)
				{
					aResult.Add(featureTechName + trait.TechnicalName);
				}
			}
		}


		public static void UpdateSystemFolderReferences()
		{
			// Rebuilds the map from the loaded project. The project itself goes under the
			// lowercased SystemFolderNames.Project key, and each registered system-folder type
			// maps to the id of the project's direct child of exactly that type.
			sSystemFolderGuidsByName.Clear();

			Project project = RootModel.Instance.CurrentProjectInterface as Project;
			if (project == null)
				throw new ElravoApiException(ErrorCode.NoProjectLoaded);

			Dictionary<Type, BaseModel> systemFolders = new Dictionary<Type, BaseModel>();


			foreach (HierarchicalModel folder in project.Children)
			{
				Type t = folder.GetType();
				if (folder is SystemFolder)
				{
					// Dictionary.Add throws if the project has two direct children of the same
					// folder type.
					systemFolders.Add(t, folder);
				}
			}
			sSystemFolderGuidsByName.Add(SystemFolderNames.Project.ToString().ToLowerInvariant(), project.Id);
			foreach (KeyValuePair<Type, ModelTypeDescriptor> pair in sTypeDescriptors)
			{
				if (pair.Value.IsSystemFolder)
				{
					BaseModel folder;
					if (systemFolders.TryGetValue(pair.Value.DotNetType, out folder))
					{
						sSystemFolderGuidsByName[pair.Value.TypeName.ToLowerInvariant()] = folder.Id;
					}
					else
					{
						// Every registered system-folder type must occur among the project's
						// direct children; the first one missing aborts the update.
						throw new ElravoApiException(ErrorCode.SystemFoldersMissingInCurrentProject, "The opened project does not contain all expected system folders");
					}
				}
			}
		}
	}
}
