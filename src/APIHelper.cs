using System;
using System.Collections.Generic;
using Elravo.Api.Filters;
using Elravo.Api.Parsing;
using Elravo.Models.General.ModelCustomization;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Utils;
using Elravo.Utils.StaticUtils;
using Elravo.Wpf.Framework.Commands;

namespace Elravo.Api
{
    public static class ApiHelper
    {
        
        /// <summary>
        /// Runs a script API action, marks the order manager as not at a checkpoint on success, and
        /// turns any non-API exception into InternalProblem.
        /// </summary>
        public static void DoWrapped(Action aAction)
        {
            try
            {
                aAction();
                // Set only after the action returns; a throwing action leaves the flag untouched.
                Elravo.Wpf.Framework.Commands.OrderManager.Instance.IsNotAtCheckPointOverride = true;
            }
            catch (ElravoApiException)
            {
                // Rethrown unchanged so the caller keeps the stack and position data.
                throw; //They have helpfull position infos in it
            }
            catch (Exception ex)
            {
                throw new ElravoApiException(ErrorCode.InternalProblem, ex);
            }
        }

        /// <summary>
        /// Same as DoWrapped(Action), but returns the action's result.
        /// </summary>
        public static T DoWrapped<T>(Func<T> aAction)
        {
            try
            {
                var result = aAction();
                Elravo.Wpf.Framework.Commands.OrderManager.Instance.IsNotAtCheckPointOverride = true;
                return result;
            }
            catch (ElravoApiException)
            {
                throw; //They have helpfull position infos in it
            }
            catch (Exception ex)
            {
                throw new ElravoApiException(ErrorCode.InternalProblem, ex);
            }
        }


        public static BaseModel UnwrapModel(ObjectProxy aModel)
        {
            return aModel.GetModel();
        }

        public static ObjectProxy WrapModel(BaseModel aModel)
        {
			return WrapModel(aModel, false);
        }

		/// <summary>
		/// A null model is allowed and yields a proxy around null; a non-null model must have a
		/// registered type descriptor.
		/// </summary>
		public static ObjectProxy WrapModel(BaseModel aModel, bool aReadOnly)
		{
			if (aModel != null && ModelTypeRegistry.GetDescriptor(aModel.GetType()) == null)
			{
                throw new ElravoApiException(ErrorCode.ObjectProxyInvalid);
			}

			var rslt = new ObjectProxy(aModel);
            rslt.SetReadOnly(aReadOnly);
            return rslt;
		}

	    /// <summary>
	    /// The guid overload defaults to read-only, unlike WrapModel(BaseModel), which defaults to
	    /// writable.
	    /// </summary>
	    public static ObjectProxy WrapModel(Guid aModelId)
		{
			return WrapModel(aModelId, true);
		}
		public static ObjectProxy WrapModel(Guid aModelId, bool aReadOnly)
		{
			var rslt = new ObjectProxy(aModelId);
			rslt.SetReadOnly(aReadOnly);
			return rslt;
		}

