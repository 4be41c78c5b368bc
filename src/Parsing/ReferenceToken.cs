/*
 * Holds a reference token in one of two forms: a Guid or a technical name. Each constructor sets
 * Kind to say which form is filled. The other property keeps its default, Guid.Empty or null, so
 * readers must check Kind first.
 */
using System;
using Elravo.Utils.Data;

namespace Elravo.Api.Parsing
{
    /// <summary>
    /// A reference to an object, by {guid} or by $TechName.
    /// </summary>
    public class ReferenceToken : Token
    {
        public ReferenceKind Kind { get; set; }
        public Guid Guid { get; set; }
        public string TechName { get; set; }

        public ReferenceToken(Tokenizer aTokenizer, IPositionedItem aPosition, Guid aGuid)
            : base(aTokenizer, aPosition)
        {
            Category = TokenCategory.Reference;
            Kind = ReferenceKind.Guid;
            Guid = aGuid;
        }

        public ReferenceToken(Tokenizer aTokenizer, IPositionedItem aPosition, string aTechName)
            : base(aTokenizer, aPosition)
        {
            Category = TokenCategory.Reference;
            Kind = ReferenceKind.TechName;
            TechName = aTechName;
        }
    }
}
