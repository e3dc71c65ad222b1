/*
 * Keeps a registry that maps quest IDs to quest classes. The registry is built on awake by
 * scanning every type derived from BaseQuest for its Quest attribute. The manager also keeps a
 * list of initialized quests for each player. reloadQuests detaches a player's old quests and then
 * initializes the ones from the character's QuestList, filtered by session role. OnDestroy
 * detaches every loaded quest. The static helpers reset tutorial progress, either through the
 * loaded character's quests or directly in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This manager class will take care of all loaded quests
/// </summary>
[Manager("Quest Manager")]
public class QuestManager : BaseManager<QuestManager>
{
	#region variables

	private Dictionary<Player, List<BaseQuest>> m_allLoadedQuests;

	#endregion

	#region private Methods

	private Dictionary<string, Type> m_listQuestTypes;

	public QuestManager()
	{
	}

	public override void OnAwake()
	{
		m_allLoadedQuests = new Dictionary<Player, List<BaseQuest>>();
		m_listQuestTypes = new Dictionary<string, Type>();
		foreach (Type T in CUtils.FindAllDerivedTypes<BaseQuest>())
		{
			registerQuestType(T);
		}
	}

	public override void OnDestroy()
	{
		uninitAllQuests();
	}

	private void registerQuestType(Type t)
	{
		Attribute attr = Attribute.GetCustomAttribute(t, typeof (Quest));
		if (attr == null)
		{
			Debug.LogError("Quest [" + t + "] has no Quest-Attribute!");
			return;
		}
		Quest q = (Quest)attr;
		// Dictionary.Add throws if two quest types declare the same ID.
		m_listQuestTypes.Add(q.ID, t);
	}

	public BaseQuest createQuest(string id)
	{
		Type quest;
		if (!m_listQuestTypes.TryGetValue(id, out quest))
		{
			Debug.LogWarning("Could not find quest '" + id + "'...");
			return null;
		}
		// Activator needs a public parameterless constructor. The new quest still needs Init
		// before it listens to anything.
		return Activator.CreateInstance(quest) as BaseQuest;
	}

	private void uninitAllQuests()
	{
		foreach (var kvp in m_allLoadedQuests)
		{
			// free data
			if (kvp.Value == null || kvp.Value.Count == 0) continue;
			foreach (BaseQuest quest in kvp.Value)
			{
				quest.DeInit();
			}
			kvp.Value.Clear();
		}
		m_allLoadedQuests.Clear();
	}

	private void unloadQuestsFor(Player p)
	{
		List<BaseQuest> quests;
		if (!m_allLoadedQuests.TryGetValue(p, out quests)) return;
		foreach (BaseQuest q in quests)
		{
			q.DeInit();
		}
		// Removing the entry, rather than clearing it, means reloadQuests always starts with a
		// fresh list.
		m_allLoadedQuests.Remove(p);
	}

	#endregion

	#region public Methods

	/// <summary>
	/// Load the quests for the user that are in QuestList
	/// </summary>
	public void reloadQuests(DBCharacter character)
	{
		// unload previously loaded quests
		unloadQuestsFor(character.MyPlayer);

		List<BaseQuest> quests;
		// unloadQuestsFor has just removed any entry for this player, so this branch always runs.
		if (!m_allLoadedQuests.TryGetValue(character.MyPlayer, out quests))
		{
			quests = new List<BaseQuest>();
			m_allLoadedQuests.Add(character.MyPlayer, quests);
		}

		foreach (BaseQuest q in character.Values.QuestList)
		{
            // Clients run only tutorial quests. Servers and singleplayer run non-tutorial quests
            // for every player, but tutorials only for the local player.
            if ((GameVars.Session.IsClient && !q.IsTutorial))
            {
                continue;
            }
            if (GameVars.Session.IsServerOrSingleplayer && q.IsTutorial)
            {
                if (character.MyPlayer != EntityManager.getCurrentPlayer())
                {
                    continue;
                }
            }
            q.Init(character);
			quests.Add(q);
		}
	}

	public static string[] getTutorialList()
	{
		return new string[] { "TutorialStartup", "TutorialFirstEnemyKilled", "TutorialFirstIngredientCollected", "TutorialFirstEquipmentCollected", "TutorialCharacterWindow", "TutorialBackpackWindow", "TutorialFirstDungeonVisit", "TutorialMultiplayer", "TutorialLevelUp", "TutorialStrongEnough" };
    }

    public static string[] getHelperButtons()
    {
        return new string[] { "HelpQMBackpack", "HelpQMShopWindow" };
    }

    public static void resetTutorial()
	{
		// When a character is loaded, its tutorial quests are reset and then reloaded so that
		// OnInit attaches their listeners again. Otherwise only the PlayerPrefs keys for the known
		// tutorial IDs are deleted.
		if (GameVars.Session.MyCharacter != null && GameVars.Session.MyCharacter.Values != null && GameVars.Session.MyCharacter.Values.QuestList != null)
		{
            foreach (var quest in GameVars.Session.MyCharacter.Values.QuestList)
			{
				if (quest.IsTutorial)
				{
					quest.setUnfinished();
				}
			}
            Instance.reloadQuests(GameVars.Session.MyCharacter);
        }
		else
		{
			foreach (string s in getTutorialList())
			{
				BaseQuest.ResetTutorial(s);
			}
		}

		// Helper-button flags are cleared on both paths.
		foreach (string s in getHelperButtons())
		{
			PlayerPrefs.DeleteKey(s);
		}
    }

	#endregion
}
