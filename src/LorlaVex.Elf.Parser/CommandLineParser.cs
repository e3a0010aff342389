/*
 * Splits one command-line string into an executable path and a series of switch segments, then
 * passes each segment to the handlers registered for it. Handlers must be added before Parse is
 * called. Parse uses NextSwitchPosition to find where each segment ends, which is never inside
 * quotes or in the middle of a word. Segments that match no registered switch are collected in
 * UnrecognizedSwitches.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LorlaVex {
	public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);
	public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);

	public class CommandLineParser {
		/// <summary>
		/// A switch starts with one of these characters, but only at the start of a word and
		/// outside quotes.
		/// </summary>
		private char[] switchTokens = new char[] { '-', '/' };
		private string commandLine;
		private string executablePath;
		private bool caseInsensitive;
		private char[] listDelimiters = new char[] { ',' };
		/// <summary>
		/// Each key is a regex pattern matched against the switch name, and Dictionary.Add throws
		/// if the same pattern is added twice.
		/// </summary>
		private Dictionary<string, CommandLineParserEvent> registeredSwitches = new Dictionary<string, CommandLineParserEvent>();
		private List<string> unrecognizedSwitches = new List<string>();

		public char[] SwitchTokens {
			get { return switchTokens; }
			set { switchTokens = value; }
		}

		public string CommandLine {
			get { return commandLine; }
			set { commandLine = value; }
		}

		public string ExecutablePath {
			get { return executablePath; }
			set { executablePath = value; }
		}

		public bool CaseInsensitive {
			get { return caseInsensitive; }
			set { caseInsensitive = value; }
		}

		public List<string> UnrecognizedSwitches {
			get { return unrecognizedSwitches; }
		}

		/// <summary>
		/// Null or empty input is rejected, and trimming lets Parse read the first character
		/// directly.
		/// </summary>
		public CommandLineParser(string commandLine) {
			if (String.IsNullOrEmpty(commandLine)) {
				throw new ArgumentNullException("commandLine");
			}

			this.commandLine = commandLine.Trim();
		}

		public void AddSwitch(string commandSwitch, SimpleSwitchHandler handler) {
			if (String.IsNullOrEmpty(commandSwitch)) {
				throw new ArgumentNullException("commandSwitch");
			}

			if (handler == null) {
				throw new ArgumentNullException("handler");
			}

			registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
		}

		public void AddSwitch(string commandSwitch, ListSwitchHandler handler) {
			if (String.IsNullOrEmpty(commandSwitch)) {
				throw new ArgumentNullException("commandSwitch");
			}

			if (handler == null) {
				throw new ArgumentNullException("handler");
			}

			registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
		}

		public void AddSwitches(IEnumerable<string> commandSwitches, SimpleSwitchHandler handler) {
			foreach (string commandSwitch in commandSwitches) {
				AddSwitch(commandSwitch, handler);
			}
		}

		public void AddSwitches(IEnumerable<string> commandSwitches, ListSwitchHandler handler) {
			foreach (string commandSwitch in commandSwitches) {
				AddSwitch(commandSwitch, handler);
			}
		}

		public void Parse() {
			executablePath = String.Empty;
			string trimmedLine = commandLine;

			// A quoted executable path ends at the next quote; an unquoted one ends at the first
			// whitespace.
			if (trimmedLine[0] == '"') {
				int endQuotePos = trimmedLine.IndexOf('"', 1);
				if (endQuotePos == -1) {
					throw new InvalidOperationException("Unbalanced quotes detected on command line.");
				}

				executablePath = trimmedLine.Substring(1, endQuotePos - 1);
				trimmedLine = trimmedLine.Substring(endQuotePos + 1);
			}
			else {
				int i = 0;
				while ((i < commandLine.Length) && !Char.IsWhiteSpace(commandLine[i])) {
					executablePath += commandLine[i++];
				}

				trimmedLine = trimmedLine.Substring(executablePath.Length);
			}

			// If no switch appears outside quotes, there is nothing to dispatch.
			int pos = NextSwitchPosition(trimmedLine);
			if (pos == -1) {
				return;
			}

			trimmedLine = trimmedLine.Substring(pos).Trim();

			while (trimmedLine.Length > 0) {
				string inParse = trimmedLine;
				// The search starts one character in so the current switch token does not match
				// itself, and +1 maps the index back. For example, searching i "a b.elf" -o
				// out.xml skips the quoted text and returns 12, so inParse becomes -i "a b.elf".
				int nextSwitchPos = NextSwitchPosition(trimmedLine.Substring(1));
				if (nextSwitchPos >= 0) {
					inParse = trimmedLine.Substring(0, nextSwitchPos + 1).Trim();
				}


				int endOfSwitchPos = inParse.Length;
				for (int i = 0; i < inParse.Length; i++) {
					if (Char.IsWhiteSpace(inParse[i])) {
						endOfSwitchPos = i;
						break;
					}
				}

				if (endOfSwitchPos == 0) {
					trimmedLine = trimmedLine.Substring(inParse.Length).Trim();
					continue;
				}

				bool found = false;

				// CaseInsensitive only affects this regex match; the dictionary keys themselves
				// stay case-sensitive.
				RegexOptions options = caseInsensitive ? RegexOptions.IgnoreCase : RegexOptions.None;

				string trimmedSwitch = inParse.Substring(0, endOfSwitchPos).Substring(1);
				foreach (var switchEvent in registeredSwitches) {
					// Every pattern that matches fires, so overlapping patterns each get the same
					// segment.
					if (Regex.IsMatch(trimmedSwitch, "^" + switchEvent.Key + "$", options)) {
						string value = string.Empty;
						if (endOfSwitchPos < inParse.Length) {
							// The value is the text after the first whitespace, with every double
							// quote removed; the example above yields a b.elf.
							value = Regex.Replace(inParse.Substring(endOfSwitchPos).Trim(), "\"", string.Empty);
						}

						if (switchEvent.Value.IsSimpleSwitch) {
							switchEvent.Value.Fire(trimmedSwitch, new string[] { value });
						}
						else {
							// For example, a,,b yields a and b.
							string[] values = value.Split(listDelimiters, StringSplitOptions.RemoveEmptyEntries);
							for (int i = 0; i < values.Length; i++) {
								values[i] = values[i].Trim();
							}
							switchEvent.Value.Fire(trimmedSwitch, values);
						}
						found = true;
					}
				}

				if (!found) {
					unrecognizedSwitches.Add(inParse);
				}

				trimmedLine = trimmedLine.Substring(inParse.Length).Trim();
			}
		}

		/// <summary>
		/// Returns the index of the first switch token that starts a word outside quotes, or -1 if
		/// there is none. inParameter is true after any non-whitespace character, so the dash in
		/// my-file is not treated as a switch. An unmatched quote throws.
		/// </summary>
		private int NextSwitchPosition(string inParse) {
			int ret = -1;
			bool inParameter = false;

			for (int i = 0; i < inParse.Length; i++) {
				if (!inParameter && (Array.IndexOf<char>(switchTokens, inParse[i]) >= 0)) {
					ret = i;
					break;
				}
				else if (inParse[i] == '\"') {
					int endQuotePos = inParse.IndexOf('\"', i + 1);
					if (endQuotePos == -1) {
						throw new InvalidOperationException("Unbalanced quotes detected on command line.");
					}
					else {
						if (endQuotePos + 1 < inParse.Length) {
							i = endQuotePos + 1;
						}
						else {
							break;
						}
					}
				}

				inParameter = !Char.IsWhiteSpace(inParse[i]);
			}

			return ret;
		}

		/// <summary>
		/// Holds one of the two handler kinds, depending on which constructor was used.
		/// </summary>
		private class CommandLineParserEvent {
			private SimpleSwitchHandler simpleSwitch;
			private ListSwitchHandler listSwitch;

			public bool IsSimpleSwitch {
				get { return simpleSwitch != null; }
			}

			public bool IsListSwitch {
				get { return listSwitch != null; }
			}

			public CommandLineParserEvent(SimpleSwitchHandler handler) {
				simpleSwitch = handler;
			}

			public CommandLineParserEvent(ListSwitchHandler handler) {
				listSwitch = handler;
			}

			/// <summary>
			/// A simple handler gets the first parameter, or an empty string if there is none; a
			/// list handler gets the whole array.
			/// </summary>
			public void Fire(string commandSwitch, string[] parameters) {
				if (simpleSwitch != null) {
					if ((parameters != null) && (parameters.Length > 0)) {
						simpleSwitch(commandSwitch, parameters[0]);
					}
					else {
						simpleSwitch(commandSwitch, String.Empty);
					}
				}
				else {
					listSwitch(commandSwitch, parameters);
				}
			}
		}
	}
}
