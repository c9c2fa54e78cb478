/*
 * Turns the controller's PRO_IP and RUNTIME_DATA structure texts into a ProcessInstructionPointer
 * and a caller stack. Parse runs ParseRunTimeData first, then ParseProIP, and hands ParseProIP's
 * trailing CallerStack capture to ParseCallerStack. It then puts the runtime item and the
 * pointer's own position in front of the parsed stack entries. The three compiled regexes are
 * static and shared by all calls, and the class keeps no other state.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace BelneVel.KRCModel.Robot.Interpreter
{
	public sealed class ProIPConverter
	{
		/// <summary>
		/// Fields must come in this order. With IgnorePatternWhitespace the layout spaces are
		/// ignored, so real whitespace is matched only by \s*, and \x22 is a double quote. P_NAME
		/// is optional, and the rest of the text up to the last closing brace lands in CallerStack.
		/// </summary>
		const string ProIPPattern= @"
				\{PRO_IP:   \s* NAME\[\]   \s* \x22 (?<Name> \S* \.(src|sub)) \x22 \s*
				          , \s* SNR        \s* (?<Snr> \d*) \s*  
				          , \s* NAME_C\[\] \s* \x22 (?<Name_C> \S* \. (src|sub)) \x22 \s* 
				          , \s* SNR_C      \s* (?<Snr_C> \d*) \s*  
				          , \s* I_EXECUTED \s* (?<I_Executed> (true|false)) \s*
				          , \s* P_ARRIVED  \s* (?<P_Arrived> (0|1|2)) \s*  
				         (, \s* P_NAME \[ \] \s* \x22 (?<P_Name> \S*) \x22 \s*)?         
				         (?<CallerStack> .* ) 
				}";
		/// <summary>
		/// Matches one ", SIxx {CALL_STACK: NAME[] ..., SNR ..., INT_FLAG ...}" entry, where xx is
		/// exactly two digits.
		/// </summary>
		const string CallstackItemPattern = @"
				                 (, \s* SI\d{2} \s* \{CALL_STACK: 
				                                         (?<CallerStackItem> 
				                                                \s* NAME\[\]\s* \x22 (?<Name> \S* \.(src|sub)) \x22 \s*  
				                                              , \s* SNR     \s* (?<Snr> \d*) \s*
				                                              , \s* INT_FLAG\s* (?<Int_Flag> (0|1|(TRUE)|(FALSE))) \s*
				                                          )
				                                     } \s*
				                  )";
		const string RunTimeDataPattern = @"
				\{RUNTIME_DATA: 
                        \s* VISIBLE \s* (?<Visible> (true|false)) \s*
				          , \s* NAME\[\]\s* \x22 (?<Name> \S* \. (src|sub)) \x22 \s* 
				          , \s* SNR     \s* (?<Snr> \d*) \s* 
				}";
		
		/// <summary>
		/// ExplicitCapture keeps only named groups, and IgnoreCase lets TRUE, True or true match
		/// the alternatives.
		/// </summary>
		static Regex proIPRegex = new Regex(ProIPPattern, RegexOptions.Compiled 
			| RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase 
			| RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);
		
		static Regex csItemRegex = new Regex(CallstackItemPattern, RegexOptions.Compiled
			| RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase 
			| RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

		static Regex runtimeDataRegex = new Regex(RunTimeDataPattern, RegexOptions.Compiled
			| RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase
			| RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

		/// <summary>
		/// No runtime data text is passed, so the runtime item is null and nothing is added for it.
		/// </summary>
		public static void Parse(string input, out ProcessInstructionPointer pip, out CallerStackItem[] cs)
		{
			Parse(input, "", out pip, out cs);
		}
		
		public static void Parse(string input, string runtimedata, out ProcessInstructionPointer pip, out CallerStackItem[] cs)
		{
			string csText;
			CallerStackItem rtcsItem = ParseRunTimeData(runtimedata);
			// If PRO_IP does not match, pip stays null and the stack holds at most the runtime
			// item.
			if(! ParseProIP(input, out pip, out csText))
			{
				if(rtcsItem != null)
				{
					cs = new CallerStackItem[]{rtcsItem};
					return;
				}
				else
				{
					cs = new CallerStackItem[0];
					return;
				}
			}
			ParseCallerStack(csText, pip, out cs);
			if(cs != null && cs.Length>0)
			{
				if(!pip.LinePragma.Equals(cs[0].LinePragma))
				{
					// Add the pip as visited item to the callstack.
					CallerStackItem[] newCs = new CallerStackItem[cs.Length + 1];
					newCs[0] = new CallerStackItem(true, false, pip.LinePragma);
					cs.CopyTo(newCs, 1);
					// return the new callstack.
					cs = newCs;
				}
				// Compared with the current head, which is either the new pointer entry or the
				// first parsed stack item.
				if(rtcsItem != null && !rtcsItem.LinePragma.Equals(cs[0].LinePragma))
				{
					
					CallerStackItem[] newCs = new CallerStackItem[cs.Length + 1]; 
					newCs[0] = rtcsItem;
					cs.CopyTo(newCs, 1);
					cs = newCs;
					return;
				}
				return;
			}
			else
			{
				
				// With no parsed stack entries, the result is built only from the runtime item and
				// the pointer position.
				if( rtcsItem != null)
				{
					if(!rtcsItem.LinePragma.Equals(pip.LinePragma))
					{
						cs = new CallerStackItem[] {rtcsItem, new CallerStackItem(true, false, pip.LinePragma)};
						return;
					}
					else
					{
						cs = new CallerStackItem[] {rtcsItem};
						return;
					}
				}
				cs = new CallerStackItem[] {new CallerStackItem(true, false, pip.LinePragma)};
			}
		}
		
		static bool ParseProIP(String input, out ProcessInstructionPointer pip, out String callerStackText)
		{
			string name, name_c, p_name;
			int snr, snr_c;
			PathStates p_Arrived;

			Match match= proIPRegex.Match(input);
			
			if(match.Success)
			{
				name = match.Groups["Name"].ToString();
				snr = int.Parse(match.Groups["Snr"].ToString(), CultureInfo.InvariantCulture);
				
				name_c = match.Groups["Name_C"].ToString();
				snr_c = int.Parse(match.Groups["Snr_C"].ToString(), CultureInfo.InvariantCulture);
				
				// The pattern allows only 0, 1 or 2, so a regex match never reaches the default
				// branch.
				int arrived = int.Parse(match.Groups["P_Arrived"].ToString());
				switch(arrived)
				{
					case 0:
						p_Arrived = PathStates.NoMotion;
						break;
					case 1:
						p_Arrived = PathStates.BeforePath;
						break;
					case 2:
						p_Arrived = PathStates.OnPath;						
						break;
					default:
						p_Arrived = PathStates.NoMotion;
						break;
				}
				
				p_name = match.Groups["P_Name"].ToString();
				
				pip = new ProcessInstructionPointer(
					new KRLLinePragma(name, snr),
					new KRLLinePragma(name_c, snr_c),
					Boolean.Parse(match.Groups["I_Executed"].ToString()),
					p_Arrived,
					p_name
					);
				
				Group csgroup = match.Groups["CallerStack"];
				if(csgroup.Success )
					callerStackText = csgroup.Value;
				else
					callerStackText = string.Empty;
				
				return true;
			}
			pip = null;
			callerStackText = string.Empty;
			return false;
		}
		
		static bool ParseCallerStack(String input, 
			ProcessInstructionPointer pip, 
			out CallerStackItem[] callerStack)
		{
			// Empty text yields an empty array and false, and Parse ignores the return value.
			if(input != string.Empty)
			{
				MatchCollection callerStackMatches = csItemRegex.Matches(input);
				callerStack = new CallerStackItem[callerStackMatches.Count];
				for(int i=0; i < callerStackMatches.Count; i++)
				{
					// Matches are read from last to first, so the entry that comes last in the
					// text ends up at index 0.
					Match current = callerStackMatches[callerStackMatches.Count - i - 1];
					bool visited;
					
					// Case-insensitive, as the pattern is.
					if(String.Compare(current.Groups["Int_Flag"].Value, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 || current.Groups["Int_Flag"].Value == "1")
						visited = true; // visited == inteprupt-active
					else
						visited = false;
						
					// An empty SNR capture makes int.Parse throw FormatException, which propagates
					// out of Parse.
					callerStack[ i ] = new CallerStackItem( true, visited,
						current.Groups["Name"].Value,
						int.Parse(current.Groups["Snr"].Value, CultureInfo.InvariantCulture));
				}
				return true;
			}
			callerStack = new CallerStackItem[0];
			return false;
		}
		
		/// <summary>
		/// Returns null when the text holds no RUNTIME_DATA structure.
		/// </summary>
		static CallerStackItem ParseRunTimeData(String input)
		{
			Match match = runtimeDataRegex.Match(input);

			if(match.Success)
			{
				return new CallerStackItem(
					bool.Parse(match.Groups["Visible"].ToString()), 
					false, // runtime data nether shows the execution flag.
					match.Groups["Name"].ToString(), 
					int.Parse(match.Groups["Snr"].ToString(), CultureInfo.InvariantCulture)
				);
			}
			return null;
		}
	}
}
