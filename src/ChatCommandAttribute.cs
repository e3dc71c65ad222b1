/*
 * Marks a chat command class with one or more command names, help text and minimum server rank;
 * the single-name constructor wraps its name in an array.
 */
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class ChatCommandAttribute : System.Attribute
{
	public ChatCommandAttribute(string command, string info, EServerRank minRank) : this(new string[] { command }, info, minRank){}
	public ChatCommandAttribute(string[] commands, string info, EServerRank minRank)
	{
		Commands = commands;
		Info = info;
		MinRank = minRank;
	}

	public string[] Commands { get; private set; }
	public string Info { get; private set; }
	public EServerRank MinRank { get; private set; }
}
