/*
 * Splits CSV text into rows and cells while honouring double-quoted fields, then answers lookups
 * by row ID and header name. SetCSVData runs GetEscapedLines over the whole text and
 * GetEscapedCells over each row, and stores one CSVLine per row with the row's first cell as its
 * ID. Parse finds the column through the header row, which is the row whose ID is "ID", and finds
 * the row through GetLineFromID. A lookup that misses gives a placeholder string starting with
 * "Notfound: " or "Error: ", and later steps test for these prefixes.
 */
using System.Collections.Generic;
using UnityEngine;
public class CSVReader
{
	private string csvString = "";
	/// <summary>
	/// Rows are kept in file order, and SetCSVData appends without clearing, so loading twice keeps
	/// the old rows first and ID lookups return the first match.
	/// </summary>
	public List<CSVLine> lines = new List<CSVLine>();
	public void SetCSVData(string newString)
	{
		csvString = newString;
		
		foreach (string _line in GetEscapedLines())
		{
			List<string> newLine = GetEscapedCells(_line);
			lines.Add(new CSVLine(newLine));
		}
	}
	//*reads all the lines of the csv while ignoring the "\n" that are inside a string
	public List<string> GetEscapedLines()
	{
		List<string> _lines = new List<string>();
		bool isParsingText = false;
		bool isParsingEscape = false;
		string currentLine = "";
		if(string.IsNullOrEmpty(csvString))
		{
			Debug.Log("Error: Trying to get values with no csv data set.");
			_lines.Add("Error: csv data undefined");
			return _lines;
		}
		foreach (char c in csvString)
		{
			// A closing quote only sets isParsingEscape, and quoted mode ends when the next
			// character arrives, so a doubled quote "" closes and then reopens quoted text and a
			// newline inside it still stays in the row.
			if(isParsingText && isParsingEscape)
			{
				isParsingText = false;
				isParsingEscape = false;
			}
			if(c == '"')
			{
				if (!isParsingText && !isParsingEscape)
				{
					isParsingText = true;
				}
				else if(isParsingText && !isParsingEscape)
				{
					isParsingEscape = true;
				}
			}
			if(c == LINE_PARSER)
			{
				if(isParsingText && !isParsingEscape)
				{
					currentLine += c;
				}
				else
				{
					_lines.Add(currentLine);
					currentLine = "";
				}
			}
			else
			{
				currentLine += c;
			}
		}
		// The last row gets a trailing space, which the Trim on the final cell in GetEscapedCells
		// removes, so text ending in a newline gives a last row with one empty cell, for which
		// CSVLine.isEmpty is true.
		_lines.Add(currentLine + " ");
		currentLine = "";
		return _lines;
	}

