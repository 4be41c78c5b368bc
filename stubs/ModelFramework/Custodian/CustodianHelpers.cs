// Stand-in for the editor's custodian helpers: checks technical names.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elravo.ModelFramework.Custodian
{
	public static class CustodianHelpers
	{
		/// <summary>
		/// aName must be an identifier: letters, digits and underscores, not starting with a digit;
		/// else an ArgumentException is thrown. With aMakeUnique a number is appended (Name1, Name2,
		/// ...) until no model but aModel has the name.
		/// </summary>
		public static string EnsureValidTechnicalIdentifier(string aName, bool aMakeUnique, BaseModel aModel)
		{
			if (string.IsNullOrEmpty(aName) || char.IsDigit(aName[0]) || !aName.All(aChar => char.IsLetterOrDigit(aChar) || aChar == '_'))
				throw new ArgumentException(string.Format("'{0}' is no valid technical name", aName), "aName");

			if (!aMakeUnique)
				return aName;

			string candidate = aName;
			for (int number = 1; IsTakenByOther(candidate, aModel); number++)
				candidate = aName + number;
			return candidate;
		}

		private static bool IsTakenByOther(string aName, BaseModel aModel)
		{
			List<Guid> ids = ModelRepository.Instance.GetModelIdsBySystemName(aName);
			return ids != null && ids.Any(aId => aModel == null || aId != aModel.Id);
		}
	}
}
