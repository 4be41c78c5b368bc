/*
 * Exposes one model object, identified by its Guid, through a property-bag API for scripts and
 * queries. The model is held by a weak reference and re-fetched from ModelRepository when that
 * reference is lost or unusable, and EnsureModel throws when the object no longer exists. A
 * property name or index is turned into a FieldDescriptor, taken from the shared ResultSet inside
 * a query or from a per-proxy cache otherwise, and values go through ModelTypeRegistry with
 * conversion to API types such as native colors and nested proxies. Every write first checks
 * IsReadOnly, then runs inside DoWrapped, which normalises exceptions and marks OrderManager so
 * views refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elravo.Api.Parsing;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Models.Tools;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Locking;
using Elravo.ModelFramework.Types;
using Elravo.ModelFramework.Utils;
using Elravo.Utils;
using Elravo.Utils.Data;
using Elravo.Utils.Exceptions;
using Elravo.Utils.StaticUtils;
using Elravo.Wpf.Framework.Commands;
using ElravoColor = Elravo.ModelFramework.Types.Color;

namespace Elravo.Api
{
	public class ObjectProxy
	{
		/// <summary>
		/// Column cache used only when ResultSet is null; each new name gets Index equal to its
		/// insertion position, so integer access on this proxy reaches only names already looked up
		/// by name.
		/// </summary>
		private Elravo.Utils.Data.ListDictionary<string, FieldDescriptor> mColumnInfos;
		/// <summary>
		/// Lets the proxy point at its model without keeping it alive; TryEnsureModel replaces it
		/// whenever the repository yields a model.
		/// </summary>
		private WeakReference mModelRef;
		/// <summary>
		/// Fixed at construction; if the model could not be resolved then, this is the
		/// invalid-reference descriptor, and the capability properties below keep reporting that
		/// descriptor.
		/// </summary>
		private readonly ModelTypeDescriptor mModelTypeDescriptor;
		/// <summary>
		/// When true, IsReadOnly reports true whatever the lock state.
		/// </summary>
		private bool mReadOnly;

		public System.Guid Id { get; internal set; }
		public bool IsCustomizeable             { get { return mModelTypeDescriptor.IsCustomizeable; } }
		public bool IsConnectable               { get { return mModelTypeDescriptor.IsConnectable; } }
		public bool CanHaveAttachments          { get { return mModelTypeDescriptor.CanHaveAttachments; } }
		
		public bool HasTechnicalName            { get { return mModelTypeDescriptor.HasTechnicalName; } }
		public bool HasPreviewImage             { get { return mModelTypeDescriptor.HasPreviewImage; } }
		public bool IsDisplayNameCalculated     { get { return mModelTypeDescriptor.IsDisplayNameCalculated; } }
		public bool HasDisplayName              { get { return mModelTypeDescriptor.HasDisplayName; } }
		public bool CanHaveChildren             { get { return mModelTypeDescriptor.CanHaveChildren; } }
		public bool IsFolder                    { get { return mModelTypeDescriptor.IsFolder; } }
		public bool IsUserFolder                { get { return mModelTypeDescriptor.IsUserFolder; } }
		public bool IsSystemFolder              { get { return mModelTypeDescriptor.IsSystemFolder; } }
		/// <summary>
		/// These checks look at the type descriptor's property keys, not at the model instance.
		/// </summary>
		public bool HasText                     { get { return mModelTypeDescriptor.Properties.ContainsKey("Text"); } }
		public bool HasColor                    { get { return mModelTypeDescriptor.Properties.ContainsKey("Color"); } }
		public bool HasShortId				    { get { return mModelTypeDescriptor.Properties.ContainsKey("ShortId"); } }
		public bool HasExternalId			    { get { return mModelTypeDescriptor.Properties.ContainsKey("ExternalId"); } }
		
		public string TypeName					{ get { return mModelTypeDescriptor.TypeName; } }
		public ObjectType ObjectType			{ get { return mModelTypeDescriptor.ObjectType; } }

		/// <summary>
		/// Resolves the model on every call, so it can reach the repository each time.
		/// </summary>
		public bool IsValid						{ get { return TryEnsureModel() != null; } }
		/// <summary>
		/// True when the flag is set, when the model cannot be resolved or is not a BusinessModel,
		/// or when LockManager has not acquired the model; every mutating method below checks this.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				if (mReadOnly)
				{
					return true;
				}

				BusinessModel model = TryEnsureModel() as BusinessModel;
				if (model == null)
				{
				    return true;
				}
			    return !LockManager.Instance.IsAcquired(model);
			}
		}

        /// <summary>
        /// When set, column lookup uses the query's shared columns, so indexes match the query's
        /// column order rather than this proxy's cache.
        /// </summary>
        internal ResultSet ResultSet { get; set; }

		/// <summary>
		/// The Guid constructor runs first with mModelRef still null, so the descriptor comes from
		/// a repository lookup; the body then stores a weak reference to the given instance.
		/// </summary>
		internal ObjectProxy(BaseModel aModel)                        :    this(aModel == null ? Guid.Empty : aModel.Id)
		{
			if (aModel != null)
			{
				this.mModelRef = new WeakReference(aModel);
			}
		}

		/// <summary>
		/// Picks the type descriptor from the resolved model, or the invalid-reference descriptor
		/// when the Guid resolves to nothing, such as Guid.Empty.
		/// </summary>
		internal ObjectProxy(System.Guid aId)
		{
			this.Id = aId;
			this.mReadOnly = false;
			BaseModel model = TryEnsureModel();
			if (model != null)
			{
				mModelTypeDescriptor = ModelTypeRegistry.GetOrCreateDescriptor(model.GetType());
				if (mModelTypeDescriptor == null)
				{
					throw new NotImplementedException("No type descriptor provided for class: " + model.GetType().FullName);
				}
			}
			else
			{
				mModelTypeDescriptor = ModelTypeRegistry.GetInvalidModelReferenceDescriptor();
			}
		}
		
		/// <summary>
		/// Names that cannot be resolved throw InvalidColumnName; the setter also fails with
		/// License_Not_Editable when IsReadOnly.
		/// </summary>
		public object this[string aPropertyName]
		{
			get
			{
				FieldDescriptor column = FindColumn(aPropertyName);
				return GetValue(column);
			}
			set
			{
				FieldDescriptor column = FindColumn(aPropertyName);
				SetValue(column, value);
			}
		}
		/// <summary>
		/// Outside a query, indexes follow first use on this proxy: after this["Text"] and then
		/// this["Color"], [0] is Text and [1] is Color.
		/// </summary>
		public object this[int aColumnIndex]
		{
			get
			{
				FieldDescriptor column = FindColumn(aColumnIndex);
				return GetValue(column);
			}
			set
			{
				FieldDescriptor column = FindColumn(aColumnIndex);
				SetValue(column, value);
			}
		}
		
		/// <summary>
		/// Registers the name if it is new, so the returned index is then valid for the integer
		/// indexer.
		/// </summary>
		public int GetColumnIndex(string aPropertyName)
		{
			FieldDescriptor column = FindColumn(aPropertyName, true);
			return column.Index;
		}

		/// <summary>
		/// EnsureModel runs first, so a vanished object throws ModelIsNotAvailable before the
		/// capability check; the result is sorted by PinSorter and is empty when the model is not a
		/// ConnectableModel.
		/// </summary>
		public IList<ObjectProxy> GetInputPins()
		{
			BaseModel model = EnsureModel();
			if (!IsConnectable)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_GetChildren_ModelCannotHaveChildren);
			}

			List<ObjectProxy> result = new List<ObjectProxy>();

			ConnectableModel connect = model as ConnectableModel;
			if (connect != null)
			{
				result = CollectionToProxyList(connect.InputPins);
				SortPins(result);
			}
			
			return result.AsReadOnly();
		}

		public IList<ObjectProxy> GetOutputPins()
		{
			BaseModel model = EnsureModel();
			if (!IsConnectable)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_GetChildren_ModelCannotHaveChildren);
			}

			List<ObjectProxy> result = new List<ObjectProxy>();

			ConnectableModel connect = model as ConnectableModel;
			if (connect != null)
			{
				result = CollectionToProxyList(connect.OutputPins);
				SortPins(result);
			}

			return result.AsReadOnly();
		}

		/// <summary>
		/// Returns null, not an empty list, when the type cannot have children.
		/// </summary>
		public IList<ObjectProxy> GetChildren()
		{
			BaseModel model = EnsureModel();
			if (!CanHaveChildren)
			{
				return null;
			}

			return CollectionToProxyList((model as HierarchicalModel).Children).AsReadOnly();
		}

		/// <summary>
		/// Attachment entries may be dependencies, references or models;
		/// DependencyCollectionToProxyList unwraps each to a proxy.
		/// </summary>
		public IList<ObjectProxy> GetAttachments()
		{
			BaseModel model = EnsureModel();
			if (!CanHaveAttachments)
			{
				return null;
			}

			return DependencyCollectionToProxyList((model as IAttachmentsHolder).Attachments).AsReadOnly();
		}

		/// <summary>
		/// Null for non-hierarchical models, roots, and any object of type ModelReferenceModel even
		/// when it has a parent.
		/// </summary>
		public ObjectProxy GetParent()
		{
			BaseModel model = EnsureModel();
			HierarchicalModel hierarchical = model as HierarchicalModel;
			if (hierarchical == null || hierarchical.Parent == null || ObjectType == ObjectType.ModelReferenceModel)
			{
				return null;
			}

			return new ObjectProxy(hierarchical.Parent);
		}
		
		/// <summary>
		/// Returns the localized name, or null when the type has no display name.
		/// </summary>
		public string GetDisplayName()
		{
			BaseModel model = EnsureModel();
			if (HasDisplayName)
			{
				return ModelHelper.GetLocalizedDisplayname(model);
			}

			return null;
		}

		public void SetDisplayName(string aDisplayName)
		{
			EnsureModel();
			if (!HasDisplayName)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, "DisplayName");
			}

			this["DisplayName"] = aDisplayName;
		}

		public string GetTechnicalName()
		{
			BaseModel model = EnsureModel();
			if (HasTechnicalName)
			{
				return model.GetTechnicalName();
			}
			return null;
		}

		public void SetTechnicalName(string aTechnicalName)
		{
			EnsureModel();
			if (!HasTechnicalName)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, "TechnicalName");
			}

			this["TechnicalName"] = aTechnicalName;
		}

		/// <summary>
		/// No EnsureModel here; the indexer does that check, so a vanished object still throws
		/// there.
		/// </summary>
		public string GetText()
		{
			if (!HasText)
			{
				return null;
			}

			return this["Text"] as string;
		}

		public void SetText(string aText)
		{
			if (!HasText)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, "Text");
			}

			this["Text"] = aText;
		}

		/// <summary>
		/// Returns null when the type has no ExternalId; the setter stores an empty string for
		/// null.
		/// </summary>
		public string GetExternalId()
		{
			if (!HasExternalId)
			{
				return null;
			}

			return (string)this["ExternalId"];
		}

		public void SetExternalId(string aExternalId)
		{
			if (!HasExternalId)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, "ExternalId");
			}

			this["ExternalId"] = aExternalId ?? string.Empty;
		}
		
		/// <summary>
		/// Unlike GetText, a missing property throws rather than returning null.
		/// </summary>
		public Int32 GetShortId()
		{
			if (!HasShortId)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, "ShortId");
			}

			return (Int32)this["ShortId"];
		}

		public void SetShortId(Int32 aShortId)
		{
			if (!HasShortId)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, "ShortId");
			}

			this["ShortId"] = aShortId;
		}

		/// <summary>
		/// GetValue converts the stored color to its native form, which this cast unboxes.
		/// </summary>
		public System.Windows.Media.Color GetColor()
		{
			if (!HasColor)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, "Color");
			}

			return (System.Windows.Media.Color)this["Color"];
		}

		public void SetColor(System.Windows.Media.Color aColor)
		{
			if (!HasColor)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, "Color");
			}
			this["Color"] = aColor;
		}

		public ObjectProxy GetPreviewImage()
		{
			if (!HasPreviewImage)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, "PreviewImageAsset");
			}

			return (ObjectProxy)this["PreviewImageAsset"];
		}

		/// <summary>
		/// Null is accepted and written as is; a non-null proxy must be of ObjectType.Image.
		/// </summary>
		public void SetPreviewImage(ObjectProxy aPreviewImage)
		{
			if (!HasPreviewImage)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, "PreviewImageAsset");
			}

			if ((aPreviewImage != null) && (aPreviewImage.ObjectType != ObjectType.Image))
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_SetPreviewImage_MustBeImage);
			}

			this["PreviewImageAsset"] = aPreviewImage;
		}

		/// <summary>
		/// Guid.Empty means either a non-customizable type or no origin template.
		/// </summary>
		public System.Guid GetTemplateGuid()
		{
			BaseModel model = EnsureModel();
			if (!IsCustomizeable)
			{
				return System.Guid.Empty;
			}

			ICustomizableModel cmodel = model as ICustomizableModel;
			if (cmodel.FeatureStorage.OriginTemplate == null)
			{
				return System.Guid.Empty;
			}
			return cmodel.FeatureStorage.OriginTemplate.Guid;
		}

		/// <summary>
		/// Null when the type is not customizable, when there is no origin template, or when the
		/// reference resolves to no model.
		/// </summary>
		public string GetTemplateTechnicalName()
		{
			BaseModel model = EnsureModel();
			if (!IsCustomizeable)
			{
				return null;
			}

			ICustomizableModel cmodel = model as ICustomizableModel;
			ModelReference<ModelTemplate> templateRef = cmodel.FeatureStorage.OriginTemplate;
			if (templateRef == null)
			{
				return null;
			}

			ModelTemplate template = templateRef.Model;
			if (template != null)
			{
				return template.TechnicalName;
			}

			return null;
		}

		/// <summary>
		/// Guid.Empty passes a null template on; otherwise the repository object must be a
		/// ModelTemplate or the call throws NoTemplateProvided.
		/// </summary>
		public void SetTemplate(System.Guid aGuid)
		{
			if (aGuid == System.Guid.Empty)
			{
				SetTemplate((ModelTemplate)null);
				return;
			}

			ModelTemplate template = ModelRepository.Instance.GetModel(aGuid) as ModelTemplate;
			if (template == null)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_SetTemplate_NoTemplateProvided);
			}
			SetTemplate(template);
		}

		/// <summary>
		/// Null or empty passes a null template on; otherwise the name must match a template.
		/// </summary>
		public void SetTemplate(string aTechnicalName)
		{
			if (string.IsNullOrEmpty(aTechnicalName))
			{
				SetTemplate((ModelTemplate)null);
				return;
			}

			ModelTemplate template = ApiHelper.FindTemplateByTechName(aTechnicalName);
			if (template == null)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_SetTemplate_NoTemplateProvided);
			}
			SetTemplate(template);
		}

		/// <summary>
		/// Guid.Empty for models that are not BusinessModel.
		/// </summary>
		public System.Guid GetPartitionId()
		{
			BaseModel model = EnsureModel();
			BusinessModel businessModel = model as BusinessModel;
			if (businessModel == null)
			{
				return Guid.Empty;
			}

			return businessModel.ProjPartitionModel.Guid;
		}

		/// <summary>
		/// Unresolvable names give false instead of throwing, but a name that resolves is cached in
		/// mColumnInfos even when the model lacks it, taking up an index.
		/// </summary>
		public bool HasProperty(string aProperty)
		{
			BaseModel model = EnsureModel();
			FieldDescriptor field = FindColumn(aProperty, false);
			if (field == null)
			{
				return false;
			}

			return ModelTypeRegistry.HasProperty(model, field);
		}

		public PropertyDataType GetDataType(string aProperty)
		{
			FieldDescriptor descriptor = FindColumn(aProperty);
			return descriptor.DataType;
		}

		/// <summary>
		/// Resolving the name may add it to the column cache.
		/// </summary>
		public ObjectPropertyInfo GetPropertyInfo(string aProperty)
		{
			FieldDescriptor descriptor = FindColumn(aProperty);
			return new ObjectPropertyInfo(mModelTypeDescriptor, descriptor);
		}

		/// <summary>
		/// Default includes both base and customization fields.
		/// </summary>
		public List<string> GetAvailableProperties()
		{
			return GetAvailableProperties(PropertyFilter.Cmt | PropertyFilter.Db);
		}

		/// <summary>
		/// Base fields are added before customization fields, and customization fields only for
		/// customizable types.
		/// </summary>
		public List<string> GetAvailableProperties(PropertyFilter aPropFilter)
		{
			EnsureModel();
			List<string> resultProperties = new List<string>();
			if ((aPropFilter & PropertyFilter.Db) != 0)
			{
				ModelTypeRegistry.AddBaseFieldsForModel(mModelTypeDescriptor, resultProperties);
			}
			if ((aPropFilter & PropertyFilter.Cmt) != 0 && mModelTypeDescriptor.IsCustomizeable)
			{
				ICustomizableModel cmodel = EnsureModel() as ICustomizableModel;
				ModelTypeRegistry.AddCmtFieldsForModel(cmodel, resultProperties);
			}
			return resultProperties;
		}

		/// <summary>
		/// Each strip method resolves the column with throwing lookup, then defers to the matching
		/// private list helper.
		/// </summary>
		public void AddAttachmentToStrip(string aPropertyName, ObjectProxy aAttachment)
		{
			AddElementToList(FindColumn(aPropertyName, true), aAttachment);
		}

		public void RemoveAttachmentFromStrip(string aPropertyName, ObjectProxy aAttachment)
		{
			RemoveElementFromList(FindColumn(aPropertyName, true), aAttachment);
		}

		public void RemoveAttachmentFromStripAtIndex(string aPropertyName, int aIndex)
		{
			RemoveElementFromListAtIndex(FindColumn(aPropertyName, true), aIndex);
		}

		public void InsertAttachmentIntoStrip(string aPropertyName, ObjectProxy aAttachment, int aIndex)
		{
			InsertElementToList(FindColumn(aPropertyName, true), aAttachment, aIndex);
		}

		public void ClearStrip(string aPropertyName)
		{
			ClearList(FindColumn(aPropertyName, true));
		}

		public int FindIndex(String aPropertyName, ObjectProxy aAttachment)
		{
			return FindIndex(FindColumn(aPropertyName, true), aAttachment);
		}
		#region private
		
		/// <summary>
		/// Returns null rather than throwing when the model is unavailable.
		/// </summary>
		internal BaseModel GetModel()
		{
			return TryEnsureModel();
		}
		
		/// <summary>
		/// ElravoApiException is rethrown unchanged and any other exception is wrapped; the
		/// OrderManager flag is set only when the action succeeds, since either throw skips it.
		/// </summary>
		private static void DoWrapped(Action aAction)
		{
			try
			{
				aAction.Invoke();
			}
			catch (ElravoApiException)
			{
				// catch the ElravoAPIException so it does not get wrapped in ElravoApiException
				throw;
			}
			catch (Exception exception)
			{
				throw new ElravoApiException(ErrorCode.AbstractPackage_Common_UnknownException, exception);
			}

			// set OrderManager to be not at checkpoint so views are updated for our changes
			OrderManager.Instance.IsNotAtCheckPointOverride = true;
		}		

		/// <summary>
		/// A null field value throws NoListAvailable; custom reference strips are unwrapped to
		/// their dependency list, and any other value is cast directly.
		/// </summary>
		private ICustodianObservableList GetObjectReferenceList(FieldDescriptor aFieldDescriptor, BaseModel aModel)
		{
			object value = ModelTypeRegistry.GetModelValue(aModel, aFieldDescriptor);
			if (value == null)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_CannotAdd_NoListAvailable);
			}
			ReferenceStripTraitValueModelDependencyCollection modelDependencyWrapper = value as ReferenceStripTraitValueModelDependencyCollection;
			if (modelDependencyWrapper == null)
			{
				return (ICustodianObservableList) value;
			}
			return modelDependencyWrapper.ModelDependencies;
		}

		/// <summary>
		/// Appends by inserting at the current Count; InsertElementToList repeats the model and
		/// read-only checks.
		/// </summary>
		private void AddElementToList(FieldDescriptor aFieldDescriptor, ObjectProxy aModel)
		{
			BaseModel model = EnsureModel();
			if (IsReadOnly)
			{
				throw new ElravoApiException(ErrorCode.License_Not_Editable);
			}

			var objectList = GetObjectReferenceList(aFieldDescriptor, model);
			// actual add
			InsertElementToList(aFieldDescriptor, aModel, objectList.Count);
		}

		/// <summary>
		/// An element not found, a negative index, is silently ignored.
		/// </summary>
		private void RemoveElementFromList(FieldDescriptor aFieldDescriptor, ObjectProxy aModel)
		{
			// just do the checks, then let the index remover do the rest
			EnsureModel();
			if (IsReadOnly)
			{
				throw new ElravoApiException(ErrorCode.License_Not_Editable);
			}

			int index = FindIndex(aFieldDescriptor, aModel);
			if (index >= 0)
			{
				RemoveElementFromListAtIndex(aFieldDescriptor, index);
			}
		}

		/// <summary>
		/// Valid range is 0 to Count - 1; removal disposes the removed entry.
		/// </summary>
		private void RemoveElementFromListAtIndex(FieldDescriptor aFieldDescriptor, int aIndex)
		{
			BaseModel model = EnsureModel();
			if (IsReadOnly)
			{
				throw new ElravoApiException(ErrorCode.License_Not_Editable);
			}

			var objectList = GetObjectReferenceList(aFieldDescriptor, model);
			if ((aIndex < 0) || (aIndex >= objectList.Count))
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Common_InvalidColumnIndex);
			}
			DoWrapped(() => objectList.RemoveAtAndDispose(aIndex));
		}

		/// <summary>
		/// Valid range is 0 to Count inclusive, so with Count 3 an index of 3 appends; the target
		/// proxy must also resolve or EnsureModel throws.
		/// </summary>
		private void InsertElementToList(FieldDescriptor aFieldDescriptor, ObjectProxy aModel, int aIndex)
		{
			BaseModel model = EnsureModel();
			if (IsReadOnly)
			{
				throw new ElravoApiException(ErrorCode.License_Not_Editable);
			}
			BaseModel modelValue = aModel.EnsureModel();
			var objectList = GetObjectReferenceList(aFieldDescriptor, model);
			if ((aIndex < 0) || (aIndex > objectList.Count))
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Common_InvalidColumnIndex);
			}

			DoWrapped(() =>
			          	{
			          		object value = null;
			          		// The stored entry depends on the field's subtype: a new dependency
			          		// from this model to the target, the model itself, or a reference
			          		// built from the target Guid.
			          		switch (aFieldDescriptor.DataSubType)
			          		{
			          			case PropertyDataSubType.ModelDependency:
			          				value = ModelDependencyHelper.CreateGenericModelDependency((BusinessModel)model, (BusinessModel)modelValue);
			          				break;
			          			case PropertyDataSubType.Model:
			          				value = modelValue;
			          				break;
			          			case PropertyDataSubType.ModelReference:
			          				// Builds an instance of the list's element type through its
			          				// Guid constructor.
			          				Type constructedType = objectList.ElementType.DotNetType;
			          				Type[] constructorParams = new Type[] {typeof (Guid)};
			          				value = constructedType.FastCreateObject(constructorParams, new object[] {aModel.Id});
			          				break;
			          			default:
			          				throw new ElravoApiException(ErrorCode.ObjectProxy_GetDataType_UnknownDataType);
			          		}

			          		objectList.Insert(aIndex, value);
			          	});
		}

		/// <summary>
		/// Clearing disposes every entry.
		/// </summary>
		private void ClearList(FieldDescriptor aFieldDescriptor)
		{
			BaseModel model = EnsureModel();
			if (IsReadOnly)
			{
				throw new ElravoApiException(ErrorCode.License_Not_Editable);
			}

			var objectList = GetObjectReferenceList(aFieldDescriptor, model);
			DoWrapped(() => objectList.ClearAndDispose());
		}

		/// <summary>
		/// Matches by Guid in the form the subtype stores; RemoveElementFromList treats a negative
		/// result as absent.
		/// </summary>
		private int FindIndex(FieldDescriptor aFieldDescriptor, ObjectProxy aModel)
		{
			BaseModel model = EnsureModel();
			var objectList = GetObjectReferenceList(aFieldDescriptor, model);
			switch (aFieldDescriptor.DataSubType)
			{
				case PropertyDataSubType.ModelDependency:
					return objectList.FindIndexBase(o => ((ModelDependency) o).CurrentModel.Guid == aModel.Id);
				case PropertyDataSubType.Model:
					return objectList.FindIndexBase(o => ((BusinessModel) o).Id == aModel.Id);
				case PropertyDataSubType.ModelReference:
					return objectList.FindIndexBase(o => ((IModelReference) o).Guid == aModel.Id);
				default:
					throw new ElravoApiException(ErrorCode.ObjectProxy_GetDataType_UnknownDataType);
			}
		}

		/// <summary>
		/// Checks run in order: read-only, then an exact .NET type match between template and this
		/// object, then customizability; a null template skips the type check and is passed to
		/// SwitchModelTemplate.
		/// </summary>
		private void SetTemplate(ModelTemplate aTemplate)
		{
			ICustomizableModel model = EnsureModel() as ICustomizableModel;
			if (IsReadOnly)
			{
				throw new ElravoApiException(ErrorCode.License_Not_Editable);
			}

			if ((aTemplate != null) && (aTemplate.ModelType.DotNetType != mModelTypeDescriptor.DotNetType))
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_SetTemplate_IllegalTemplateProvided);
			}

			if (model == null)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_SetTemplate_CannotBeCustomized);
			}

			DoWrapped(() => TraitManager.Instance.SwitchModelTemplate(aTemplate, model));
		}

		private void SortPins(List<ObjectProxy> aPinList)
		{
			aPinList.Sort(PinSorter);
		}

		/// <summary>
		/// Non-Pin entries sort before pins, and pins sort by PinIndex; for PinIndex 2, a non-pin
		/// and PinIndex 0 the order becomes non-pin, 0, 2.
		/// </summary>
		private int PinSorter(ObjectProxy aObj1, ObjectProxy aObj2)
		{
			Pin p1 = aObj1.EnsureModel() as Pin;
			Pin p2 = aObj2.EnsureModel() as Pin;

			if ((p1 == null) && (p2 == null))
			{
				return 0;
			}

			if (p1 == null)
			{
				return -1;
			}

			if (p2 == null)
			{
				return 1;
			}

			return p1.PinIndex.CompareTo(p2.PinIndex);
		}

		/// <summary>
		/// The foreach casts each element to BaseModel, so any other element type throws
		/// InvalidCastException.
		/// </summary>
		private List<ObjectProxy> CollectionToProxyList(IList aList)
		{
			List<ObjectProxy> resultList = new List<ObjectProxy>();
			foreach (BaseModel model in aList)
			{
				resultList.Add(new ObjectProxy(model));
			}
			return resultList;
		}

		/// <summary>
		/// A null list yields an empty list; dependencies are wrapped by the Guid of their current
		/// model, references by their resolved model, and other items go to DebugUtils.Fail.
		/// </summary>
		private List<ObjectProxy> DependencyCollectionToProxyList(IList aList)
		{
			List<ObjectProxy> resultList = new List<ObjectProxy>();
			if (aList == null)
			{
				return resultList;
			}

			foreach (object item in aList)
			{
				ModelDependency dependency = item as ModelDependency;
				if (dependency != null)
				{
					resultList.Add(new ObjectProxy(dependency.CurrentModel.Guid));
					continue;
				}

				if (item is IModelReference)
				{
					BusinessModel model = (BusinessModel) ((IModelReference) item).BaseModel;
					resultList.Add(new ObjectProxy(model));
					continue;
				}

				if (item is BusinessModel)
				{
					BusinessModel model = item as BusinessModel;
					resultList.Add(new ObjectProxy(model));
					continue;
				}

				DebugUtils.Fail("Got an object of type '{0}', which was unexpected for a model list", item.GetType().Name);
			}

			return resultList;
		}

		/// <summary>
		/// Read-only is checked before the write, so a locked model raises License_Not_Editable
		/// instead of reaching ModelTypeRegistry.
		/// </summary>
		private void SetValue(FieldDescriptor aDescriptor, object aValue)
		{
			BaseModel model = EnsureModel();
			if (IsReadOnly)
			{
				throw new ElravoApiException(ErrorCode.License_Not_Editable);
			}

			DoWrapped(() => ModelTypeRegistry.SetModelValue(model, aDescriptor, aValue));
		}

		/// <summary>
		/// A null value becomes an empty list for reference lists and null otherwise; non-null
		/// values are converted by data type below.
		/// </summary>
		private object GetValue(FieldDescriptor aDescriptor)
		{
			BaseModel model = EnsureModel();

			// small test for empty columns
			object modelValue = ModelTypeRegistry.GetModelValue(model, aDescriptor);

			if (modelValue == null)
			{
				if (aDescriptor.DataType == PropertyDataType.ModelReferenceList)
				{
					return new List<ObjectProxy>();
				}
				return null;
			}

			switch (aDescriptor.DataType)
			{
				case PropertyDataType.MultilanguageText:
					// Localized through LocalizationHelper, or falls back to ToString when the
					// value is not multilanguage text.
					ElravoMultiLanguageText value = modelValue as ElravoMultiLanguageText;
					if (value == null)
					{
						return modelValue.ToString();
					}
					return LocalizationHelper.Instance.GetText(value);

				case PropertyDataType.Color:
					return (modelValue as ElravoColor).NativeColor;

				case PropertyDataType.Number:
					// Convert.ToInt32 rounds, so a stored 3.6 is returned as 4.
					return Convert.ToInt32(modelValue);

				case PropertyDataType.ModelReference:
					// A dependency yields its current model reference; an empty Guid gives null,
					// and a plain BaseModel is wrapped directly.
					IModelReference refModel;
					ModelDependency dependency = modelValue as ModelDependency;
					if (dependency != null)
					{
						refModel = dependency.CurrentModel;
					}
					else
					{
						refModel = modelValue as IModelReference;
					}

					if (refModel != null)
					{
						if (refModel.Guid == Guid.Empty)
						{
							return null;
						}
						return ApiHelper.WrapModel(refModel.Guid);
					}
					else
					{
						BaseModel bm = modelValue as BaseModel;
						if (bm != null)
						{
							return ApiHelper.WrapModel(bm);
						}
					}

					return null;

				case PropertyDataType.ModelReferenceList:
					// A custom property only yields entries when its value is the reference-strip
					// collection; anything else gives an empty list.
					if (aDescriptor.IsCustomProperty)
					{
						ReferenceStripTraitValueModelDependencyCollection collection = modelValue as ReferenceStripTraitValueModelDependencyCollection;
						if (collection != null)
						{
							return DependencyCollectionToProxyList(collection.ModelDependencies);
						}
						return new List<ObjectProxy>();
					}
					
					return DependencyCollectionToProxyList(modelValue as IList);

				default:
					return modelValue;
			}
		}

		/// <summary>
		/// Out-of-range indexes report InvalidColumnName, the same code as unknown names.
		/// </summary>
		private FieldDescriptor FindColumn(int aColumnIndex)
		{
			EnsureModel();
			FieldDescriptor descriptor;
			if (ResultSet != null)
			{
				// 'inside a query', common behavior with having pre-parsed column stuff
				if ((aColumnIndex < 0) || (aColumnIndex >= ResultSet.Columns.Count))
				{
					throw new ElravoApiException(ErrorCode.ObjectProxy_Common_InvalidColumnName);
				}
				descriptor = ResultSet.Columns[aColumnIndex];
			}
			else
			{
				if (mColumnInfos == null)
				{
					mColumnInfos = new ListDictionary<string, FieldDescriptor>();
				}

				if ((aColumnIndex < 0) || (aColumnIndex >= mColumnInfos.Count))
				{
					throw new ElravoApiException(ErrorCode.ObjectProxy_Common_InvalidColumnName);
				}

				descriptor = mColumnInfos[aColumnIndex];
			}

			return descriptor;
		}

		private FieldDescriptor FindColumn(string aColumnName)
		{
			return FindColumn(aColumnName, true);
		}

		/// <summary>
		/// A ParseException from either lookup path becomes a null descriptor, thrown as
		/// InvalidColumnName only when aThrow is set.
		/// </summary>
		private FieldDescriptor FindColumn(String aColumnName, bool aThrow)
		{
			EnsureModel();
			FieldDescriptor descriptor;
			try
			{
				if (ResultSet != null)
				{
					// 'inside a query', common behavior with having pre-parsed column stuff
					descriptor = ResultSet.GetOrCreateColumn(aColumnName);
				}
				else
				{
					if (mColumnInfos == null)
					{
						mColumnInfos = new ListDictionary<string, FieldDescriptor>();
					}
					if (!mColumnInfos.TryGetValue(aColumnName, out descriptor))
					{
						descriptor = ModelTypeRegistry.CreateFieldDescriptor(aColumnName);
						// Set before Add, so indexes are zero-based in order of first lookup.
						descriptor.Index = mColumnInfos.Count;
						mColumnInfos.Add(aColumnName, descriptor);
					}
				}
			}
			catch (ParseException)
			{
				descriptor = null;
			}

			if (descriptor == null && aThrow)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Common_InvalidColumnName);
			}
			return descriptor;
		}

		/// <summary>
		/// The cached model is reused only when it is a HierarchicalModel with IsSane true; any
		/// other model is looked up in the repository on every call, and a failed lookup leaves
		/// mModelRef unchanged.
		/// </summary>
		private BaseModel TryEnsureModel()
		{
			BaseModel model = null;

			if (mModelRef != null)
			{
				model = mModelRef.Target as BaseModel;
				if (model != null)
				{
					HierarchicalModel hierarchical = model as HierarchicalModel;
					if (hierarchical != null)
					{
						if (hierarchical.IsSane)
						{
							return model;
						}
					}
				}
			}

			// model reference not valid or not set, get the reference from the repository
			model = ModelRepository.Instance.GetModel(this.Id);
			if (model != null)
			{
				mModelRef = new WeakReference(model);
			}
			return model;
		}

		/// <summary>
		/// Throws ModelIsNotAvailable, naming the Guid, when the object cannot be resolved.
		/// </summary>
		private BaseModel EnsureModel()
		{
			BaseModel model = TryEnsureModel();
			if (model == null)
			{
				throw new ElravoApiException(ErrorCode.ObjectProxy_Common_ModelIsNotAvailable, string.Format("Object with Guid '{0}' is not (longer) available", Id));
			}
			return model;
		}

		/// <summary>
		/// Only affects the flag; the lock check in IsReadOnly still applies when false.
		/// </summary>
		internal void SetReadOnly(bool aIsReadOnly)
		{
			mReadOnly = aIsReadOnly;
		}

		#endregion
	}
}
