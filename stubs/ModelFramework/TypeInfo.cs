// Stand-in for the editor's object model: describes a .NET type (the element type of a model list, a template's model type).
using System;

namespace Elravo.ModelFramework
{
	public class TypeInfo
	{
		public TypeInfo(Type aDotNetType)
		{
			DotNetType = aDotNetType;
		}

		public Type DotNetType { get; private set; }
	}
}
