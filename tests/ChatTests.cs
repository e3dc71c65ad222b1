/*
 * Drives the hosted game through the host's keyboard and a simulated remote client, then checks
 * what the chat window shows and what state chat commands change. Say is the one path into the
 * chat: it types a line into the UI and returns only the text that arrived while it ran. JoinDev,
 * PlayerOf and HostDev build the two-player setups that the rank tests need. Each test first hosts
 * a game and then sends commands in order. Later asserts depend on earlier commands, so steps
 * can't be reordered freely: for example, the durability checks assume the previous command's
 * change.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every test starts from Harness.HostGame, either directly, through HostDev, or through
    /// CombatTests.Ready wrapping HostDev. The tests read shared static state such as
    /// WindowChat.Instance, GameVars and Host.Player.
    /// </summary>
    public class ChatTests
    {
        /// <summary>Opens the chat window with Enter, types the line into ChatInput and sends it with Enter.</summary>
        internal static string Say(string line)
        {
            // Clearing the text first means the returned string holds only replies to this line,
            // so a Contains check can't match an answer left over from an earlier command.
            WindowChat.Instance.TextMessages.text = "";
            Host.Player.Execute("key Return");
            // One frame lets the Enter press take effect before the input field is typed into.
            Host.Player.Frame();
            Host.Player.Execute("type ChatInput " + line);
            Host.Player.Execute("key Return");
            // The text is read after three frames, so only replies that reach the window within
            // them are returned.
            Host.Player.RunFrames(3);
            return WindowChat.Instance.TextMessages.text;
        }

        /// <summary>A remote client joins the hosted game; its machine, once it controls its player, asks for developer access.</summary>
        internal static BoltConnection JoinDev(string name = "DevPlayer")
        {
            Harness.Typed("remote join " + name, "wait 2");
            // The newest connection is taken as the one just joined, which holds only if nothing
            // else connects in between.
            return BoltNetwork.connections.Last();
        }

        /// <summary>
        /// Maps a connection to the player its character controls, through the session's character
        /// for that connection.
        /// </summary>
        static global::Player PlayerOf(BoltConnection c) => GameVars.Session.getCharacter(c).MyPlayer;

        /// <summary>The host plays DevPlayer (its own request for developer access is granted); a remote Hero asks too and stays a user.</summary>
        internal static global::Player HostDev(out BoltConnection c)
        {
            global::Player dev = Harness.HostGame("DevPlayer");
            c = JoinDev("Hero");
            // Checks both ranks in one tuple compare: the host's DevPlayer gets Developer, while
            // the remote Hero asked for the same access and got User.
            Assert.Equal((EServerRank.Developer, EServerRank.User), (GameVars.Account.getRank(dev), GameVars.Account.getRank(c)));
            return dev;
        }

        [Fact]
        public void HostSendsChatAndEveryoneReceivesItWithTheOwnerRank()
        {
            Harness.HostGame();
            BoltConnection dev = JoinDev();
            string chat = Say("hello there");
            // The host's line must carry this colour tag in front of the name, and the client's
            // line below must not carry the one checked at 780.
            Assert.Contains("[<color=#ff0000>", chat);
            Assert.Contains("[Hero]: hello there", chat);
            Assert.True(WindowChat.Instance.MessageContainer.activeSelf);
            // The client must have been sent the same line as an EventChatServerMessage, with the
            // Owner rank sent as an int. Name, rank and text are compared as one tuple.
            Assert.Contains(dev.Outbox.OfType<EventChatServerMessage>(), m => (m.Name, m.Rank, m.Text) == ("Hero", (int)EServerRank.Owner, "hello there"));
            // A client's character named DevPlayer asks for developer access too, and stays a user.
            Harness.Typed("remote say DevPlayer hi back", "wait 2");
            Assert.DoesNotContain("[<color=#ff0080>", WindowChat.Instance.TextMessages.text);
            Assert.Contains("[DevPlayer]: hi back", WindowChat.Instance.TextMessages.text);
            // The rank is read again after the client has spoken, so a request made at that point
            // is shown not to change it.
            Assert.Equal(EServerRank.User, GameVars.Account.getRank(dev));
            // A line that comes while the chat is open leaves the messages shown as long as it stays open.
            Host.Player.Execute("key Return");
            // The wait is ShowDuration plus one second, turned into frames. If ShowDuration were 5
            // s and FrameTime 0.02 s, this would be (int)(6 / 0.02) = 300 frames, past the point
            // where the messages would otherwise hide.
            Harness.Typed("remote say DevPlayer still there", "wait " + (int)((WindowChat.Instance.ShowDuration + 1) / PlayerLoopRunner.FrameTime));
            Assert.True(WindowChat.Instance.MessageContainer.activeSelf);
        }

        [Fact]
        public void HostRankCommandsAnswerInTheChatWindow()
        {
            global::Player me = Harness.HostGame("Aria");
            // Its own request for developer access is refused by name: the developer commands stay unknown, /time only reads out.
            foreach (string line in new[] { "/pl xp 150", "/item create HealPotion0 3", "/mob spawn ZombieK1 3", "/biome info", "/tpb 1 0", "/tp to Aria", "/cinematic rotate 2.5", "/god", "/pvpon all" })
                Assert.Contains("Command [<b>" + line.Split(' ')[0].Substring(1) + "</b>] not found!", Say(line));
            // Both replies only need to contain "Time: ". Together with the refused developer
            // access, "/time set" is expected here to read the time out instead of changing it.
            Assert.Contains("Time: ", Say("/time"));
            Assert.Contains("Time: ", Say("/time set 18:30"));
            // Being refused developer access leaves the host's Owner rank in place.
            Assert.Equal(EServerRank.Owner, GameVars.Account.getRank(me));
            string list = Say("/list");
            Assert.Contains("Players online:", list);
            Assert.Contains("Aria", list);
            Assert.Contains("Started world saving process!", Say("/save"));
            Assert.Contains("Saved world!", Say("/save forced"));
            Assert.Contains("Mute/Unmute command is not implemented yet.", Say("/mute Aria"));
            Assert.Contains("Mute/Unmute command is not implemented yet.", Say("/unmute Aria"));
            // A bare /kick answers with its usage text rather than acting.
            Assert.Contains("/kick [name]", Say("/kick"));
            Assert.Contains("You cannot kick yourself from the server!", Say("/kick Aria"));
            Assert.Contains("Could not find player [<b>Nobody</b>]!", Say("/kick Nobody"));
            BoltConnection dev = JoinDev();
            // Joining is what puts DevPlayer on the /list; before that the list held only the
            // host, Aria.
            Assert.Contains("DevPlayer", Say("/list"));
            Say("/kick DevPlayer");
            // The kick is checked through the client's connection state rather than through a chat
            // reply.
            Assert.False(dev.IsConnected);
        }

        [Fact]
        public void ShowHideRespawnRefreshAndUnstuckWorkOnTheHostsOwnPlayer()
        {
            global::Player me = Harness.HostGame();
            Say("/hidenames");
            Assert.True(EntityManager.Instance.HideNames);
            Say("/shownames");
            Assert.False(EntityManager.Instance.HideNames);
            // /hide and /show are observed through the MeshRenderer on the player's child named
            // Render.
            MeshRenderer r = me.transform.Find("Render").GetComponent<MeshRenderer>();
            Say("/hide");
            Assert.False(r.enabled);
            Say("/show");
            Assert.True(r.enabled);
            Say("/hide");
            // /showall must also re-enable a player that /hide switched off just before.
            Say("/showall");
            Assert.True(r.enabled);

            Vector3 before = me.Position;
            Say("/unstuck");
            Host.Player.RunFrames(3);
            // After the extra frames, /unstuck may have moved the player up to 10 units on x and
            // z. The 0.01 margin allows for float rounding at the edge.
            Assert.InRange(me.Position.x, before.x - 10.01f, before.x + 10.01f);
            Assert.InRange(me.Position.z, before.z - 10.01f, before.z + 10.01f);

            Say("/respawn");
            // /respawn is checked through the player being dead.
            Assert.True(me.IsDead);
        }

        [Fact]
        public void DevPlayerGetsDeveloperRankForGodBanPvpTimeAndCamera()
        {
            // Here devP is the host's own player, and me is the remote Hero's player, found
            // through its connection.
            global::Player devP = HostDev(out BoltConnection hero), me = PlayerOf(hero);

            // With a name, /god acts on that player. Without one, as at 851, it acts on the
            // caller.
            Assert.Contains("[<b>Hero</b>] is now in god mode!", Say("/god Hero"));
            Assert.True(me.IsInvulnerable);
            Say("/ungod Hero");
            Assert.False(me.IsInvulnerable);
            Assert.Contains("You are now in god mode!", Say("/god"));
            Assert.True(devP.IsInvulnerable);

            Assert.Contains("Ban/Unban command is not implemented yet.", Say("/ban Hero"));
            Assert.Contains("Ban/Unban command is not implemented yet.", Say("/unban Hero"));

            Say("/pvpon");
            // /pvpon splits the two players into factions 1 and 2 in no fixed order, so the IDs
            // are sorted before comparing. /pvpoff puts both back in faction 1.
            Assert.Equal(new[] { 1, 2 }, new[] { me.FactionID, devP.FactionID }.OrderBy(f => f));
            Say("/pvpoff");
            Assert.Equal((1, 1), (me.FactionID, devP.FactionID));

            // A time without a colon is accepted: "1330" reads back as 1:30 PM. The \s in the
            // pattern allows whatever whitespace the time format puts before PM.
            Assert.Contains("Set time to", Say("/time set 1330"));
            Assert.Matches(@"Time: 1:30\sPM", Say("/time"));
            Assert.Contains("The hour parameter cannot be greater than 23", Say("/time set 25:00"));
            Assert.Contains("Invalid time parameter!", Say("/time set x"));
            Assert.Contains("Use the format /time set [time]!", Say("/time set"));
            Assert.Contains("Added [<b>60</b>] seconds", Say("/time add 60"));
            Assert.Contains("Factor needs to be positive!", Say("/time add -5"));
            Assert.Contains("Set day and night cycle speed factor to [<b>5</b>]!", Say("/time setspeed 5"));
            Assert.Contains("Factor needs to be between 0 and 99!", Say("/time setspeed 100"));
            Assert.Contains("Unknown subcommand [<b>fly</b>]!", Say("/time fly"));
            // Setting the time again shows that the earlier "/time add" and "setspeed" don't stop
            // a later set from landing on an exact time.
            Say("/time set 18:30");
            Assert.Matches(@"Time: 6:30\sPM", Say("/time"));
            Say("/ungod");
            Assert.False(devP.IsInvulnerable);

            Assert.Contains("/cinematic rotate [number]", Say("/cinematic"));
            Say("/cinematic rotate 2.5");
            // The rotate speed lands on the CameraRotator component of the main camera.
            Assert.Equal(2.5f, Camera.main.GetComponent<CameraRotator>().Speed);
            Assert.Contains("Removed all active cinemtatic effects.", Say("/cinematic stopeffects"));
        }

        [Fact]
        public void DevPlayerTeleportsToPlayersAndBiomes()
        {
            global::Player devP = HostDev(out BoltConnection hero), me = PlayerOf(hero);

            Assert.Contains("/tp to [player]", Say("/tp"));
            // Two names without "to" between them is rejected as wrong use.
            Assert.Contains("Wrong use of /tp-command!", Say("/tp Hero DevPlayer"));
            Assert.Contains("Could not find player [<b>Nobody</b>]!", Say("/tp to Nobody"));
            Assert.Contains("Successfully teleported to [<b>Hero</b>]!", Say("/tp to Hero"));
            Host.Player.RunFrames(3);
            // Positions are compared after rounding to one decimal place, because the teleport is
            // not required to land exactly on the target.
            Assert.Equal(me.Position.x, devP.Position.x, 1);
            Assert.Contains("Successfully teleported all players to [<b>DevPlayer</b>]!", Say("/tp all to DevPlayer"));

            Assert.Contains("/tpb [x] [y]", Say("/tpb"));
            // Biome coordinates must lie between -99 and 99, so 100 is rejected.
            Assert.Contains("Biome coords need to be inbetween -99 and 99!", Say("/tpb 100 0"));
            Assert.Contains("X-Coord is invalid!", Say("/tpb a 0"));
            Assert.Contains("Wrong use of /tpb-command!", Say("/tpb 1"));
            Assert.Contains("Successfully teleported to biome at [<b>1</b>]/[<b>0</b>]!", Say("/tpb 1 0"));
            Host.Player.RunFrames(3);
            // The teleport is checked by mapping the new x position back to a biome ID, which must
            // be the 1 that was asked for.
            Assert.Equal(1, TalDoriaWorldGen.TransformWorldCoordToBiomeID(devP.Position.x));
            Assert.Contains("Successfully teleported [<b>Hero</b>] to biome at", Say("/tpb Hero to 0 1 r"));

            Assert.Contains("Biome-Type: ", Say("/biome info"));
            Assert.Contains("Unknown subcommand [<b>x</b>].", Say("/biome x"));
            Assert.Contains("You need to be in a dungeon to use this commmand!", Say("/biome tpood"));
            // POI IDs run from 0 to 56, so 57 is the first one out of range.
            Assert.Contains("ID need to be in range of 0 - 56!", Say("/biome tppoi 57"));
            Assert.Contains("Invalid id parameter!", Say("/biome tpdungeon"));
            Assert.Contains("ID need to be positive!", Say("/biome tpdungeon -1"));

            // In a nearby biome with a dungeon and a POI: its POI list, that POI, the dungeon's entrance and the biomes around it.
            WorldBiomeBase biome = Enumerable.Range(0, 16).Select(i => TalDoriaWorldGen.getBiomeAt((short)(i / 4), (short)(i % 4)))
                .First(b => b.getDungeonIDList().Length > 0 && b.HugeObjectsDefinitions.Any(h => h.ObjectID >= 200));
            // The coordinates are kept as "x,y" for the search reply at 931, and the comma is
            // turned into a space for the /tpb arguments.
            string at = biome.BiomeCoord.X + "," + biome.BiomeCoord.Y;
            Say("/tpb " + at.Replace(',', ' '));
            Host.Player.RunFrames(3);
            Assert.Same(biome, TalDoriaWorldGen.getBiomeFromPosition(devP.Position));
            Assert.Contains("POI-List for [" + biome.BiomeType + "]:", Say("/biome poilist"));
            WorldBiomeBase.HugeObjectDefinition poi = biome.HugeObjectsDefinitions.First(h => h.ObjectID >= 200);
            // A POI is addressed by its ObjectID minus 200, so ObjectID 203 becomes "/biome tppoi
            // 3".
            Assert.Contains("Successfully teleported to POI!", Say("/biome tppoi " + (poi.ObjectID - 200)));
            Host.Player.RunFrames(3);
            // The POI's position is relative to the biome, so the expected x is the biome position
            // plus the POI offset.
            Assert.Equal((biome.BiomePosition + poi.Position).x, devP.Position.x, 1);
            string[] dungeons = biome.getDungeonIDList();
            // Asking for index Length, one past the last, must name Length - 1 as the limit.
            Assert.Contains("ID cannot be greater than [<b>" + (dungeons.Length - 1) + "</b>]!", Say("/biome tpdungeon " + dungeons.Length));
            Assert.Contains("Successfully teleported to a dungeon entrance!", Say("/biome tpdungeon 0"));
            Host.Player.RunFrames(3);
            DungeonGeneratorBase dungeon = biome.tryGetDungeon(dungeons[0]);
            // The expected spot is 3.75 units out from the dungeon's biome exit, along the exit
            // direction. The 2D vector's x and y are compared with the player's x and z.
            Vector2 exit = dungeon.BiomeExitPosition + DirectionHelper.getDirVector(dungeon.BiomeExitDirection) * 3.75f;
            Assert.Equal((exit.x, exit.y), (devP.Position.x, devP.Position.z));
            // Searching by the biome's class name must report the coordinates it was teleported
            // to.
            Assert.Contains("] found at [<b>" + at + "</b>]!", Say("/biome search " + biome.GetType().Name));
            Assert.Contains("Could not find any biome with the search string.", Say("/biome search Zzz"));
            Assert.Contains("Radius need to be beteween 1 and 3!", Say("/biome search Jungle 4"));
            Assert.Contains("You need to specify a search string!", Say("/biome search"));
        }

        [Fact]
        public void DevPlayerChangesPlayers()
        {
            global::Player devP = HostDev(out BoltConnection hero), me = PlayerOf(hero);
            Assert.Contains("/pl levelup [?name]", Say("/pl"));
            // Its own player: 150 xp make level 2 with 50 left, which teaches the class skill onto the action bar.
            Say("/pl xp 150");
            // 150 xp gives level 2 with 50 xp left over. Level and xp are compared as one tuple.
            Assert.Equal((2, 50u), ((int)devP.Level, devP.CurrentXP));
            // At least one of the ten action bar slots must hold the class skill ID.
            Assert.Contains(Enumerable.Range(0, 10), i => devP.getActionBarData(i) == "sPal0");
            Say("/pl levelup");
            Assert.Equal(3, (int)devP.Level);
            Say("/pl gold 500");
            Assert.Equal(500, (int)devP.Gold);
            Assert.Contains("You successfully set the level of player [<b>Hero</b>] to level [<b>5</b>]!", Say("/pl level Hero 5"));
            Assert.Equal(5, (int)me.Level);
            Assert.Contains("Level value need to be between 1 and 50!", Say("/pl level Hero 51"));
            Say("/player gold Hero 250");
            Assert.Equal(250, (int)me.Gold);
            // Going from the 250 gold set above to 200 is reported as removing 50, so the gold
            // command sets an amount and reports the difference.
            Assert.Contains("You successfully removed [<b>50</b>] gold from player [<b>Hero</b>]!", Say("/pl gold Hero 200"));
            Assert.Contains("Gold parameter is incorrect!", Say("/pl gold Hero lots"));
            // A subcommand typed without its number is answered, not thrown.
            Assert.Contains("Level parameter is incorrect!", Say("/pl level"));
            Assert.Contains("Number parameter is incorrect!", Say("/pl xp"));
            Assert.Contains("Gold parameter is incorrect!", Say("/pl gold"));
            Assert.Contains("Value parameter is incorrect!", Say("/pl -dur"));
            Assert.Contains("Unknown subcommand [<b>fly</b>].", Say("/pl fly"));
            Assert.Contains("just leveled up to level [<b>6</b>]!", Say("/pl levelup Hero"));
            Assert.Contains("The player [<b>Hero</b>] is level [<b>6</b>]", Say("/pl info Hero"));

            // xp: a share of the level's xp, a drop below zero stops at 0, and a bare number only sets the xp (never a level).
            Assert.Contains("The player [<b>Hero</b>] received", Say("/pl xp Hero 50%"));
            // 50% gives half the xp needed for the next level, truncated to uint to match
            // CurrentXP.
            Assert.Equal((uint)(0.5f * me.XPForLevelUp), me.CurrentXP);
            Assert.Contains("This command will not lower the level of a player.", Say("/pl xp Hero -100000"));
            // A drop far below zero leaves the xp at 0 and does not lower the level, which stays
            // checked by the reply at 969.
            Assert.Equal(0u, me.CurrentXP);
            Assert.Contains("Number parameter is incorrect!", Say("/pl xp Hero much"));

            // Durability: -dur takes points from each piece, +dur hands out points, repair restores all.
            ItemEquipment weapon = me.Equipment.getEquipment(EEquipmentSlot.MainHand);
            Assert.Contains("removed [<b>4</b>] durability points from player [<b>Hero</b>]", Say("/pl -dur Hero 4"));
            // Removing 4 points leaves the weapon at MaxDurability - 4. Adding 3 then leaves it at
            // MaxDurability - 1, which 978 reads from the slot again.
            Assert.Equal(weapon.MaxDurability - 4, weapon.Durability);
            Say("/pl adddur Hero 3");
            Assert.Equal(weapon.MaxDurability - 1, me.Equipment.getEquipment(EEquipmentSlot.MainHand).Durability);
            Assert.Contains("Value need to be greater than 0!", Say("/pl +dur Hero 0"));
            Assert.Contains("Value parameter is incorrect!", Say("/pl remdur Hero five"));
            Assert.Contains("You successfully repair the equipment of the player [<b>Hero</b>]!", Say("/pl repair Hero"));
            Assert.Equal(weapon.MaxDurability, me.Equipment.getEquipment(EEquipmentSlot.MainHand).Durability);

            // Health is dropped to 1 first, so that a full bar afterwards shows regen actually
            // restored it.
            me.HealthStat.CurrentValue = 1f;
            Say("/pl regen Hero");
            Assert.Equal(me.HealthStat.Value, me.HealthStat.CurrentValue);
            Assert.Contains("You successfully enraged the player [<b>Hero</b>]!", Say("/pl enrage Hero"));
            Assert.Equal(me.AdrenalineStat.Value, me.AdrenalineStat.CurrentValue);

            // fullequip: Common up to Epic, by letter or enum name; then the whole set, both rings included.
            Assert.Contains("You need to specify a rarity!", Say("/pl fullequip"));
            Assert.Contains("The rarity is invalid!", Say("/pl fullequip shiny"));
            Assert.Contains("Equipment rarity need to be at least common!", Say("/pl fullequip junk"));
            Assert.Contains("Legendary equipment is not supported yet!", Say("/pl fullequip a"));
            // The letter r selects Rare, and the target's name follows the rarity.
            Assert.Contains("You successfully equipped the player [<b>Hero</b>] with [<b>Rare</b>] equipment!", Say("/pl fullequip r Hero"));
            foreach (EEquipmentSlot slot in new[] { EEquipmentSlot.Head, EEquipmentSlot.Chest, EEquipmentSlot.MainHand, EEquipmentSlot.Amulet, EEquipmentSlot.Ring })
                Assert.Equal(EItemRarity.Rare, me.Equipment.getEquipment(slot).Rarity);

            // equipleg (not in the help): the caller's class set and its legendary weapon.
            Say("/pl equipleg");
            // equipleg acts on the caller, DevPlayer, not on Hero: its head piece and legendary
            // weapon are checked by item ID.
            Assert.Equal(("HeadKnightOrange1_0", "LegSword"), (devP.Equipment.getEquipment(EEquipmentSlot.Head).ID, devP.Equipment.getEquipment(EEquipmentSlot.MainHand).ID));
            Say("/pl die Hero");
            Assert.True(me.IsDead);
            // Renaming is checked through its reply only.
            Assert.Contains("The player [<b>DevPlayer</b>] is now known as [<b>Dev2</b>]!", Say("/pl rename DevPlayer Dev2"));
        }

        [Fact]
        public void DevPlayerSpawnsMobsAndItems()
        {
            global::Player devP = CombatTests.Ready(HostDev(out BoltConnection hero));
            // A zombie beside the player goes for it; potions and equipment go into the bag; a gold drop is picked up with F.
            Assert.Contains("Succesfully spawned a mob!", Say("/mob spawn ZombieK1 3"));
            Mob zombie = Object.FindObjectsOfType<Mob>().Single(m => m.name.StartsWith("ZombieK1"));
            // The frame count covers 8 seconds of play, so the zombie has time to pick a target
            // and land a hit.
            Host.Player.RunFrames((int)(8f / PlayerLoopRunner.FrameTime));
            // The player is cast to Living so both tuples have the same element types for
            // Assert.Equal.
            Assert.Equal((3, (Living)devP), ((int)zombie.Level, zombie.BrainAggro.Target));
            Assert.True(devP.HealthStat.CurrentValue < devP.HealthStat.Value);
            Assert.Contains("Successfully added", Say("/item create HealPotion0 3"));
            // Adding 3 must bring the count to 8, so the bag is expected to hold 5 of them
            // beforehand, from the setup.
            Assert.Equal(8, devP.Backpack.CountItem("HealPotion0"));
            Assert.Contains("Succesfully spawned a mob!", Say("/mob spawn SkeletonK1"));
            Assert.Contains("Need to specify a mob-dbid!", Say("/mob spawn"));
            Assert.Contains("Destroyed all mobs!", Say("/mob removeall"));
            Assert.Contains("Unknown subcommand [<b>x</b>].", Say("/mob x"));
            Assert.Contains("Invalid level parameter!", Say("/mob spawn SkeletonK1 high"));
            Assert.Contains("Invalid stage parameter!", Say("/mob spawn SkeletonK1 3 huge"));
            Assert.Contains("Need to specify a search string!", Say("/mob search"));
            Assert.Contains("Was not able to find any mob id!", Say("/mob search Zzz"));
            string mobs = Say("/mob search Skeleton");
            // The first page lists five Skeleton IDs and then "...". Page 1, checked at 1029,
            // begins with "..." instead.
            Assert.Matches(@"Found \[<b>\d+</b>\] mobs: Skeleton\w+(, Skeleton\w+){4}\.\.\.", mobs);
            Assert.Matches(@"mobs: \.\.\., Skeleton", Say("/mob search Skeleton 1"));
            Assert.Contains("The page you choosed is empty!", Say("/mob search Skeleton 99"));
            Assert.Contains("Page parameter is invalid!", Say("/mob search Skeleton one"));

            Assert.Contains("Need to specify a valid itemid!", Say("/item create"));
            int gold = (int)devP.Gold;
            Assert.Contains("Successfully spawned a drop!", Say("/item spawndrop gold"));
            // The key press returns a frame count, and 60 more frames are run on top of it so the
            // pickup can finish before gold is compared.
            Host.Player.RunFrames(Host.Player.Execute("key F") + 60);
            Assert.True(devP.Gold > gold);
            Assert.Contains("Generator [<b>x</b>] is invalid!", Say("/item spawndrop x"));
            Assert.Contains("Need to specify a valid generator!", Say("/item spawndrop"));
            Assert.Contains("Need to specify a help category!", Say("/item help"));
            Assert.Contains("Item count is invalid!", Say("/item create Potato many"));
            // Each category given without an ID must still add an item to the bag.
            foreach (string kind in new[] { "equipment", "gem", "resource" })
                Assert.Contains("Successfully added [<b>", Say("/item create " + kind));
            Assert.Contains("Need to specify a valid itemid!", Say("/item spawndrop itemdb Nothing"));
            Assert.Contains("Successfully spawned a drop!", Say("/item spawndrop itemdb Potato"));
            Assert.Matches(@"Found \[<b>\d+</b>\] items: .*Potato", Say("/item search Potato"));
            Assert.Contains("Was not able to find any item id!", Say("/item search Zzz"));
            Assert.Contains("Page parameter is invalid!", Say("/item search Potato one"));
            Assert.Contains("The page you choosed is empty!", Say("/item search Potato 99"));
            Assert.Contains("Config for gem not implemented yet.", Say("/item help gem"));
            Assert.Contains("Unknown help category [<b>x</b>]!", Say("/item help x"));

            // /refresh (User) resends the player's own inventory on the game data channel.
            hero.Outbox.Clear();
            // Hero's machine sends /refresh. The outbox was cleared just before, so any game-data
            // stream found there was sent in answer to it.
            Harness.Typed("remote say Hero /refresh", "wait 1");
            Assert.Contains(hero.Outbox.OfType<UdpKit.UdpStreamData>(), d => d.Channel.Equals(MultiplayerGameManager.GameDataChannel));
            Assert.Contains("Unknown subcommand [<b>x</b>]!", Say("/item x"));
        }
    }
}
