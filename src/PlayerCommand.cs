/*
 * Implements the Developer-rank "pl"/"player" command, which changes a player's name, level, xp,
 * gold, equipment durability, health, adrenaline or gear, or reports level and xp. Execute
 * switches on the first word. Most subcommands take an optional player name before their value and
 * resolve it with TryGetPlayer, and numeric values are parsed by setValue, which is also given the
 * player's current amount. After changes that clients display, the code sends character or
 * inventory updates through MultiplayerGameManager. setFullEquip, setEquipment and addEquipment
 * generate gear and equip it, replacing whatever occupies each slot except for the second ring.
 */
using System.Text;
using UnityEngine;

[ChatCommandAttribute(new []{ "pl", "player" }, "Make changes to a player.", EServerRank.Developer)]
public class PlayerCommand : BaseChatCommand
{ 
    public PlayerCommand()
    {
    }

    protected override void Execute(string[] args)
    {
        if (args.Length == 0)
        {
            var helpText = new StringBuilder();
            helpText.AppendLine("/{0} rename [oldname] [newname]");
            helpText.AppendLine("/{0} levelup [?name]");
            helpText.AppendLine("/{0} level [?name] [number]");
            helpText.AppendLine("/{0} xp [?name] [number]");
            helpText.AppendLine("/{0} gold [?name] [number]");
            helpText.AppendLine("/{0} (+dur/adddur/adddurability) [?name] [number]");
            helpText.AppendLine("/{0} (-dur/remdur/remdurability) [?name] [number]");
            helpText.AppendLine("/{0} regen [?name]");
            helpText.AppendLine("/{0} repair [?name]");
            helpText.AppendLine("/{0} enrage [?name] (only knights!)");
            helpText.AppendLine("/{0} die [?name]");
            helpText.AppendLine("/{0} fullequip [rarity] [?name]");
            helpText.AppendLine("/{0} info [?name]");
            SendResponse(helpText.ToString(), CurCommand);

            return;
        }

        switch (args[0])
        {
            case "rename":
            case "name":
                { 
                    // rename needs exactly the old and the new name. The new name is checked with
                    // CUtils.isValidName before the player is looked up, so an invalid name is
                    // refused even for an unknown player.
                    if (args.Length != 3)
                    {
                        SendErrorResponse("Use: /{0} rename [oldname] [newname]", CurCommand);
                        return;
                    }

                    if (!CUtils.isValidName(args[2]))
                    {
                        SendErrorResponse("New name is not valid!", CurCommand);
                        return;
                    }

                    Player p = getPlayer(args[1]);
                    if (p == null) return;

                    p.PlayerName = args[2];

                    // args[1] supplies the old name because PlayerName has already been
                    // overwritten; this case itself sends no character update.
                    SendResponse("The player {0} is now known as {1}!", args[1], p.PlayerName);
                }
                break; 

            case "levelup": 
                {
                    // When TryGetPlayer fails, the command returns without a further message from
                    // this case.
                    if (!TryGetPlayer(args, 1, 2, out Player player)) return;

                    if (player.Level >= player.MaxLevel)
                    {
                        SendErrorResponse("The player {0} is already at max level!", player.PlayerName);
                        return;
                    }

                    // Granting RemainingXP through receiveXP raises the level through the normal
                    // xp path rather than through a direct setLevel call.
                    player.receiveXP(player.RemainingXP);
                    SendResponse("The player {0} just leveled up to level {1}!", player.PlayerName, player.Level);
                }
                break;

            case "level": 
                {
                    if (!TryGetPlayer(args, 1, 3, out Player player)) return;

                    // The value is the last word: args[2] when a name is given, otherwise args[1].
                    // The player's current level is passed to setValue along with the value.
                    if (args.Length < 2 || !setValue(out int newLevel, args.Length >= 3 ? args[2] : args[1], (int)player.Level, 0, true, false))
                    {
                        SendErrorResponse("Level parameter is incorrect!"); return;
                    }

                    // Levels outside 1 to 50 are refused, and asking for the level the player
                    // already has is reported as an error.
                    if (newLevel < 1 || newLevel > 50)
                    {
                        SendErrorResponse("Level value need to be between 1 and 50!");
                        return;
                    }

                    if (newLevel == player.Level)
                    {
                        SendErrorResponse("The player {0} is already level {1}", player.PlayerName, newLevel);
                        return;
                    }

                    // xp is cleared before setLevel, so the player starts the new level with 0 xp;
                    // for example, level 10 with 300 xp set to 12 ends at level 12 with 0 xp. The
                    // update that follows sends the change to clients.
                    player.setXP(0);
                    player.setLevel((ushort)newLevel);
                    MultiplayerGameManager.sendCharacterUpdate(player);

                    SendResponse("You successfully set the level of player {0} to level {1}!", 
                        player.PlayerName, player.Level);
                }
                break;

            case "xp": 
                {
                    if (!TryGetPlayer(args, 1, 3, out Player player)) return;

                    // As with level, the value is args[2] after a name and args[1] without one;
                    // setValue also receives the current xp and XPForLevelUp.
                    if (args.Length < 2 || !setValue(out int newXP, args.Length >= 3 ? args[2] : args[1], (int)player.CurrentXP, (int)player.XPForLevelUp, true, true))
                    {
                        SendErrorResponse("Number parameter is incorrect!"); return;
                    }

                    // A negative result is raised to 0 and flagged, so the reply can explain that
                    // this subcommand never lowers a level.
                    bool wasInvalid = newXP < 0;
                    if (wasInvalid) newXP = 0;

                    // diffXP is the change against the xp before setXP. levelUps first holds the
                    // old level and then the number of levels gained, so level 4 becoming level 6
                    // gives 2.
                    int diffXP = (int) (newXP - player.CurrentXP);
                    int levelUps = player.Level;
                    player.setXP((uint)newXP);
                    levelUps = player.Level - levelUps;

                    // A diffXP of zero or less picks the plain "Set xp" message; a gain mentions
                    // level-ups only when at least one happened, and the clamping note is appended
                    // to either message.
                    var text = new StringBuilder();
                    // Placeholders: {0} name, {1} gain, {2} xp after the level-ups, {3} xp for the next level, {4}
                    // percent, {5} level-ups, {6} level.
                    if (diffXP <= 0) text.Append("Set xp to {2}/{3} ({4}% on level {6}) for player {0}.");
                    else
                    {
                        text.Append("The player {0} received {1} xp. The player has {2}/{3} ({4}%).");
                        if (levelUps > 0) text.Append(" Player had {5} level up(s) and is now level {6}.");
                    }
                    if (wasInvalid) text.Append(" This command will not lower the level of a player. Use the level subcommand for that!");

                    // XPProgress is scaled to a whole percent, so 0.374 becomes 37; the character
                    // update after the reply sends the new xp and level to clients.
                    SendResponse(text.ToString(),
                        player.PlayerName, diffXP, player.CurrentXP, player.XPForLevelUp, Mathf.RoundToInt(100f * player.XPProgress), levelUps, player.Level);

                    MultiplayerGameManager.sendCharacterUpdate(player);
                }
                break;

            case "gold":
                {
                    if (!TryGetPlayer(args, 1, 3, out Player player)) return;

                    if (args.Length < 2 || !setValue(out int gold, args.Length > 2 ? args[2] : args[1], (int)player.Gold, 0, true, false))
                    {
                        SendErrorResponse("Gold parameter is incorrect!"); return;
                    }

                    // Negative gold is refused and an unchanged amount is an error; otherwise only
                    // the difference is applied through changeGold.
                    if (gold < 0)
                    {
                        SendErrorResponse("Gold value need to be greater than 0!");
                        return;
                    }

                    if (gold == player.Gold)
                    {
                        SendErrorResponse("The player {0} has already {1} gold!", player.PlayerName, gold);
                        return;
                    }

                    // Example: a player with 100 gold set to 40 gives a diff of -60, which the
                    // reply shows as 60 removed; set to 250, the diff is 150 added.
                    int diff = (int)(gold - player.Gold);

                    player.changeGold(diff);

                    if (diff > 0)
                    {
                        SendResponse("You successfully added {1} gold to player {0}!", player.PlayerName, diff);
                    }
                    else
                    {
                        SendResponse("You successfully removed {1} gold from player {0}!", player.PlayerName, -diff);
                    }
                }
                break;

            case "+dur":
            case "adddur":
            case "adddurability":
                {
                    if (!TryGetPlayer(args, 1, 3, out Player player)) return;

                    if (args.Length < 2 || !setValue(out int value, args.Length > 2 ? args[2] : args[1], 0, 0, false, false))
                    {
                        SendErrorResponse("Value parameter is incorrect!"); return;
                    }

                    // Zero and negative amounts are refused after parsing, which keeps the uint
                    // cast in repairEquipment below positive.
                    if (value <= 0)
                    {
                        SendErrorResponse("Value need to be greater than 0!");
                        return;
                    }

                    player.Equipment.repairEquipment((uint)value);

                    SendResponse("You successfully added {1} durability points to player {0}!", player.PlayerName, value);
                }
                break;

            case "-dur":
            case "remdur":
            case "remdurability":
                {
                    if (!TryGetPlayer(args, 1, 3, out Player player)) return;

                    if (args.Length < 2 || !setValue(out int value, args.Length > 2 ? args[2] : args[1], 0, 0, false, false))
                    {
                        SendErrorResponse("Value parameter is incorrect!"); return;
                    }

                    if (value <= 0)
                    {
                        SendErrorResponse("Value need to be greater than 0!");
                        return;
                    }

                    // Durability is taken away one slot at a time, by the same value in each slot
                    // that getSlotsWithDurability reports.
                    foreach (EEquipmentSlot slot in player.Equipment.getSlotsWithDurability())
                        player.Equipment.changeDurabilityAt(slot, -value);

                    SendResponse("You successfully removed {1} durability points from player {0}!", player.PlayerName, value);
                }
                break;

            case "die": 
                {
                    if (!TryGetPlayer(args, 1, 2, out Player player)) return;

                    // Setting the health stat's current value to 0 is the whole kill; no other
                    // call is made here.
                    player.HealthStat.CurrentValue = 0f;
                    SendResponse("You successfully killed the player {0}!", player.PlayerName);
                }
                break;

            case "fullequip":
                {
                    if (args.Length < 2)
                    {
                        SendErrorResponse("You need to specify a rarity!");
                        break;
                    }

                    // The rarity word is checked before the player and must lie between Common and
                    // Epic in the enum's order.
                    if (!TryGetItemRarity(args[1], out EItemRarity rarity))
                    {
                        SendErrorResponse("The rarity is invalid!");
                        break;
                    }

                    if (rarity < EItemRarity.Common)
                    {
                        SendErrorResponse("Equipment rarity need to be at least common!");
                        break;
                    }

                    if (rarity > EItemRarity.Epic)
                    {
                        SendErrorResponse("Legendary equipment is not supported yet!");
                        break;
                    }

                    // The optional name moves to index 2 here because args[1] holds the rarity.
                    if (!TryGetPlayer(args, 2, 3, out Player player)) return;

                    setFullEquip(player, rarity);
                    // One inventory update is sent after all pieces are equipped rather than one
                    // per piece.
                    MultiplayerGameManager.sendCharacterInventoryUpdate(player);

                    SendResponse("You successfully equipped the player {0} with {1} equipment!",
                        player.PlayerName, rarity.ToString());
                }
                break;

            // This case is not listed in the usage text. It acts only on the caller, takes no
            // name, and equips six fixed Rare items for the caller's class: head, chest, hand,
            // belt, feet and a weapon. A class other than Knight, Archer or Mage gets nothing, but
            // the inventory update is still sent.
            case "equipleg":
                if (CurPlayer.PlayerClass == EPlayerClass.Knight)
                {
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Head)
                        .setEquipmentClass(EEquipmentClass.Chain)
                        .setItemID("HeadKnightOrange1_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Chest)
                        .setEquipmentClass(EEquipmentClass.Chain)
                        .setItemID("ChestKnightOrange1_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Hand)
                        .setEquipmentClass(EEquipmentClass.Chain)
                        .setItemID("HandKnightOrange1_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Belt)
                        .setEquipmentClass(EEquipmentClass.Chain)
                        .setItemID("BeltAllOrange1_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Feet)
                        .setEquipmentClass(EEquipmentClass.Chain)
                        .setItemID("FeetAllOrange1_0")) as ItemEquipment);
                    // The weapon template sets a weapon type instead of a slot; setEquipment then
                    // replaces whatever holds the generated item's own slot.
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setWeaponType(EWeaponType.Sword)
                        .setRarity(EItemRarity.Rare)
                        .setItemID("LegSword")) as ItemWeapon);
                }
                if (CurPlayer.PlayerClass == EPlayerClass.Archer)
                {
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Head)
                        .setEquipmentClass(EEquipmentClass.Leather)
                        .setItemID("HeadArcherOrange2_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Chest)
                        .setEquipmentClass(EEquipmentClass.Leather)
                        .setItemID("ChestArcherOrange2_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Hand)
                        .setEquipmentClass(EEquipmentClass.Leather)
                        .setItemID("HandArcherOrange2_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Belt)
                        .setEquipmentClass(EEquipmentClass.Leather)
                        .setItemID("BeltAllOrange5_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Feet)
                        .setEquipmentClass(EEquipmentClass.Leather)
                        .setItemID("FeetAllOrange5_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setWeaponType(EWeaponType.Bow)
                        .setRarity(EItemRarity.Rare)
                        .setItemID("LegBow")) as ItemWeapon);
                }
                if (CurPlayer.PlayerClass == EPlayerClass.Mage)
                {
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Head)
                        .setEquipmentClass(EEquipmentClass.Cloth)
                        .setItemID("HeadMageOrange1_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Chest)
                        .setEquipmentClass(EEquipmentClass.Cloth)
                        .setItemID("ChestMageOrange1_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Hand)
                        .setEquipmentClass(EEquipmentClass.Cloth)
                        .setItemID("HandMageOrange1_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Belt)
                        .setEquipmentClass(EEquipmentClass.Cloth)
                        .setItemID("BeltAllOrange7_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setRarity(EItemRarity.Rare)
                        .setSlot(EEquipmentSlot.Feet)
                        .setEquipmentClass(EEquipmentClass.Cloth)
                        .setItemID("FeetAllOrange7_0")) as ItemEquipment);
                    setEquipment(CurPlayer, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                        .setLevel(CurPlayer.Level)
                        .setWeaponType(EWeaponType.Scepter)
                        .setRarity(EItemRarity.Rare)
                        .setItemID("LegScepter")) as ItemWeapon);
                }
                MultiplayerGameManager.sendCharacterInventoryUpdate(CurPlayer);
                break;

            case "regen": 
            case "regenerate": 
                {
                    if (!TryGetPlayer(args, 1, 2, out Player player)) return;

                    player.healFull();
                    SendResponse("You successfully regenerate the player {0}!", player.PlayerName);
                }
                break;

            case "repair":
                {
                    if (!TryGetPlayer(args, 1, 2, out Player player)) return;

                    // Unlike regen, repair sends an inventory update so that clients see the
                    // restored durability.
                    player.Equipment.repairEquipmentFull();
                    MultiplayerGameManager.sendCharacterInventoryUpdate(player);

                    SendResponse("You successfully repair the equipment of the player {0}!", player.PlayerName);
                }
                break;

            case "enrage":
                {
                    if (!TryGetPlayer(args, 1, 2, out Player player)) return;

                    // Only players whose hasAdrenaline is true can be enraged, and their
                    // adrenaline is then filled to its maximum.
                    if(!player.hasAdrenaline)
                    {
                        SendErrorResponse("The player {0} do not have adrenaline!", player.PlayerName);
                    }
                    else
                    {
                        player.AdrenalineStat.SetValueCurrentToMax();
                        SendResponse("You successfully enraged the player {0}!", player.PlayerName);
                    }
                }
                break;

            case "info":
                {
                    if (!TryGetPlayer(args, 1, 2, out Player player)) return;

                    // {4} is XPProgress as a rounded whole percent, as in the xp reply.
                    SendResponse("The player {0} is level {1} and has {2}/{3} ({4}%) xp of the current level.",
                        player.PlayerName, player.Level, player.CurrentXP, player.XPForLevelUp, Mathf.RoundToInt(100f * player.XPProgress));
                }
                break;

            default:
                // Any other first word, including the aliases not handled above, is echoed back as
                // unknown.
                SendErrorResponse("Unknown subcommand {0}.", args[0]);
                break;
        }
    }

    // Generates one item per slot at the player's level and the given rarity. Armour slots use the
    // player's EquipmentClass, and main and off hand take the Skilltree as preferred class. The
    // final block adds an amulet and two rings.
    private void setFullEquip(Player p, EItemRarity rarity)
    {
        setEquipment(p, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
            .setLevel(p.Level)
            .setRarity(rarity)
            .setSlot(EEquipmentSlot.Head)
            .setEquipmentClass(p.EquipmentClass)) as ItemEquipment);

        setEquipment(p, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
            .setLevel(p.Level)
            .setRarity(rarity)
            .setSlot(EEquipmentSlot.Chest)
            .setEquipmentClass(p.EquipmentClass)) as ItemEquipment);

