/*
 * Takes static units from XML documentation, where a unit is written in square brackets inside a
 * returns, param or summary tag. The three public methods only choose the tag pair and pass it to
 * GetEnclosedUnit, which rewrites those tags to fixed marker tokens and lets one shared regex pick
 * the first bracketed unit between them.
 */
using System;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.TypeSystem;
using ElnoRen.UnitsOfMeasure.Validator.Language;
using System.Text.RegularExpressions;
using ICSharpCode.NRefactory.Documentation;

namespace ElnoRen.UnitsOfMeasure.Validator
{
	// Reads the xml documentation extracting unit informations
	class XmlDocumentationUnitDescriptionProvider : ValidationTask, IUnitExtractor
	{
		readonly IUnitParser unitParser;
		/// <summary>
		/// The bracket must follow the start marker directly or after whitespace, and must be
		/// followed by whitespace or the end marker. With Singleline this may span lines; for
		/// example, "Distance [m] travelled" inside returns yields "m".
		/// </summary>
		readonly Regex enclosedUnitRegex = new Regex(@".*?   bkLXJrPzCR    (.*?\s)?   \[ (?<unit>.*?) \]  (\s.*)?  XBXdSVBxxG .*?", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);

		public XmlDocumentationUnitDescriptionProvider(ILog log, IUnitParser unitParser)
			: base(log)
		{
			if(unitParser == null) throw new ArgumentNullException("unitParser");
			this.unitParser = unitParser;
		}

		private IUnresolvedUnit GetEnclosedUnit(IMember member, String startEnclosing, String endEnclosing)
		{
			// Members without documentation, or with no bracketed unit in the tag, yield null.
			var xmlDoc = member.Documentation != null ? member.Documentation.Xml.Text : null;
			if(!String.IsNullOrEmpty(xmlDoc))
			{
				var match = enclosedUnitRegex.Match(xmlDoc.Replace(startEnclosing, "bkLXJrPzCR").Replace(endEnclosing, "XBXdSVBxxG"));
				if(match.Success)
				{
					var unitStr = match.Result("${unit}");
					var resolvedUnits = unitParser.TryParse(unitStr);
					if(resolvedUnits == null)
					{
						LogHelper.LogError(Log,  member.Region, Messages.CouldNotParseUnitStringX0, unitStr);
					}
					return new StaticUnit(resolvedUnits);
				}
			}
			return null;
		}

		public IUnresolvedUnit GetReturnUnit(IMethod method)
		{
			return GetEnclosedUnit(method, "<returns>", "</returns>");
		}

		public IUnresolvedUnit GetParameterUnit(IParameterizedMember method, IParameter parameter)
		{
			return GetEnclosedUnit(method, String.Format("<param name=\"{0}\">", parameter.Name), "</param>");
		}

		public IUnresolvedUnit GetMemberUnit(IMember member)
		{
			return GetEnclosedUnit(member, "<summary>", "</summary>");
		}
	}
}
