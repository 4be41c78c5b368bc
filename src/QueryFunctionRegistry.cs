/*
 * Maps query function names and property data types to the handlers that build search filters. The
 * static constructor, which runs once, registers a fixed set of handlers; named handlers are found
 * by GetFunctionHandler, and handlers implementing IDefaultRelopFunction are found by
 * GetDefaultHandlerForDataType for plain comparisons such as field = value.
 */
using System;
using System.Collections.Generic;
using Elravo.Api.Parsing.Functions;

namespace Elravo.Api
{
    public static class QueryFunctionRegistry
    {
        #region Fields

        private static readonly Dictionary<String, QueryFunction> sKnownFunctions;

        private static readonly Dictionary<PropertyDataType, IDefaultRelopFunction> sDefaultDataTypeHandler;

        #endregion

        #region Initialization

        static QueryFunctionRegistry()
        {
            sKnownFunctions = new Dictionary<string, QueryFunction>();
            sDefaultDataTypeHandler = new Dictionary<PropertyDataType, IDefaultRelopFunction>();

            RegisterFunction(new RelopCompareTextFunc());
            RegisterFunction(new RelopCompareBooleanFunc());
            RegisterFunction(new RelopCompareColorFunc());
            RegisterFunction(new RelopCompareSlotFunc());
            RegisterFunction(new RelopCompareEnumFunc());
            RegisterFunction(new RelopCompareNumberFunc());
            RegisterFunction(new RelopCompareDateTimeFunc());
            RegisterFunction(new CompareFunc());
            RegisterFunction(new ObjectTypeFunc());
            RegisterFunction(new ClaimedByFunc());
            RegisterFunction(new TemplateFunc());
            RegisterFunction(new FeatureFunc());
        }

        #endregion

        public static void RegisterFunction(QueryFunction aFunctionHandler)
        {
            // Handlers with a null or empty name, such as the relop handlers, skip the name table;
            // a repeated name makes Dictionary.Add throw ArgumentException.
            if (!String.IsNullOrEmpty(aFunctionHandler.FunctionName))
            {
                sKnownFunctions.Add(aFunctionHandler.FunctionName, aFunctionHandler);
            }
            var defaultHander = aFunctionHandler as IDefaultRelopFunction;
            if (defaultHander == null)
            {
                return;
            }
            foreach (var dataType in defaultHander.DefaultDataTypes)
            {
                // Indexer assignment lets a later registration replace an earlier handler for the
                // same data type, so registration order decides which one is used.
                sDefaultDataTypeHandler[dataType] = defaultHander;
            }
        }

        public static QueryFunction GetFunctionHandler(String aMethodName)
        {
            QueryFunction result;
            // Lookup uses the default string comparer, so names are case-sensitive; an unknown
            // name returns null, and a null name makes TryGetValue throw ArgumentNullException.
            if (sKnownFunctions.TryGetValue(aMethodName, out result))
            {
                return result;
            }
            return null;
        }

        public static IDefaultRelopFunction GetDefaultHandlerForDataType(PropertyDataType aDataType)
        {
            IDefaultRelopFunction result;
            // Null when no default handler was registered for the data type.
            if (sDefaultDataTypeHandler.TryGetValue(aDataType, out result))
            {
                return result;
            }
            return null;
        }
    }
}