        setEquipment(p, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
            .setLevel(p.Level)
            .setRarity(rarity)
            .setSlot(EEquipmentSlot.Hand)
            .setEquipmentClass(p.EquipmentClass)) as ItemEquipment);

        setEquipment(p, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
            .setLevel(p.Level)
            .setRarity(rarity)
            .setSlot(EEquipmentSlot.Belt)
            .setEquipmentClass(p.EquipmentClass)) as ItemEquipment);

        setEquipment(p, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
            .setLevel(p.Level)
            .setRarity(rarity)
            .setSlot(EEquipmentSlot.Feet)
            .setEquipmentClass(p.EquipmentClass)) as ItemEquipment);

        setEquipment(p, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
            .setLevel(p.Level)
            .setRarity(rarity)
            .setSlot(EEquipmentSlot.MainHand)
            .setPreferredClass(p.Skilltree)) as ItemEquipment);

        setEquipment(p, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
            .setLevel(p.Level)
            .setRarity(rarity)
            .setSlot(EEquipmentSlot.OffHand)
            .setPreferredClass(p.Skilltree)) as ItemEquipment);

        if (rarity >= EItemRarity.Junk)
        {
            setEquipment(p, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                .setLevel(p.Level)
                .setRarity(rarity)
                .setSlot(EEquipmentSlot.Amulet)
                .setEquipmentClass(p.EquipmentClass)) as ItemEquipment);

            setEquipment(p, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                .setLevel(p.Level)
                .setRarity(rarity)
                .setSlot(EEquipmentSlot.Ring)
                .setEquipmentClass(p.EquipmentClass)) as ItemEquipment);

            // The second ring goes through addEquipment because setEquipment would first remove
            // the ring just equipped in the same slot.
            addEquipment(p, EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                .setLevel(p.Level)
                .setRarity(rarity)
                .setSlot(EEquipmentSlot.Ring)
                .setEquipmentClass(p.EquipmentClass)) as ItemEquipment);
        }
    }
    
    // Clears the item's slot before adding the new item, so the item replaces what was equipped
    // there; a null item, as a failed "as" cast yields, does nothing.
    private void setEquipment(Player p, ItemEquipment eq)
    {
        if (eq == null) return;

        if (p.Equipment.hasEquipped(eq.Slot))
        {
            p.Equipment.remEquipment(eq.Slot);
        }

        addEquipment(p, eq);
    }

    // Adds the item without clearing its slot; a null item is ignored.
    private void addEquipment(Player p, ItemEquipment eq)
    {
        if (eq == null) return;

        p.Equipment.addEquipment(eq);
    }
}
