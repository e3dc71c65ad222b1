/*
 * Event args for a skill change: its ID and whether it is newly gained.
 */
using System;

public class SkillChangedEventArgs : EventArgs {
	// Key
	public string SkillID;
	public bool IsNew;

	public SkillChangedEventArgs(bool isNew, string skillID) {
		SkillID = skillID;
		IsNew = isNew;
	}
}