        /// <summary>
        /// Returns the number of matches: 1 sets aGuid, 0 means nothing found, and above 1 means
        /// duplicate names (aGuid stays Empty).
        /// </summary>
        public static int ResolveObjectTechName(string aTechName, out Guid aGuid)
        {
            aGuid = Guid.Empty;

            var lookupRslt = ModelRepository.Instance.GetModelIdsBySystemName(aTechName);
            // A null result means no system name matched at all; an empty list would return 0 here
            // without trying the hash form.
            if (lookupRslt != null)
            { //If 1: all is fine; we got the object
                if (lookupRslt.Count == 1)
                {
                    aGuid = lookupRslt[0];
                    return 1;
                }
                return lookupRslt.Count;//found duplicates
            }

            // Fallback form is a 3-char prefix, an underscore, then 8 hex digits, e.g.
            // "ABC_1A2B3C4D" (12 chars).
            if(aTechName.Length != 12 || aTechName[3] != '_')
            {
                return 0;
            }//there is nothing we can do; it is not a Elravo-GUID in form of technical name

            var prefix = aTechName.Substring(0, 3);

            //****** Look if Elravo GUID hash matches
            uint guidHash=0;

            // The 8 hex chars must parse as a uint; the parsed value itself is unused, since
            // matching compares the rebuilt tech name strings.
            if( ! uint.TryParse(aTechName.Substring(4), System.Globalization.NumberStyles.HexNumber, null, out guidHash))
            {
                return 0;
            }//can't parse

            var potentialTypes = ModelTypeRegistry.FindTypeForPrefix(prefix);
            if(potentialTypes == null)
            {
                return 0;
            }//can't parse

            // Every model of each candidate type is scanned, so this fallback costs time linear in
            // model count.
            foreach(var type in potentialTypes)
            {
                var models = ModelRepository.Instance.GetModels<BaseModel>(type);

                foreach(var model in models)
                {
                    if (prefix.BuildTechName(model.Id) == aTechName)
                    {
                        aGuid = model.Id;
                        return 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Unknown operator kinds map to the enum's default value instead of throwing.
        /// </summary>
        public static CommonFilterRelation MapOperatorToFilterRelation(OperatorToken aOptToken)
        {
            switch (aOptToken.Kind)
            {
                case OperatorToken.OperatorKind.Eq:
                    return CommonFilterRelation.Equal;
                    
                case OperatorToken.OperatorKind.Neq:
                    return CommonFilterRelation.NotEqual;
                case OperatorToken.OperatorKind.Gt:
                    return CommonFilterRelation.Greater;
                case OperatorToken.OperatorKind.Gte:
                    return CommonFilterRelation.GreaterOrEqual;
                case OperatorToken.OperatorKind.Lt:
                    return CommonFilterRelation.Less;
                case OperatorToken.OperatorKind.Lte:
                    return CommonFilterRelation.LessOrEqual;

                default:
                    return default(CommonFilterRelation);
            }
        }
    
        /// <summary>
        /// Checks at startup that every SystemFolderNames entry except NONE resolves to a folder
        /// guid, and fails hard otherwise.
        /// </summary>
        public static void ImplementationValidator()
        {
            var enumNames = Enum.GetNames(typeof(SystemFolderNames));
            foreach (var name in enumNames)
            {
                if (name != SystemFolderNames.NONE.ToString())
                {
                    var guid = ModelTypeRegistry.GetSystemFolderGuid(name);
                    if (guid == Guid.Empty)
                    {
                        var msg = String.Format("SystemFolder name '{0}' can't be resolved", name);
                        DebugUtils.Fail(msg);
                        throw new ElravoApiException(ErrorCode.InternalProblem, msg);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a model by its id.
        /// </summary>
        /// <param name="aGuid"></param>
        /// <returns></returns>
        public static ObjectProxy GetObjectById(Guid aGuid)
        {
            // Guid.Empty is treated as "no object" and returns null without a repository lookup.
            if (aGuid == Guid.Empty)
            {
                return null;
            }

            var model = ModelRepository.Instance.GetModel(aGuid);
            if (model != null)
            {
                return WrapModel(model, false);
            }
            return null;
        }

        /// <summary>
        /// Keyed by technical name; built lazily on first lookup and shared by all threads under
        /// its own lock.
        /// </summary>
        private static readonly Dictionary<string, ModelTemplate> sTemplateCache = new Dictionary<string, ModelTemplate>();

        public static void ClearTemplateCache()
        {
            // no need for locking here
            // because at the time we call this right-now the UI should surely be idle
            sTemplateCache.Clear();
        }

        public static ModelTemplate FindTemplateByTechName(string aTechnicalName)
        {
            // make this method thread safe
            // with respect to:
            // a) workspace switches (AND editor modifications since we have no bgworker modifications)
            // b) multiple conncurrent get template requests
            lock (sTemplateCache)
            {
                // An empty cache means not built yet, so a project without templates rescans on
                // every call.
                if (sTemplateCache.Count == 0)
                {
                    // cache needs to be build
                    // ATTENTION: We do not need to listen for Workspace unloaded events
                    //            Because the query layer is supposed to be fixed before connecting
                    //            And while the app is running it can't load another project
                    foreach (var currTemplate in ModelRepository.Instance.GetModels<ModelTemplate>())
                    {
                        // Add throws on duplicate technical names, which would abort the cache
                        // build.
                        sTemplateCache.Add(currTemplate.TechnicalName, currTemplate);
                    }
                }

                ModelTemplate template;
                return sTemplateCache.TryGetValue(aTechnicalName, out template) ? template : null;
            }
        }
    }
}
