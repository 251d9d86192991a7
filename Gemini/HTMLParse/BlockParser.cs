/*
 * Holds parsed block data and pulls out the plain text in front of the first '<' in a string.
 * ParserBlockObjct carries the indent, text and tag type of one parsed block.
 */
using System.Text;
using UnityEngine;


namespace Gemini.HTMLParse
{
    public class ParserBlockObjct
    {
        public int Indent { get; set; }
        public string StringValue { get; set; }
        public GeminiHTMLTagType GeminiTagType { get; set; }
    }

    public class ParserBlockStart
    {
        StringBuilder _textBuilder;

        public string TextValues
        {
            get
            {
                return _textBuilder.ToString().Replace("<","");
            }
        }

        public ParserBlockStart()
        {
            _textBuilder = new StringBuilder();
        }

        /// <summary>
        /// Input with no '&lt;' leaves the text empty, and "ab&lt;br&gt;" gives "ab". The builder
        /// is cleared on every call and the same instance is returned.
        /// </summary>
        public ParserBlockStart ParseBlock(string targetValues)
        {
            _textBuilder.Clear();
            int tagStart = targetValues.IndexOf("<");
            if (tagStart >= 0)
            {
                _textBuilder.Append(targetValues.Substring(0,tagStart));
            }

            return this;
        }
    }
}
