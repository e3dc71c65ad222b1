/*
 * Runs timed crafting from recipe windows, with the host deciding every outcome. Clients send
 * start and cancel requests to the server. The server or singleplayer host looks up the player's
 * open crafting config, falling back to the player's own recipes. It then schedules a completion
 * call for the recipe's duration plus a half-second movement check, and stores the completion
 * call's id per player in m_playerTimings. Cancelling or moving sets that entry to -1, so the
 * pending completion does nothing. Answers reach OnCraftingAnswer either locally or as an event to
 * the remote player, and they separate the start answer from the completion answer.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Manager("Upgrade Window Manager")]
public class CraftingWindowManager : BaseWindowManager<CraftingWindowManager, CraftingWindowManager.CraftingConfig>
{
    public class CraftingConfig : ISerializable, WindowConfig
    {
        public string WindowName;
        public RecipeCollection Recipes;
        public bool IsNPC;
        public NPCBaseType NPCType;
        public Vector3 Position { get; private set; }
        public Vector3 CraftPosition { get; set; }

        public CraftingConfig() { }
        public CraftingConfig(string windowName, RecipeCollection recipes) : this(windowName, null, recipes) { }
        public CraftingConfig(string windowName, NPCBaseType npc, RecipeCollection recipes)
        {
            WindowName = windowName;
            Recipes = recipes;
            NPCType = npc;
            // Derived from whether an NPC was given; OpenWindow uses it to choose how the title
            // key is localized.
            IsNPC = NPCType != null;
        }
        /// <summary>
        /// Reads the fields in the order Serialize writes them: name, recipes, then the IsNPC flag.
        /// </summary>
        public CraftingConfig(MemoryStream ms)
        {
            WindowName = CUtils.ReadFromStreamString(ms);
            Recipes = new RecipeCollection(ms);
            IsNPC = CUtils.ReadFromStreamBool(ms);
        }
        public void Serialize(MemoryStream ms)
        {
            CUtils.WriteToStream(ms, WindowName);
            Recipes.Serialize(ms);
            CUtils.WriteToStream(ms, IsNPC);
        }
    }

    /// <summary>
    /// Per player, this holds the id of the pending completion call while crafting runs and -1
    /// after a cancel or completion; a missing key also counts as idle.
    /// </summary>
    private Dictionary<Player, int> m_playerTimings;

    public override void OnAwake()
    {
        base.OnAwake();
        m_playerTimings = new Dictionary<Player, int>();
    }

    #region Server Downloading
    protected override byte getGameDataChannelID()
    {
        return MultiplayerGameManager.GAMECHANNEL_ID_CRAFTINGWINDOW;
    }
    protected override void sendClosingEvent(Player p)
    {
        EventCraftingClose e = EventCraftingClose.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
        e.Send();
    }
    /// <summary>
    /// Returns false when the player is already crafting or the recipe is not in the collection.
    /// Otherwise it returns true with craftingTime set to the recipe duration, but crafting only
    /// starts if hasRequirements passes.
    /// </summary>
    private bool PlayerTryToCraft(Player p, string recipeID, out float craftingTime)
    {
        craftingTime = 0;
        CraftingConfig cfg = getConfig(p);
        // With no window registered, as after OpenWindowSelf, the player's own recipe collection
        // is used.
        if (cfg == null)
        {
            cfg = new CraftingConfig("CraftingWindow.Header", p.RecipeCollection);
        }

        // Any value of 0 or more is a pending call id, so a second request during crafting is
        // refused.
        if (m_playerTimings.ContainsKey(p) && m_playerTimings[p] >= 0)
        {
            return false;
        }

        BaseRecipe br = cfg.Recipes.getRecipe(recipeID);
        if (br == null)
        {
            return false;
        }
        craftingTime = br.CraftingDuration;

        if (br.hasRequirements(p))
        {
            CraftRecipe(p, cfg, br);
        }
        return true;
    }    
    #endregion

    #region Direct Stuff
    /// <summary>
    /// Open the crafting window for the current player
    /// </summary>
    public void OpenWindowSelf()
    {
        Player p = EntityManager.getCurrentPlayer();
        // Opens the UI locally only; nothing is added to ListWindows, so no range check applies to
        // this window.
        WindowCrafting.Instance.ShowWindow(UIManager.GetLngInterface("CraftingWindow.Header"), p.RecipeCollection, true);
    }
    public override void OpenWindow(CraftingConfig config)
    {
        // NPC windows show the first line of the NPC's localized name, and other windows use an
        // interface text key.
        WindowCrafting.Instance.ShowWindow(config.IsNPC ? UIManager.GetLngNPCNameOneLine(config.WindowName) : UIManager.GetLngInterface(config.WindowName), config.Recipes, false);
    }
    public override void CloseWindow()
    {
        WindowCrafting.Instance.CloseWindow();
    }
    #endregion

    #region General Window Stuff
    public void CloseAllWindowFrom(NPCBaseType npctype)
    {
        if (!GameVars.Session.IsServerOrSingleplayer || !BoltNetwork.isRunning)
        {
            return;
        }
        // Collects matching players first, because removing from ListWindows inside the foreach
        // over it would throw InvalidOperationException.
        List<Player> players = new List<Player>();
        foreach (KeyValuePair<Player, CraftingConfig> kvp in ListWindows)
        {
            if(kvp.Value.NPCType == npctype)
            {
                players.Add(kvp.Key);
            }
        }
        foreach(Player p in players)
        {
            ListWindows.Remove(p);
            if (EntityManager.getCurrentPlayer() == p)
            {
                CloseWindow();
            }
            else
            {
                sendClosingEvent(p);
            }
        }
    }

    #endregion

    #region Receive Action
    public void CraftRecipe(string recipeID)
    {
        CraftRecipeFor(EntityManager.getCurrentPlayer(), recipeID);
    }
    /// <summary>
    /// On the host, the answer carries craftingProcess false plus the duration so the UI can start
    /// its progress bar. A client only sends the recipe id to the server.
    /// </summary>
    public void CraftRecipeFor(Player p, string recipeID)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            float time;
            bool isSuccess = PlayerTryToCraft(p, recipeID, out time);
            if (p == EntityManager.getCurrentPlayer())
            {
                OnCraftingAnswer(isSuccess, false, time);
            }
            else
            {
                EventCraftingAnswer e = EventCraftingAnswer.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
                e.IsSuccess = isSuccess;
                e.CraftingProcess = false;
                e.Time = time;
                e.Send();
            }
        }
        else
        {
            EventCraftingStart e = EventCraftingStart.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);
            e.RecipeID = recipeID;
            e.Send();
        }
    }
    public void CancelCrafting()
    {
        CancelCrafting(EntityManager.getCurrentPlayer());
    }
    public void CancelCrafting(Player p)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            // -1 no longer matches the pending call's own id, so the completion call returns
            // without effect and the movement check stops at its next tick.
            m_playerTimings[p] = -1;
            if (p == EntityManager.getCurrentPlayer())
            {
                OnCraftingAnswer(false, false, 0);
            }
            else
            {
                EventCraftingAnswer e = EventCraftingAnswer.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
                e.IsSuccess = false;
                e.CraftingProcess = false;
                e.Time = 0;
                e.Send();
            }
        }
        else
        {
            EventCraftingCancel e = EventCraftingCancel.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);
            e.Send();
        }
    }

    /// <summary>
    /// craftingProcess false answers a start or cancel request, and true reports completion. The
    /// progress bar receives the duration on a successful start and 0 in every other case.
    /// </summary>
    public void OnCraftingAnswer(bool isSuccess, bool craftingProcess, float craftingTime)
    {
        WindowCrafting.Instance.setProgressBar(craftingTime);
        if (!craftingProcess)
        {
            if (isSuccess)
            {
                IngameMenuScreen.Instance.PlaySound_CraftingStart();
            }
            else
            {
                IngameMenuScreen.Instance.PlaySound_Fail();
            }
        }
        else
        {
            if (isSuccess)
            {
                WindowCrafting.Instance.updateCurrentRecipe();
                IngameMenuScreen.Instance.PlaySound_CraftingSuccess();
            } 
            else
            {
                IngameMenuScreen.Instance.PlaySound_Fail();
            }
        }
    }
    #endregion

    #region General Use
    public void  CraftRecipe(Player p, CraftingConfig cfg, BaseRecipe br)
    {
        // Records where crafting began; both timed callbacks compare the player's position against
        // this point with a 0.01 unit tolerance.
        cfg.CraftPosition = p.Position;
        int id = SGTimeManager.Instance.addTimedCall(() =>
        {
            // Acts only if this is still the player's registered call: a cancel writes -1, and a
            // later craft overwrites the id.
            if (m_playerTimings[p] != SGTimeManager.Instance.CurrentID)
            {
                return;
            }

            m_playerTimings[p] = -1;
            // Requirements are checked again at completion, so ingredients lost during the wait
            // make the craft fail.
            bool isSuccess = Vector3.Distance(cfg.CraftPosition, p.Position) <= 0.01f && br.hasRequirements(p);
            if (isSuccess)
            {                
                // If removing the ingredients fails, the callback returns without sending any
                // answer.
                if (!p.removeItems(br.IngredientsAsCountedItemList()))
                    return;
                uint xp = br.getRewardXP(p);
                if (xp > 0)
                    p.ReceiveEvent(new ReceiveXPEvent(xp, ECauseReason.Crafting));
                if (br.Type == BaseRecipe.ERecipeType.Upgrade)
                {
                    // An upgrade the player already owns adds nothing further.
                    if (!p.UpgradeContainer.hasUpgrade(br.Result.Name))
                    {
                        ItemUpgrade upgrade = ItemDatabase.Instance.CreateItem(br.Result.Name) as ItemUpgrade;
                        if (upgrade != null)
                        {
                            p.UpgradeContainer.addUpgrade(upgrade);
                            string hex = RarityHelper.getHexFromRarity(upgrade.Rarity);
                            ScreenAnnouncement.Instance.beginAnnouncementCreationFor(p);
                            ScreenAnnouncement.Instance.setAnnouncementText(new LngTextToken("BAMessage.NewUpgradeCrafted").addValue(hex).addValue(upgrade.getNameID(), LngTextToken.EKeyType.Item));
                            ScreenAnnouncement.Instance.endAnnouncementCreation();
                            ReceiveAnnouncement.Instance.AddAnnouncementFor(p, new LngTextToken("BAMessage.NewUpgradeCrafted").addValue(hex).addValue(upgrade.getNameID(), LngTextToken.EKeyType.Item));
                            // A newly crafted upgrade closes the crafting window, notifying the
                            // remote player even if no window entry is recorded.
                            ForceCloseWindowFor(p);
                            p.CreateEffectOnMe("Magic/NewUpgrade", true);
                        }
                    }

                }
                else
                {
                    CountedItem ci = br.getResultItem();
                    // When the backpack has no room, the result is spawned as a drop for the
                    // player instead.
                    if (p.Backpack.hasSpace(ci))
                    {
                        p.receiveItem(ci, ECauseReason.Crafting);
                    }
                    else
                    {
                        BaseManager<DropManager>.Instance.SpawnDropForPlayer(p, ci);
                    }
                }

            }
            if (p == EntityManager.getCurrentPlayer())
            {
                OnCraftingAnswer(isSuccess, true, 0);
            }
            else
            {
                EventCraftingAnswer e = EventCraftingAnswer.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
                e.IsSuccess = isSuccess;
                e.CraftingProcess = true;
                e.Time = 0;
                e.Send();
            }
        }, Mathf.Max(0, br.CraftingDuration), false);
        // The id is known only after scheduling, so it is stored here and read later by the
        // callback.
        m_playerTimings[p] = id;
        // Movement watchdog that runs every 0.5 s. For a 3 s recipe it checks at 0.5 s, 1.0 s and
        // so on, and a move of 0.01 units or more cancels the craft. It stops once the completion
        // call sets the entry to -1.
        SGTimeManager.Instance.addTimedCall(() =>
        {
            if (m_playerTimings[p] < 0)
            {
                return;
            }
            if (Vector3.Distance(cfg.CraftPosition, p.Position) >= 0.01f)
            {
                CancelCrafting(p);
            }
            else
            {
                // Passes its own id back with 0.5 so that the check runs again half a second
                // later.
                SGTimeManager.Instance.setTimedCall(SGTimeManager.Instance.CurrentID, 0.5f);
            }
        }, 0.5f, false);
    }
    #endregion

    #region Private Functions
    private void rewardPlayerWithXP()
    { }
    #endregion
}