	//*reads all the cells of the line while ignoring the "," that are inside a string
	public List<string> GetEscapedCells(string line)
	{
		List<string> words = new List<string>();
		
		if(line.StartsWith("Notfound: ") || line.StartsWith("Error: "))
		{
			words.Add(line);
			return words;
		}
		bool isParsingText = false;
		bool isParsingEscape = false;
		bool isSkipping = false;
		string currentCell = "";
		foreach (char c in line)
		{
			if(isParsingText && isParsingEscape)
			{
				isParsingText = false;
				isParsingEscape = false;
			}
			bool canSkip = false;
			if (isSkipping)
			{
				canSkip = true;
			}
			if(c == '"')
			{
				// A quote right after a quote is kept as a literal character, while any other
				// quote only changes state and is dropped, so "a""b" yields the cell a"b.
				if(isSkipping)
				{
					currentCell += c;
				}
				else
				{
					if (!isParsingText && !isParsingEscape)
					{
						isParsingText = true;
					}
					else if(isParsingText && !isParsingEscape)
					{
						isParsingEscape = true;
					}
					isSkipping = true;
				}
			}
			if(canSkip)
			{
				isSkipping = false;
			}
			if(c == CELL_PARSER)
			{
				if(isParsingText && !isParsingEscape)
				{
					currentCell += c;
				}
				else
				{
					words.Add(currentCell);
					currentCell = "";
				}
			}
			else if(c != '"')
			{
				currentCell += c;
			}
		}
		// Only the last cell is trimmed, which also strips the carriage return that CRLF row
		// endings leave at the end of each row.
		words.Add(currentCell.Trim());
		currentCell = "";
		return words;
	}
	/// <summary>
	/// This is a linear search. On a miss it logs the whole CSV text and returns a one-cell row
	/// "Notfound: " + ID, so any column index above 0 is out of range on that row.
	/// </summary>
	public CSVLine GetLineFromID(string ID)
	{
		foreach (CSVLine line in lines)
		{
			if(line.ID == ID)
			{
				return line;
			}
		}
		Debug.LogError("\"" + ID + "\" isn't within the IDs of the current csv data\nCSV data:\n" + csvString);
		return new CSVLine(new List<string>(){"Notfound: " + ID});
	}
	public string GetCell(CSVLine line, int column)
	{
		return line[column];
	}
	public string GetCellFromCSV(string ID, int columnIndex)
	{
		return GetCell(GetLineFromID(ID), columnIndex);
	}
	const char CELL_PARSER = ',';
	const char LINE_PARSER = '\n';
	const string HEADER_ID = "ID";
	public string Parse(string ID, string column)
	{
		List<string> columns = GetColumns();
		//Try catch missing language row
		if(columns[0].StartsWith("Notfound: ") || columns[0].StartsWith("Error: "))
		{
			Debug.LogError("Error: the header row couldn't be found in the provided csv data\nThe header row's ID must be \"" + HEADER_ID + "\".\nIf header row is missing, use GetCellFromCSV(string ID, int columnNumber) instead\nCSV Data:\n" + csvString);
			return "Error: language row not found";
		}
		//Try catch missing language column
		if(!columns.Contains(column))
		{
			Debug.LogError("Error: the demanded header ID (" + column + ") doesn't exist in the csv data\n" + csvString);
			return "Error: language undefined";
		}
		return GetCell(GetLineFromID(ID), GetColumnIDIndex(column));
	}
	/// <summary>
	/// Only an ID that IDExists finds reaches Parse. Otherwise backupString is returned, and also
	/// for an empty cell when backupIfBlank is set, while error strings from Parse, such as for an
	/// unknown column, are passed back unchanged.
	/// </summary>
	public string SafeParse(string ID, string column, string backupString = "", bool backupIfBlank = false)
	{
		if(IDExists(ID))
		{
			string str = Parse(ID, column);
			if(backupIfBlank && str == "")
			{
				return backupString;
			}
			return str;
		}
		return backupString;
	}
	public int GetColumnIDIndex(string column)
	{
		return GetColumns().IndexOf(column);
	}
	public List<string> GetIDs()
	{
		List<string> _IDs = new List<string>();
		foreach (CSVLine line in lines)
		{
			_IDs.Add(line.items[0]);
		}
		return _IDs;
	}
	/// <summary>
	/// The list is copied before the ID column is removed, so the header row's own list stays
	/// intact, and with no header row the result is empty.
	/// </summary>
	public List<string> GetSimpleColumns()
	{
		List<string> _columns = new List<string>(GetColumns());
		_columns.RemoveAt(0);
		return _columns;
	}
	public List<string> GetColumns()
	{
		return GetLineFromID(HEADER_ID).items;
	}
	public bool IDExists(string ID)
	{
		return GetIDs().Contains(ID);
	}
	public static CSVReader New(string data)
	{
		CSVReader reader = new CSVReader();
		reader.SetCSVData(data);
		return reader;

	}

}
public class CSVLine
{
	public string ID;
	public List<string> items = new List<string>();
	public CSVLine(List<string> data)
	{
		// ID is read once from the first cell and items is the same list that was passed in, so
		// writing index 0 through the indexer changes items but not ID, and an empty list throws
		// here.
		ID = data[0];
		items = data;
	}
	public bool isBlank
	{
		get
		{
			foreach (string str in items)
			{
				if(!string.IsNullOrEmpty(str))
				{
					return false;
				}
			}
			return true;
		}
	}
	public bool isEmpty
	{
		get
		{
			return string.IsNullOrEmpty(ID);
		}
	}
	public string this[int i] 
    { 
        get { return items[i];}
        set { items[i] = value;} 
    }
}
