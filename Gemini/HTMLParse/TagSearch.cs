/*
 * Classifies the start of a string as one of a fixed set of markup tags and extracts that tag's
 * text. SearchTag tests each table key as a prefix of the input and takes the first hit as the tag
 * type. ParseTag then copies the matching text into the builder, and the indent step is set from
 * the type. StringValue, GeminiTagType and IndentValue are overwritten by every call, so read them
 * before searching again.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

namespace Gemini.HTMLParse
{
    public enum GeminiHTMLTagType
    {
        Br,
        Text,
        Hr,
        SpanStart,
        SpanEnd,
        DivStart,
        DivEnd,
        Bold,
        ItemStart,
        ItemEnd,
        Unit,
        Item,

        Max,
    }

    public class ParserTagSearch
    {
        StringBuilder _stringBuilder;
        GeminiHTMLTagType _geminiTagType;
        int _indentValue;
        bool isInitialized = false;

        /// <summary>
        /// Keys are compared case-sensitively, so a lower-case "&lt;hr&gt;" matches no key and
        /// comes out as Text.
        /// </summary>
        Dictionary<string, GeminiHTMLTagType> _tagTable;
        List<GeminiHTMLTagType> _plusList;
        List<GeminiHTMLTagType> _minusList;
        List<GeminiHTMLTagType> _zeroList;

        /// <summary>
        /// Each pattern finds its first occurrence and takes the shortest match up to the first
        /// '&gt;', so "&lt;div a=1&gt;x&lt;div&gt;" yields "&lt;div a=1&gt;".
        /// </summary>
        Regex _hrRegex;
        Regex _spanStartRegex;
        Regex _divStartRegex;
        Regex _boldShortMatchRegex;
        Regex _unitRegex;
        Regex _itemRegex;

        public string StringValue { get { return _stringBuilder.ToString(); } }
        public GeminiHTMLTagType GeminiTagType { get { return _geminiTagType; } }
        public int IndentValue { get { return _indentValue; } }

        public ParserTagSearch()
        {
            if (isInitialized)
            {
                return;
            }

            isInitialized = true;
            _stringBuilder = new StringBuilder();
            InitializedRegex();
            InitializedTable();
        }

        void InitializedRegex()
        {
            _hrRegex = new Regex("<HR.*?>");
            _spanStartRegex = new Regex("<span.*?>");
            _divStartRegex = new Regex("<div.*?>");
            _boldShortMatchRegex = new Regex("<b>.*?</b>");
            _unitRegex = new Regex("<@unit=.*?>");
            // This pattern has no closing bracket: for "<@i12=sword>" it captures only "<@i12=",
            // without the value after the equals sign.
            _itemRegex = new Regex("<@i[0-9]+?=");
        }

        void InitializedTable()
        {
            _tagTable = new Dictionary<string, GeminiHTMLTagType>()
            {
                {"<br>",            GeminiHTMLTagType.Br},
                {"<HR",             GeminiHTMLTagType.Hr},
                {"<span",           GeminiHTMLTagType.SpanStart},
                {"</span>",         GeminiHTMLTagType.SpanEnd},
                {"<div",            GeminiHTMLTagType.DivStart},
                {"</div>",          GeminiHTMLTagType.DivEnd},
                {"<b>",             GeminiHTMLTagType.Bold},
                {"<@unit=",         GeminiHTMLTagType.Unit},
                {"<@i",             GeminiHTMLTagType.Item}
            };

            _plusList = new List<GeminiHTMLTagType>()
            {
                GeminiHTMLTagType.SpanStart,
                GeminiHTMLTagType.DivStart,
            };

            _minusList = new List<GeminiHTMLTagType>()
            {
                GeminiHTMLTagType.SpanEnd,
                GeminiHTMLTagType.DivEnd,
            };

            _zeroList = new List<GeminiHTMLTagType>()
            {
                GeminiHTMLTagType.Text,
                GeminiHTMLTagType.Br,
                GeminiHTMLTagType.Hr,
                GeminiHTMLTagType.Bold,
                GeminiHTMLTagType.Unit,
                GeminiHTMLTagType.Item,
            };
        }

        /// <summary>
        /// With "&lt;div class=a&gt;hi" you get DivStart, StringValue "&lt;div class=a&gt;" and
        /// IndentValue 1. Plain "hi" matches no key, so it stays Text with an empty StringValue and
        /// IndentValue 0.
        /// </summary>
        public ParserTagSearch SearchTag(string values)
        {
            _stringBuilder.Clear();
            _geminiTagType = GeminiHTMLTagType.Text;
            foreach (var keyValues in _tagTable.Keys)
            {
                // The key must begin the input, so a tag that appears later in the string is
                // ignored. The loop stops at the first key that fits.
                if (values.Contains(keyValues) &&
                        values.IndexOf(keyValues) == 0)
                {
                    _geminiTagType = _tagTable[keyValues];
                    ParseTag(values,keyValues);

                    break;
                }
            }
            
            SwitchIndentValue();

            return this;
        }

        private void ParseTag(string str,string key)
        {
            switch(_geminiTagType)
            {
                case GeminiHTMLTagType.Hr:
                    _stringBuilder.Append(_hrRegex.Match(str));
                    break;

                case GeminiHTMLTagType.SpanStart:
                    _stringBuilder.Append(_spanStartRegex.Match(str));
                    break;

                case GeminiHTMLTagType.DivStart:
                    _stringBuilder.Append(_divStartRegex.Match(str));
                    break;

                // The closing tag must be in the same input: "<b>x</b>y" appends "<b>x</b>", and
                // without "</b>" the failed match appends an empty string.
                case GeminiHTMLTagType.Bold:
                    _stringBuilder.Append(_boldShortMatchRegex.Match(str));
                    break;

                case GeminiHTMLTagType.Unit:
                    _stringBuilder.Append(_unitRegex.Match(str));
                    break;

                case GeminiHTMLTagType.Item:
                    _stringBuilder.Append(_itemRegex.Match(str));
                    break;

                // Br, SpanEnd and DivEnd have fixed text, so the key itself is the whole tag.
                default:
                    _stringBuilder.Append(key);
                    break;
            }
        }

        /// <summary>
        /// The indent is a step for this call, not a running depth: opening types give +1, closing
        /// types give -1, and all others give 0.
        /// </summary>
        private void SwitchIndentValue()
        {
            if (_plusList.Contains(_geminiTagType))
            {
                _indentValue = 1;
                return;
            }

            if(_minusList.Contains(_geminiTagType))
            {
                _indentValue = -1;
                return;
            }

            _indentValue = 0;
        }
    }
}
