using System.Collections.Generic;

namespace Elravo.Api.Parsing
{
    /// <summary>
    /// A run of tokens that always ends with the tokenizer's end-of-stream token, so reading past
    /// the end gives that terminator.
    /// </summary>
    public class TokenList
    {
        protected readonly List<Token> mTokens = new List<Token>();

        public List<Token> Tokens { get { return mTokens; } }

        public TokenList()
        {
        }

        /// <summary>
        /// Takes the tokens from aStart to aEnd inclusive, then the tokenizer's last token.
        /// </summary>
        public TokenList(Tokenizer aTokenizer, int aStart, int aEnd)
        {
            for (int i = aStart; i <= aEnd; i++)
            {
                mTokens.Add(aTokenizer.Tokens[i]);
            }
            mTokens.Add(aTokenizer.Tokens[aTokenizer.Tokens.Count - 1]);
        }

        public Token GetToken(int aIndex)
        {
            return aIndex < mTokens.Count ? mTokens[aIndex] : mTokens[mTokens.Count - 1];
        }
    }
}
