/*
 * Gives every quest a shared lifecycle, reading its ID and tutorial flag from the Quest attribute
 * on the concrete type. Init binds the quest to a character and its player, and then calls OnInit
 * only while a tutorial is not marked done in PlayerPrefs under "Tutorial" plus the ID.
 * setFinished marks completion once, stores it for tutorials, and then runs DeInit and OnReward in
 * that order. Serialization carries only the finished flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using  System.IO;
using UnityEngine.iOS;

/// <summary>
/// This is the base quest of which all quests will be extended
/// </summary>
public abstract class BaseQuest : ISerializable
{
	#region variables

	public virtual bool SaveData { get { return true; } }
	public virtual bool HideInQuestLog { get { return false; } }

	public bool IsFinished { get; private set; }
	private string m_id;
	private bool m_isTutorial;

	protected DBCharacter myCharacter { get; private set; }
	protected Player myPlayer { get; private set; }

	public string ID { get { return m_id; } private set { m_id = value; } }

	public bool IsTutorial { get { return m_isTutorial; } private set { m_isTutorial = value; } }

	#endregion


	#region private Methods

	private void initAttribute()
	{
		// GetType returns the runtime subclass, so each quest reads its own attribute rather than
		// one on BaseQuest.
		Attribute attr = Attribute.GetCustomAttribute(GetType(), typeof(Quest));
		if (attr == null)
		{
			Debug.LogError("Quest [" + GetType() + "] has no Quest-Attribute!");
			// A quest with no attribute is treated as a tutorial, so its state lives under the key
			// "Tutorial#err#".
			ID = "#err#";
			IsTutorial = true;
			return;
		}
		Quest q = (Quest)attr;
		ID = q.ID;
		IsTutorial = q.IsTutorial;
	}

	#endregion

	#region public Methods

	public BaseQuest()
	{
		initAttribute();
	}

	/// <summary>
	/// Reset the tutorial state
	/// </summary>
	public static void ResetTutorial(string id)
	{
		PlayerPrefs.DeleteKey("Tutorial" + id);
	}


	/// <summary>
	/// Called when an instance of this quest is created
	/// for one specific Character
	/// </summary>
	public void Init(DBCharacter character)
	{
		initAttribute();

		myCharacter = character;
		myPlayer = character.MyPlayer;

		bool notFinished = true;
		if (IsTutorial)
		{
			// A missing key reads as 0, which means the tutorial is still pending; setFinished
			// writes 1.
			notFinished = PlayerPrefs.GetInt("Tutorial" + ID, 0) == 0;
		}

		if (notFinished)
		{
			OnInit();
		}
	}

	public void DeInit()
	{
		OnDeInit();
	}

	protected abstract void OnInit();

	protected abstract void OnDeInit();


	public void setFinished()
	{
		// Repeated calls do nothing, so DeInit and OnReward run only once per completion.
		if (IsFinished) return;

		IsFinished = true;

		if (IsTutorial)
		{
			PlayerPrefs.SetInt("Tutorial" + ID, 1);
		}

		DeInit();
		OnReward();
	}

	public void setUnfinished()
	{
		// This does not call OnInit again, so the quest listens again only after a new Init, as
		// QuestManager.resetTutorial does through reloadQuests.
		IsFinished = false;
		if (IsTutorial)
		{
			ResetTutorial(ID);
		}
	}

	protected abstract void OnReward();

	public virtual void Deserialize(MemoryStream ms)
	{
		// Reads exactly the single bool that Serialize writes.
		IsFinished = CUtils.ReadFromStreamBool(ms);
	}

	public virtual void Serialize(MemoryStream ms)
	{
		CUtils.WriteToStream(ms, IsFinished);
	}

	#endregion
}
