using System;
using System.Collections.Generic;

public static class ArgsConverter
{
	/// <summary>
	/// Splits on single spaces. A quoted argument keeps its spaces up to the next quote that is
	/// followed by a space. Surrounding quotes and spaces are stripped from each result.
	/// </summary>
	public static string[] getArgsFromText(string s)
	{
		s = s.Trim(new char[] { '/', ' ' });  // remove a leading command slash and possible existing spaces at beginning and ending
		s = removeDoubleSpaces(s);

		List<string> args = new List<string>();
		// last is where the token that ends at next began; it is added on the pass after it is found,
		// so the last token is still collected before the end check.
		for (int current = 0, next = 0, last = 0; ; last = current, current = next + 1)
		{
			if (next > last)
			{ args.Add(s.Substring(last, next - last)); }

			if (current >= s.Length)
			{ break; }
			if (s[current] == '\"')
			{
                // Example: "\"a b\" c" yields "a b" and "c". A quote not followed by a space, or
                // no closing quote, runs to the end of the text.
                next = s.IndexOf("\" ", current); //we need the space because otherwise html inputs might be cut off
                if (next < 0)  // if there is no closing quote
                { next = s.Length; }
                else
                { next += 1; }
			}
			else
			{
				next = s.IndexOf(' ', current);
				if (next < 0)  // if nothing is left
				{ next = s.Length; }
			}
		}
		string[] result = new string[args.Count];
		for (int i = 0; i < result.Length; i++)
		{ result[i] = args[i].Trim(new char[] { ' ', '\"' }); }
		return result;
	}

	public static string[] popFirstElement(string[] args)
	{ return popElementsFromBeginning(args, 1); }

	/// <summary>
	/// nb must not exceed args.Length, or the negative array size throws. nb below 1 returns the
	/// same array instance.
	/// </summary>
	public static string[] popElementsFromBeginning(string[] args, int nb)
	{
        if (nb < 1)
		{ return args; }
		string[] result = new string[args.Length - nb];
		for (int i = 0; i < result.Length; i++)
		{ result[i] = args[i + nb]; }
		return result;
	}

	private static string removeDoubleSpaces(string s)
	{
		string result = s.Replace("  ", " ");

		if (s.Length == result.Length)
		{ return s; }

		// Example: four spaces become two spaces, then one space, so a single pass is not enough.
		return removeDoubleSpaces(result);   // make sure to really remove every occurrences of "  " -> the removing of a single double space will cause a new one being created
	}
}
