// Stand-in for the editor's utility library: property accessors and constructor calls by reflection.
using System;
using System.Reflection;

namespace Elravo.Utils.StaticUtils
{
    public static class ReflectUtils
    {
        public delegate object ValueGetter(object aModel);
        public delegate void ValueSetter(object aModel, object aValue);

        public static ValueGetter GetGetterDelegate(PropertyInfo aPropertyInfo)
        {
            return aModel => aPropertyInfo.GetValue(aModel, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>
        /// Null when the property has no public setter.
        /// </summary>
        public static ValueSetter GetSetterDelegate(PropertyInfo aPropertyInfo)
        {
            MethodInfo lSetter = aPropertyInfo.GetSetMethod();
            if (lSetter == null)
            {
                return null;
            }

            return (aModel, aValue) => lSetter.Invoke(aModel, BindingFlags.DoNotWrapExceptions, null, new[] { aValue }, null);
        }

        /// <summary>
        /// Calls the public constructor that takes exactly these parameter types.
        /// </summary>
        public static object FastCreateObject(this Type aType, Type[] aParamTypes, object[] aArgs)
        {
            return aType.GetConstructor(aParamTypes).Invoke(BindingFlags.DoNotWrapExceptions, null, aArgs, null);
        }
    }
}
