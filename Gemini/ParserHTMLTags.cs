/*
 * Splits an HTML-like string into a flat list of text and tag blocks, each marked with a nesting
 * depth. ParseHTML resets state and turns each "<br>" into a newline. RecursivelyParse then
 * repeatedly cuts leading text, then one tag, from the front of _mainStringBuilder using
 * ParserBlockStart and ParserTagSearch, until nothing remains or the depth drops below zero. Any
 * leftover text becomes one final text block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GeServerAgent.Utility;
using Gemini.HTMLParse;

namespace Gemini
{
	#region interface

	/// <summary>
	/// HTMLTag解析のインターフェイス
	/// </summary>
	public interface IParser
	{
		/// <summary>
		/// 解析し、インスタンス変数に保持します
		/// </summary>
		IParser ParseBlock(string target);
	}
	#endregion

	#region ParserHTMLTags
	public class ParserHTMLTags
	{
		#region variable

		/// <summary>
		/// リテラル形式のHTMLを保持するビルダー
		/// </summary>
		private StringBuilder _mainStringBuilder;

		/// <summary>
		/// リテラル形式のHTMLから解析して抜き出したTextを保持するビルダー
		/// </summary>
		private StringBuilder _subStringBuilder;

		/// <summary>
		/// タグでない文字列のインデント、タグの開始でインデント増加、タグの終了でインデントを減らす
		/// </summary>
		private int _indent;

		/// <summary>
		/// '&lt;'から始まる文字列を解析
		/// </summary>
		private ParserBlockStart _parserBlockStart;

		/// <summary>
		/// 各タグを解析
		/// </summary>
		private ParserTagSearch _parserTagSerch;

		/// <summary>
		/// HTMLの解析にデータ構造
		/// </summary>
		private List<ParserBlockObjct> _parserBlockList;
		/// <summary>
		/// The same list instance is cleared and refilled on each ParseHTML, so references held by
		/// callers change with it.
		/// </summary>
		public List<ParserBlockObjct> ParserBlockList { get { return _parserBlockList; } }

		#endregion
		#region Construct interface

		public ParserHTMLTags()
		{
			_mainStringBuilder = new StringBuilder();
			_subStringBuilder = new StringBuilder();
			_parserBlockStart = new ParserBlockStart();
			_parserTagSerch = new ParserTagSearch();
			_parserBlockList = new List<ParserBlockObjct>();
		}
		#endregion interface

		#region HTML解析処理

		/// <summary>
		/// 指定されたHTMLを解析し、
		/// </summary>
		public ParserHTMLTags ParseHTML(string htmlTagValue)
		{
			_indent = 0;
			_mainStringBuilder.Clear();
			_subStringBuilder.Clear();
			_parserBlockList.Clear();
			// Replace is case-sensitive, so only this exact lowercase form is converted.
			_mainStringBuilder.Append(htmlTagValue.Replace("<br>", Environment.NewLine));

			// 解析
			RecursivelyParse();
			// 残りを追加
			if (!string.IsNullOrEmpty(_mainStringBuilder.ToString()))
				AddParserBlock(_mainStringBuilder.ToString(), _indent, GeminiHTMLTagType.Text);

			return this;
		}

		private void RecursivelyParse()
		{
			try
			{
				// Negative depth ends parsing, and ParseHTML then adds the rest as text at that
				// negative depth.
				if (_indent < 0)
					return;

				// 空
				if (string.IsNullOrEmpty(_mainStringBuilder.ToString()))
					return;

				// タグ以前のString部分
				_subStringBuilder.Clear();
				_subStringBuilder.Append(_parserBlockStart.ParseBlock(_mainStringBuilder.ToString()).TextValues);
				var setValue = _subStringBuilder.ToString();
				if (!string.IsNullOrEmpty(setValue))
				{
					AddParserBlock(setValue, _indent, GeminiHTMLTagType.Text);
					ReplaceStartLength();
				}

				// タグ部分
				_parserTagSerch.SearchTag(_mainStringBuilder.ToString());
				// _subStringBuilder is empty here, either never filled or cleared by
				// ReplaceStartLength, so it holds only the tag string.
				_subStringBuilder.Append(_parserTagSerch.StringValue);
				if (!string.IsNullOrEmpty(_subStringBuilder.ToString()))
				{
					// Depth changes before the block is added, so the tag's own block carries the
					// new depth.
					_indent += _parserTagSerch.IndentValue;
					AddParserBlock(_subStringBuilder.ToString(), _indent, _parserTagSerch.GeminiTagType);
					ReplaceStartLength();
				}

				// 次
				RecursivelyParse();
			}
			catch (Exception e)
			{
				// Errors stop the parse but are only logged. Blocks already added remain, and
				// ParseHTML still appends the unparsed rest as text.
				GeLogger.Error(string.Format("[GeminiClient] HTMLTagParseError : {0}", e));
			}
		}

        private void AddParserBlock(string str, int indent, GeminiHTMLTagType geminiTagType)
        {
			_parserBlockList.Add(new ParserBlockObjct { StringValue = str, Indent = indent, GeminiTagType = geminiTagType });
		}

		/// <summary>
		/// _subStringBuilderの長さ分を_mainStringBuilderの先頭から削除する
		/// </summary>
		private void ReplaceStartLength()
		{
			// Drops as many leading characters as the block holds, on the basis that the block is
			// the exact prefix. For example, main "ab<b>c" with block "ab" leaves "<b>c". The sub
			// builder serves as scratch and is left empty.
			var startIndex = _subStringBuilder.ToString().Length;
			_subStringBuilder.Clear();
			_subStringBuilder.Append(_mainStringBuilder.ToString().Substring(startIndex));

            _mainStringBuilder.Clear();
			_mainStringBuilder.Append(_subStringBuilder.ToString());
            _subStringBuilder.Clear();
		}
		#endregion
	}
	#endregion
}
