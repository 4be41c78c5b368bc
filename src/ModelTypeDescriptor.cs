/*
 * Builds from a model's .NET type, by reflection, the name and capability flags the API reports.
 * It checks interfaces and base classes with IsAssignableFrom and looks up the TechnicalName,
 * PreviewImageAsset and DisplayName properties. It then gathers every public instance property
 * that carries ApiExposedPropertyAttribute, inherited attributes included, into Properties keyed
 * by property name. Each property is wrapped in a ModelPropertyInfo that receives this descriptor.
 * The private constructor sets only the name and an empty property list, which is all the
 * invalid-reference descriptor has.
 */
using System;
using System.Reflection;
using Elravo.Models.Assets;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;
using Elravo.Utils.Data;

namespace Elravo.Api
{
    /// <summary>
    /// Describes one model type for the API: its type name, what the type can do (taken from its
    /// base classes, interfaces and properties) and its exposed properties.
    /// </summary>
    public class ModelTypeDescriptor
    {
        /// <summary>
        /// This name matches an ObjectType member, so ObjectType parses for the invalid-reference
        /// descriptor too.
        /// </summary>
        private const string cInvalidModelReferenceTypeName = "ModelReferenceModel";

        public Type DotNetType { get; private set; }
        public string TypeName { get; private set; }
        /// <summary>
        /// Takes the first three characters of TypeName, so Entity gives "Ent" and Asset, named
        /// Image, gives "Ima". It needs a name of at least three characters.
        /// </summary>
        public string TechnicalNamePrefix { get { return TypeName.Substring(0, 3); } }
        /// <summary>
        /// Parses TypeName on each access. A type whose name has no ObjectType member throws
        /// ArgumentException here.
        /// </summary>
        public ObjectType ObjectType { get { return (ObjectType)Enum.Parse(typeof(ObjectType), TypeName); } }
        public ListDictionary<string, ModelPropertyInfo> Properties { get; private set; }

        public bool IsCustomizeable { get; private set; }
        public bool IsConnectable { get; private set; }
        public bool CanHaveAttachments { get; private set; }
        public bool CanHaveChildren { get; private set; }
        public bool HasTechnicalName { get; private set; }
        public bool HasPreviewImage { get; private set; }
        public bool HasDisplayName { get; private set; }
        public bool IsDisplayNameCalculated { get; private set; }
        public bool IsSystemFolder { get; private set; }
        public bool IsUserFolder { get; private set; }
        public bool IsFolder { get { return IsSystemFolder || IsUserFolder; } }

        private ModelTypeDescriptor(string aTypeName)
        {
            TypeName = aTypeName;
            Properties = new ListDictionary<string, ModelPropertyInfo>();
        }

        /// <summary>
        /// Only Asset is renamed, to Image. Every other type keeps its own class name, and
        /// TechnicalNamePrefix and ObjectType follow this name.
        /// </summary>
        public ModelTypeDescriptor(Type aModelType)
            : this(aModelType == typeof(Asset) ? ObjectType.Image.ToString() : aModelType.Name)
        {
            DotNetType = aModelType;
            IsCustomizeable = typeof(ICustomizableModel).IsAssignableFrom(aModelType);
            IsConnectable = typeof(ConnectableModel).IsAssignableFrom(aModelType);
            CanHaveAttachments = typeof(IAttachmentsHolder).IsAssignableFrom(aModelType);
            CanHaveChildren = typeof(HierarchicalModel).IsAssignableFrom(aModelType);
            IsSystemFolder = typeof(SystemFolder).IsAssignableFrom(aModelType);
            IsUserFolder = typeof(UserFolder).IsAssignableFrom(aModelType);
            // GetProperty by name also finds inherited public properties. It throws
            // AmbiguousMatchException if the type has two properties of that name, such as one
            // hiding another.
            HasTechnicalName = aModelType.GetProperty("TechnicalName") != null;
            HasPreviewImage = aModelType.GetProperty("PreviewImageAsset") != null;
            PropertyInfo displayName = aModelType.GetProperty("DisplayName");
            HasDisplayName = displayName != null;
            // Inherited attributes count, so a DisplayName override still reads as calculated when
            // the base property is marked.
            IsDisplayNameCalculated = HasDisplayName && displayName.IsDefined(typeof(CalculatedModelPropertyAttribute), true);

            // The flags above must be set first: a property's read-only state depends on them.
            foreach (PropertyInfo propertyInfo in aModelType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attribute = (ApiExposedPropertyAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(ApiExposedPropertyAttribute), true);
                if (attribute != null)
                {
                    Properties.Add(propertyInfo.Name, new ModelPropertyInfo(this, propertyInfo, attribute));
                }
            }
        }

        /// <summary>
        /// The descriptor of a reference whose model is missing: no .NET type, no properties.
        /// </summary>
        public static ModelTypeDescriptor CreateInvalidModelReferenceDescriptor()
        {
            return new ModelTypeDescriptor(cInvalidModelReferenceTypeName);
        }
    }
}
