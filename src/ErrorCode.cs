/*
 * Lists the codes an ElravoApiException can carry. The exception's default message is a member's
 * name, so renaming a member changes the text a script sees. Members are numbered implicitly from
 * 0 in declaration order, with InternalProblem as 0, so inserting or reordering members shifts the
 * numeric value of every member after that point.
 */
namespace Elravo.Api
{
    /// <summary>
    /// The reason an ElravoApiException gives.
    /// </summary>
    public enum ErrorCode
    {
        InternalProblem,
        AbstractPackage_Common_UnknownException,
        NotSupported,
        NoProjectLoaded,
        SystemFoldersMissingInCurrentProject,
        PropertyNotFound,
        UnknownModelProperty,
        CalculatedModelProperty,
        ReadonlyModelProperty,
        InvalidValue,
        InvalidValueForTechnicalName,
        InvalidValueForDisplayName,
        ModelAggregateNotSettable,
        ModelNotCustomizable,
        NoTemplateAssigned,
        SettingPropertyForInvalidTemplate,
        SettingPropertyForInvalidType,
        ObjectListNotSupported,
        License_Not_Editable,
        ObjectProxyInvalid,
        ObjectProxy_CannotAdd_NoListAvailable,
        ObjectProxy_Common_InvalidColumnIndex,
        ObjectProxy_Common_InvalidColumnName,
        ObjectProxy_Common_ModelIsNotAvailable,
        ObjectProxy_GetChildren_ModelCannotHaveChildren,
        ObjectProxy_GetDataType_UnknownDataType,
        ObjectProxy_Model_HasNoSuchProperty,
        ObjectProxy_SetPreviewImage_MustBeImage,
        ObjectProxy_SetTemplate_CannotBeCustomized,
        ObjectProxy_SetTemplate_IllegalTemplateProvided,
        ObjectProxy_SetTemplate_NoTemplateProvided
    }
}
