using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ChatTests
    {
        /// <summary>Opens the chat window with Enter, types the line into ChatInput and sends it with Enter.</summary>
        internal static string Say(string line)
        {
            WindowChat.Instance.TextMessages.text = "";
            Host.Player.Execute("key Return");
            Host.Player.Frame();
            Host.Player.Execute("type ChatInput " + line);
            Host.Player.Execute("key Return");
            Host.Player.RunFrames(3);
            return WindowChat.Instance.TextMessages.text;
        }

        /// <summary>A remote client named DevPlayer joins the hosted game; its game asks for developer access.</summary>
        internal static BoltConnection JoinDev()
        {
            SessionTests.Typed("remote join DevPlayer", "wait 2");
            return BoltNetwork.connections.Last();
        }

        static global::Player PlayerOf(BoltConnection c) => GameVars.Session.getCharacter(c).MyPlayer;

        /// <summary>The dev client sends a chat line; returns the command responses the server streamed back to it.</summary>
        internal static string Dev(BoltConnection dev, string line)
        {
            dev.Outbox.Clear();
            SessionTests.Typed("remote say DevPlayer " + line, "wait 1");
            var replies = new System.Collections.Generic.List<string>();
            var data = new System.IO.MemoryStream();
            foreach (var d in dev.Outbox.OfType<UdpKit.UdpStreamData>().Where(d => d.Channel.Equals(MultiplayerGameManager.WorldChatChannel)))
            {
                // A chunk: id, chunk number, last chunk number, the whole length (first chunk), its part, then an MD5 (last chunk).
                var ms = new System.IO.MemoryStream(d.Data) { Position = 4 };
                ushort n = CUtils.ReadFromStreamUShort(ms), last = CUtils.ReadFromStreamUShort(ms);
                if (n == 0) CUtils.ReadFromStreamInt(ms);
                data.Write(CUtils.ReadFromStreamByteArray(ms));
                if (n != last) continue;
                // The whole response: a version byte and the text.
                data.Position = 1;
                replies.Add(CUtils.ReadFromStreamString(data));
                data = new System.IO.MemoryStream();
            }
            return string.Join("\n", replies);
        }

        [Fact]
        public void HostSendsChatAndEveryoneReceivesItWithTheOwnerRank()
        {
            Harness.HostGame();
            BoltConnection dev = JoinDev();
            string chat = Say("hello there");
            Assert.Contains("[<color=#ff0000>", chat);
            Assert.Contains("[Hero]: hello there", chat);
            Assert.True(WindowChat.Instance.MessageContainer.activeSelf);
            Assert.Contains(dev.Outbox.OfType<EventChatServerMessage>(), m => (m.Name, m.Rank, m.Text) == ("Hero", (int)EServerRank.Owner, "hello there"));
            SessionTests.Typed("remote say DevPlayer hi back", "wait 2");
            Assert.Contains("[<color=#ff0080>", WindowChat.Instance.TextMessages.text);
            Assert.Contains("[DevPlayer]: hi back", WindowChat.Instance.TextMessages.text);
        }

        [Fact]
        public void HostRankCommandsAnswerInTheChatWindow()
        {
            global::Player me = Harness.HostGame();
            Assert.Contains("Command [<b>god</b>] not found!", Say("/god"));
            Assert.Contains("Time: ", Say("/time"));
            Assert.Contains("Time: ", Say("/time set 10:00"));
            string list = Say("/list");
            Assert.Contains("Players online:", list);
            Assert.Contains("Hero", list);
            Assert.Contains("Started world saving process!", Say("/save"));
            Assert.Contains("Saved world!", Say("/save forced"));
            Assert.Contains("Mute/Unmute command is not implemented yet.", Say("/mute Hero"));
            Assert.Contains("Mute/Unmute command is not implemented yet.", Say("/unmute Hero"));
            Assert.Contains("/kick [name]", Say("/kick"));
            Assert.Contains("You cannot kick yourself from the server!", Say("/kick Hero"));
            Assert.Contains("Could not find player [<b>Nobody</b>]!", Say("/kick Nobody"));
            BoltConnection dev = JoinDev();
            Assert.Contains("DevPlayer", Say("/list"));
            Say("/kick DevPlayer");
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
            MeshRenderer r = me.GetComponentInChildren<MeshRenderer>() ?? Scenes_Renderer(me);
            Say("/hide");
            Assert.False(r.enabled);
            Say("/showall");
            Assert.True(r.enabled);

            Vector3 before = me.Position;
            Say("/unstuck");
            Host.Player.RunFrames(3);
            Assert.InRange(me.Position.x, before.x - 10.01f, before.x + 10.01f);
            Assert.InRange(me.Position.z, before.z - 10.01f, before.z + 10.01f);

            Say("/respawn");
            Assert.True(me.IsDead);
        }

        static MeshRenderer Scenes_Renderer(global::Player me) => Host.Scenes.Make<MeshRenderer>("Body", me.transform);

        [Fact]
        public void DevPlayerGetsDeveloperRankForGodBanPvpAndTime()
        {
            global::Player me = Harness.HostGame();
            BoltConnection dev = JoinDev();
            Assert.Equal(EServerRank.Developer, GameVars.Account.getRank(dev));
            global::Player devP = PlayerOf(dev);

            Assert.Contains("[<b>Hero</b>] is now in god mode!", Dev(dev, "/god Hero"));
            Assert.True(me.IsInvulnerable);
            Dev(dev, "/ungod Hero");
            Assert.False(me.IsInvulnerable);
            Assert.Contains("You are now in god mode!", Dev(dev, "/god"));
            Assert.True(devP.IsInvulnerable);

            Assert.Contains("Ban/Unban command is not implemented yet.", Dev(dev, "/ban Hero"));
            Assert.Contains("Ban/Unban command is not implemented yet.", Dev(dev, "/unban Hero"));

            Dev(dev, "/pvpon");
            Assert.Equal(new[] { 1, 2 }, new[] { me.FactionID, devP.FactionID }.OrderBy(f => f));
            Dev(dev, "/pvpoff");
            Assert.Equal((1, 1), (me.FactionID, devP.FactionID));

            Assert.Contains("Set time to", Dev(dev, "/time set 1330"));
            Assert.Matches(@"Time: 1:30\sPM", Dev(dev, "/time"));
            Assert.Contains("The hour parameter cannot be greater than 23", Dev(dev, "/time set 25:00"));
            Assert.Contains("Invalid time parameter!", Dev(dev, "/time set x"));
            Assert.Contains("Use the format /time set [time]!", Dev(dev, "/time set"));
            Assert.Contains("Added [<b>60</b>] seconds", Dev(dev, "/time add 60"));
            Assert.Contains("Factor needs to be positive!", Dev(dev, "/time add -5"));
            Assert.Contains("Set day and night cycle speed factor to [<b>5</b>]!", Dev(dev, "/time setspeed 5"));
            Assert.Contains("Factor needs to be between 0 and 99!", Dev(dev, "/time setspeed 100"));
            Assert.Contains("Unknown subcommand [<b>fly</b>]!", Dev(dev, "/time fly"));
        }

        [Fact]
        public void DevPlayerTeleportsToPlayersAndBiomes()
        {
            global::Player me = Harness.HostGame();
            BoltConnection dev = JoinDev();
            global::Player devP = PlayerOf(dev);

            Assert.Contains("/tp to [player]", Dev(dev, "/tp"));
            Assert.Contains("Wrong use of /tp-command!", Dev(dev, "/tp Hero DevPlayer"));
            Assert.Contains("Could not find player [<b>Nobody</b>]!", Dev(dev, "/tp to Nobody"));
            Assert.Contains("Successfully teleported to [<b>Hero</b>]!", Dev(dev, "/tp to Hero"));
            Host.Player.RunFrames(3);
            Assert.Equal(me.Position.x, devP.Position.x, 1);
            Assert.Contains("Successfully teleported all players to [<b>DevPlayer</b>]!", Dev(dev, "/tp all to DevPlayer"));

            Assert.Contains("/tpb [x] [y]", Dev(dev, "/tpb"));
            Assert.Contains("Biome coords need to be inbetween -99 and 99!", Dev(dev, "/tpb 100 0"));
            Assert.Contains("X-Coord is invalid!", Dev(dev, "/tpb a 0"));
            Assert.Contains("Wrong use of /tpb-command!", Dev(dev, "/tpb 1"));
            Assert.Contains("Successfully teleported to biome at [<b>1</b>]/[<b>0</b>]!", Dev(dev, "/tpb 1 0"));
            Host.Player.RunFrames(3);
            Assert.Equal(1, TalDoriaWorldGen.TransformWorldCoordToBiomeID(devP.Position.x));
            Assert.Contains("Successfully teleported [<b>Hero</b>] to biome at", Dev(dev, "/tpb Hero to 0 1 r"));

            Assert.Contains("Biome-Type: ", Dev(dev, "/biome info"));
            Assert.Contains("Unknown subcommand [<b>x</b>].", Dev(dev, "/biome x"));
            Assert.Contains("You need to be in a dungeon to use this commmand!", Dev(dev, "/biome tpood"));
            Assert.Contains("ID need to be in range of 0 - 56!", Dev(dev, "/biome tppoi 57"));
            Assert.Contains("Invalid id parameter!", Dev(dev, "/biome tpdungeon"));
            Assert.Contains("ID need to be positive!", Dev(dev, "/biome tpdungeon -1"));

            // In a nearby biome with a dungeon and a POI: its POI list, that POI, the dungeon's entrance and the biomes around it.
            WorldBiomeBase biome = Enumerable.Range(0, 16).Select(i => TalDoriaWorldGen.getBiomeAt((short)(i / 4), (short)(i % 4)))
                .First(b => b.getDungeonIDList().Length > 0 && b.HugeObjectsDefinitions.Any(h => h.ObjectID >= 200));
            string at = biome.BiomeCoord.X + "," + biome.BiomeCoord.Y;
            Dev(dev, "/tpb " + at.Replace(',', ' '));
            Host.Player.RunFrames(3);
            Assert.Same(biome, TalDoriaWorldGen.getBiomeFromPosition(devP.Position));
            Assert.Contains("POI-List for [" + biome.BiomeType + "]:", Dev(dev, "/biome poilist"));
            WorldBiomeBase.HugeObjectDefinition poi = biome.HugeObjectsDefinitions.First(h => h.ObjectID >= 200);
            Assert.Contains("Successfully teleported to POI!", Dev(dev, "/biome tppoi " + (poi.ObjectID - 200)));
            Host.Player.RunFrames(3);
            Assert.Equal((biome.BiomePosition + poi.Position).x, devP.Position.x, 1);
            string[] dungeons = biome.getDungeonIDList();
            Assert.Contains("ID cannot be greater than [<b>" + (dungeons.Length - 1) + "</b>]!", Dev(dev, "/biome tpdungeon " + dungeons.Length));
            Assert.Contains("Successfully teleported to a dungeon entrance!", Dev(dev, "/biome tpdungeon 0"));
            Host.Player.RunFrames(3);
            DungeonGeneratorBase dungeon = biome.tryGetDungeon(dungeons[0]);
            Vector2 exit = dungeon.BiomeExitPosition + DirectionHelper.getDirVector(dungeon.BiomeExitDirection) * 3.75f;
            Assert.Equal((exit.x, exit.y), (devP.Position.x, devP.Position.z));
            Assert.Contains("] found at [<b>" + at + "</b>]!", Dev(dev, "/biome search " + biome.GetType().Name));
            Assert.Contains("Could not find any biome with the search string.", Dev(dev, "/biome search Zzz"));
            Assert.Contains("Radius need to be beteween 1 and 3!", Dev(dev, "/biome search Jungle 4"));
            Assert.Contains("You need to specify a search string!", Dev(dev, "/biome search"));
        }

        [Fact]
        public void DevPlayerChangesPlayersMobsItemsAndTheCamera()
        {
            global::Player me = Harness.HostGame();
            BoltConnection dev = JoinDev();

            Assert.Contains("/pl levelup [?name]", Dev(dev, "/pl"));
            Assert.Contains("You successfully set the level of player [<b>Hero</b>] to level [<b>5</b>]!", Dev(dev, "/pl level Hero 5"));
            Assert.Equal(5, (int)me.Level);
            Assert.Contains("Level value need to be between 1 and 50!", Dev(dev, "/pl level Hero 51"));
            Dev(dev, "/player gold Hero 250");
            Assert.Equal(250, (int)me.Gold);
            Assert.Contains("You successfully removed [<b>50</b>] gold from player [<b>Hero</b>]!", Dev(dev, "/pl gold Hero 200"));
            Assert.Contains("Gold parameter is incorrect!", Dev(dev, "/pl gold Hero lots"));
            Assert.Contains("Unknown subcommand [<b>fly</b>].", Dev(dev, "/pl fly"));
            Assert.Contains("just leveled up to level [<b>6</b>]!", Dev(dev, "/pl levelup Hero"));
            Assert.Contains("The player [<b>Hero</b>] is level [<b>6</b>]", Dev(dev, "/pl info Hero"));

            // xp: a share of the level's xp, a drop below zero stops at 0, and a bare number only sets the xp (never a level).
            Assert.Contains("The player [<b>Hero</b>] received", Dev(dev, "/pl xp Hero 50%"));
            Assert.Equal((uint)(0.5f * me.XPForLevelUp), me.CurrentXP);
            Assert.Contains("This command will not lower the level of a player.", Dev(dev, "/pl xp Hero -100000"));
            Assert.Equal(0u, me.CurrentXP);
            Assert.Contains("Number parameter is incorrect!", Dev(dev, "/pl xp Hero much"));

            // Durability: -dur takes points from each piece, +dur hands out points, repair restores all.
            ItemEquipment weapon = me.Equipment.getEquipment(EEquipmentSlot.MainHand);
            Assert.Contains("removed [<b>4</b>] durability points from player [<b>Hero</b>]", Dev(dev, "/pl -dur Hero 4"));
            Assert.Equal(weapon.MaxDurability - 4, weapon.Durability);
            Dev(dev, "/pl adddur Hero 3");
            Assert.Equal(weapon.MaxDurability - 1, me.Equipment.getEquipment(EEquipmentSlot.MainHand).Durability);
            Assert.Contains("Value need to be greater than 0!", Dev(dev, "/pl +dur Hero 0"));
            Assert.Contains("Value parameter is incorrect!", Dev(dev, "/pl remdur Hero five"));
            Assert.Contains("You successfully repair the equipment of the player [<b>Hero</b>]!", Dev(dev, "/pl repair Hero"));
            Assert.Equal(weapon.MaxDurability, me.Equipment.getEquipment(EEquipmentSlot.MainHand).Durability);

            me.HealthStat.CurrentValue = 1f;
            Dev(dev, "/pl regen Hero");
            Assert.Equal(me.HealthStat.Value, me.HealthStat.CurrentValue);
            Assert.Contains("You successfully enraged the player [<b>Hero</b>]!", Dev(dev, "/pl enrage Hero"));
            Assert.Equal(me.AdrenalineStat.Value, me.AdrenalineStat.CurrentValue);

            // fullequip: Common up to Epic, by letter or enum name; then the whole set, both rings included.
            Assert.Contains("You need to specify a rarity!", Dev(dev, "/pl fullequip"));
            Assert.Contains("The rarity is invalid!", Dev(dev, "/pl fullequip shiny"));
            Assert.Contains("Equipment rarity need to be at least common!", Dev(dev, "/pl fullequip junk"));
            Assert.Contains("Legendary equipment is not supported yet!", Dev(dev, "/pl fullequip a"));
            Assert.Contains("You successfully equipped the player [<b>Hero</b>] with [<b>Rare</b>] equipment!", Dev(dev, "/pl fullequip r Hero"));
            foreach (EEquipmentSlot slot in new[] { EEquipmentSlot.Head, EEquipmentSlot.Chest, EEquipmentSlot.MainHand, EEquipmentSlot.Amulet, EEquipmentSlot.Ring })
                Assert.Equal(EItemRarity.Rare, me.Equipment.getEquipment(slot).Rarity);

            // equipleg (not in the help): the caller's class set and its legendary weapon.
            Dev(dev, "/pl equipleg");
            Assert.Equal(("HeadKnightOrange1_0", "LegSword"), (PlayerOf(dev).Equipment.getEquipment(EEquipmentSlot.Head).ID, PlayerOf(dev).Equipment.getEquipment(EEquipmentSlot.MainHand).ID));
            Dev(dev, "/pl die Hero");
            Assert.True(me.IsDead);
            Assert.Contains("The player [<b>DevPlayer</b>] is now known as [<b>Dev2</b>]!", Dev(dev, "/pl rename DevPlayer Dev2"));

            Assert.Contains("Succesfully spawned a mob!", Dev(dev, "/mob spawn SkeletonK1"));
            Assert.Contains("Need to specify a mob-dbid!", Dev(dev, "/mob spawn"));
            Assert.Contains("Destroyed all mobs!", Dev(dev, "/mob removeall"));
            Assert.Contains("Unknown subcommand [<b>x</b>].", Dev(dev, "/mob x"));
            Assert.Contains("Invalid level parameter!", Dev(dev, "/mob spawn SkeletonK1 high"));
            Assert.Contains("Invalid stage parameter!", Dev(dev, "/mob spawn SkeletonK1 3 huge"));
            Assert.Contains("Need to specify a search string!", Dev(dev, "/mob search"));
            Assert.Contains("Was not able to find any mob id!", Dev(dev, "/mob search Zzz"));
            string mobs = Dev(dev, "/mob search Skeleton");
            Assert.Matches(@"Found \[<b>\d+</b>\] mobs: Skeleton\w+(, Skeleton\w+){4}\.\.\.", mobs);
            Assert.Matches(@"mobs: \.\.\., Skeleton", Dev(dev, "/mob search Skeleton 1"));
            Assert.Contains("The page you choosed is empty!", Dev(dev, "/mob search Skeleton 99"));
            Assert.Contains("Page parameter is invalid!", Dev(dev, "/mob search Skeleton one"));

            Assert.Contains("Successfully added", Dev(dev, "/item create Potato 3"));
            Assert.Contains("Need to specify a valid itemid!", Dev(dev, "/item create"));
            Assert.Contains("Successfully spawned a drop!", Dev(dev, "/item spawndrop gold"));
            Assert.Contains("Generator [<b>x</b>] is invalid!", Dev(dev, "/item spawndrop x"));
            Assert.Contains("Item count is invalid!", Dev(dev, "/item create Potato many"));
            foreach (string kind in new[] { "equipment", "gem", "resource" })
                Assert.Contains("Successfully added [<b>", Dev(dev, "/item create " + kind));
            Assert.Contains("Need to specify a valid itemid!", Dev(dev, "/item spawndrop itemdb Nothing"));
            Assert.Contains("Successfully spawned a drop!", Dev(dev, "/item spawndrop itemdb Potato"));
            Assert.Matches(@"Found \[<b>\d+</b>\] items: .*Potato", Dev(dev, "/item search Potato"));
            Assert.Contains("Was not able to find any item id!", Dev(dev, "/item search Zzz"));
            Assert.Contains("Page parameter is invalid!", Dev(dev, "/item search Potato one"));
            Assert.Contains("The page you choosed is empty!", Dev(dev, "/item search Potato 99"));
            Assert.Contains("Config for gem not implemented yet.", Dev(dev, "/item help gem"));
            Assert.Contains("Unknown help category [<b>x</b>]!", Dev(dev, "/item help x"));

            // /refresh (User) resends the player's own inventory on the game data channel.
            dev.Outbox.Clear();
            SessionTests.Typed("remote say DevPlayer /refresh", "wait 1");
            Assert.Contains(dev.Outbox.OfType<UdpKit.UdpStreamData>(), d => d.Channel.Equals(MultiplayerGameManager.GameDataChannel));
            Assert.Contains("Unknown subcommand [<b>x</b>]!", Dev(dev, "/item x"));

            Assert.Contains("/cinematic rotate [number]", Dev(dev, "/cinematic"));
            Dev(dev, "/cinematic rotate 2");
            Assert.Equal(2f, Camera.main.GetComponent<CameraRotator>().Speed);
            Assert.Contains("Removed all active cinemtatic effects.", Dev(dev, "/cinematic stopeffects"));
        }
    }
}
