/*
 * Turns the arguments of ClaimedBy into a ClaimedByFilter. The first argument is a custom
 * relation. AnyOf and NoneOf need a non-empty list of user names given as literal strings or user
 * guids given as references. The other relations must close the list right away and return early.
 * The filter's Name records the relation and the count of names and guids.
 */
using Elravo.Api.Filters;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing.Functions
{
    public class ClaimedByFunc : QueryFunction
    {
        public ClaimedByFunc()
        {
            FunctionName = "ClaimedBy";
            AllowedPropertyTypes = null;
        }

        public override Elravo.ModelFramework.Search.FilterBase CreateSearchFilter(FieldDescriptor aField, TokenList aTokens)
        {
            // Example query 1:  ClaimedBy(Anyone)
            // Example query 2:  ClaimedBy(Me)
            // Example query 3:  ClaimedBy(Noone)
            // Example query 4:  ClaimedBy(AnyOf, 'userName', 'otherUser', 06572de4-5cfe-4f68-9fb3-6fdf091d2f89, ...)
            // Example query 5:  ClaimedBy(NoneOf, 'userName', 'otherUser', 06572de4-5cfe-4f68-9fb3-6fdf091d2f89, ...)
            ClaimedByFilter.CheckType cType;
            var isEndOfList = false;
            // Index 0 holds the relation. The return value is the position after it, and
            // isEndOfList tells whether the argument list closes there.
            var nextPos = ParsingHelper.ParseCustomRelation(aTokens, 0, out cType, out isEndOfList);
            var filter = new ClaimedByFilter { Relation = cType };

            if (cType == ClaimedByFilter.CheckType.AnyOf || cType == ClaimedByFilter.CheckType.NoneOf)
            {
                if (isEndOfList)
                {
                    // The token at nextPos is passed only to position the error message.
                    throw new ParseException (aTokens.GetToken(nextPos), "Expecting user names or user guids but parameter list is empty.");
                }
            }
            else
            { // Check if we have a list for the non params version of the operator
                if (!isEndOfList)
                {
                    var extraTkn = aTokens.GetToken(nextPos);
                    throw new ParseException(extraTkn, "The 'Me', 'AnyOne' & 'NoOne' operator do not expect additional parameters but '{0}' was found.", extraTkn.Value);
                }
                filter.Name = string.Format("ClaimedBy( {0} )", filter.Relation);
                return filter;
            }

            // Each argument lands in LockerNames or LockerGuids. For example, ClaimedBy(AnyOf,
            // 'userA', <guid>) yields one name and one guid. Any non-guid reference or any other
            // token kind throws ParseException.
            do
            {
                var tkn = aTokens.GetToken(nextPos);
                var lsTkn = tkn as LiteralStringToken;
                if (lsTkn != null)
                {
                    filter.LockerNames.Add(lsTkn.LiteralText);
                }
                else
                {
                    var refTkn = tkn as ReferenceToken;
                    if (refTkn != null)
                    {
                        if (refTkn.Kind == ReferenceKind.Guid)
                        {
                            filter.LockerGuids.Add(refTkn.Guid);
                        }
                        else
                        {
                            throw new ParseException (refTkn, "Expecting a user guid but found '{0}'", refTkn.Value);
                        }
                    }
                    else
                    {
                        throw new ParseException (tkn, "Expecting either a user name or a user guid but found '{0}'", tkn.Value);
                    }
                }
                // Steps past the consumed argument, so the helper sees either a separator or the
                // end of the list.
                nextPos++;

            } while (!ParsingHelper.ParseSeparatorOrEndOfList(aTokens, ref nextPos));

            filter.Name = string.Format("ClaimedBy( {0}, [{1} locker names, {2} locker guids] )", filter.Relation, filter.LockerNames.Count, filter.LockerGuids.Count);
            return filter;
        }
    }
}
