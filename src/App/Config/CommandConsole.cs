using System;
using System.Globalization;
using App.Core;

namespace App.Config
{
	/// <summary>
	/// The debugger's command line: runs Emulator.command_line, one command per ';'-separated
	/// part. Numbers are hex (an optional '$' or 0x), or a label name. Commands: BP, BPR, BPW
	/// address (execute, read, write breakpoint), BPD [address] (delete one or all), G address
	/// (listing), M / MP address (logical / physical memory dump), SOURCE, LABELS, SMALL (view
	/// toggles), a register name and value (A, HL, IX, SP, PC, AF' ...), and MACRO n text, which
	/// stores the rest of the line as Alt+n's command sequence in Emulator.macros.
	/// </summary>
	public class CommandConsole
	{
		private static readonly char[] Separators = { ' ', '=', ',' };

		public void Parse()
		{
			string line = Emulator.command_line.Trim();
			string[] words = line.Split(Separators, 3, StringSplitOptions.RemoveEmptyEntries);
			int slot;
			if (words.Length >= 2 && words[0].ToUpper() == "MACRO" && int.TryParse(words[1], out slot) && slot >= 0 && slot < Emulator.macros.Length)
			{
				Emulator.macros[slot] = words.Length == 3 ? words[2] : "";
				return;
			}
			foreach (string part in line.Split(';'))
			{
				words = part.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length > 0 && !Execute(words))
				{
					Emulator.debugger.ShowStatus("? " + part.Trim(), 2);
				}
			}
		}

		private static bool Execute(string[] words)
		{
			string command = words[0].ToUpper();
			int value = 0;
			bool hasValue = words.Length > 1 && TryValue(words[1], out value);
			switch (command)
			{
				case "SOURCE":
					Emulator.sourceMode = !Emulator.sourceMode;
					return true;
				case "LABELS":
					Emulator.showLabels = !Emulator.showLabels;
					return true;
				case "SMALL":
					Emulator.smallFont = !Emulator.smallFont;
					return true;
				case "BPD":
					if (words.Length == 1)
					{
						Array.Clear(Emulator.breakpoints, 0, Emulator.breakpoints.Length);
						Array.Clear(Emulator.breakReads, 0, Emulator.breakReads.Length);
						Array.Clear(Emulator.breakWrites, 0, Emulator.breakWrites.Length);
						Array.Clear(Emulator.physicalBreakpoints, 0, Emulator.physicalBreakpoints.Length);
						return true;
					}
					if (hasValue)
					{
						value &= 0xFFFF;
						Emulator.breakpoints[value] = 0;
						Emulator.breakReads[value] = 0;
						Emulator.breakWrites[value] = 0;
						int physical = Emulator.cpu.Physical(value);
						if (physical >= 0)
						{
							Emulator.physicalBreakpoints[physical] = 0;
						}
					}
					return hasValue;
			}
			if (!hasValue)
			{
				return false;
			}
			switch (command)
			{
				case "BP":
					Emulator.breakpoints[value & 0xFFFF] = 1;
					return true;
				case "BPR":
					Emulator.breakReads[value & 0xFFFF] = 1;
					return true;
				case "BPW":
					Emulator.breakWrites[value & 0xFFFF] = 1;
					return true;
				case "G":
					Emulator.cursorAddress = value & 0xFFFF;
					Emulator.viewTop = -1;
					return true;
				case "M":
					Emulator.physicalDump = false;
					Emulator.dumpAddress = value & 0xFFFF;
					return true;
				case "MP":
					Emulator.physicalDump = true;
					Emulator.dumpAddress = value & 0x1FFFFF;
					return true;
			}
			return SetRegister(command, value);
		}

		private static bool SetRegister(string name, int value)
		{
			Z80 cpu = Emulator.cpu;
			int low = value & 0xFF;
			value &= 0xFFFF;
			switch (name)
			{
				case "A": cpu.A = low; break;
				case "F": cpu.F = low; break;
				case "B": cpu.B = low; break;
				case "C": cpu.C = low; break;
				case "D": cpu.D = low; break;
				case "E": cpu.E = low; break;
				case "H": cpu.H = low; break;
				case "L": cpu.L = low; break;
				case "I": cpu.RegI = low; break;
				case "R": cpu.RegR = low; break;
				case "AF": cpu.SetAF(value); break;
				case "BC": cpu.SetBC(value); break;
				case "DE": cpu.SetDE(value); break;
				case "HL": cpu.SetHL(value); break;
				case "AF'": cpu.AFShadow = value; break;
				case "BC'": cpu.BCShadow = value; break;
				case "DE'": cpu.DEShadow = value; break;
				case "HL'": cpu.HLShadow = value; break;
				case "IX": cpu.IXValue = value; break;
				case "IY": cpu.IYValue = value; break;
				case "SP": cpu.SP = value; break;
				case "PC":
					cpu.PC = value;
					Emulator.debugger.EnsurePcVisible();
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// A label name, else hex digits after an optional '$' or 0x.
		/// </summary>
		private static bool TryValue(string word, out int value)
		{
			string text = word.ToUpper();
			Record label = Emulator.asmLabels.FindByName(text);
			if (label != null)
			{
				value = label.address;
				return true;
			}
			if (text.StartsWith("$"))
			{
				text = text.Substring(1);
			}
			else if (text.StartsWith("0X"))
			{
				text = text.Substring(2);
			}
			return int.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
		}
	}
}
