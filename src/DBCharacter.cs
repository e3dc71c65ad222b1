/*
 * Holds one player character's saved state (identity, customization, stats, item containers,
 * positions) and moves it between a new-character default, a checksummed byte stream and a live
 * player object. The constructors either build a starting kit or read fields in exactly the order
 * Serialize writes them, then check a hash stored after them. SpawnPlayer turns the stored
 * position into a networked or offline player instance. MyBoltEntity links the record to that
 * instance's Player component, and setValuesTo pulls another record's data onto this one and
 * notifies listeners.
 */
using System;
using System.IO;
using Bolt;
using UnityEngine;
public class DBCharacter : ISerializable{

    /// <summary>
    /// Combined with the account ticket in getID to form the character's identifier. New characters
    /// draw it from Unity's integer Random.Range, whose upper bound is exclusive, so Int32.MaxValue
    /// is never drawn.
    /// </summary>
    public int RandomID = 0;
    /// <summary>
    /// Значения изменились
    /// </summary>
    public EventHandler OnValuesChanged;
    /// <summary>
    /// Кастомизация изменилась
    /// </summary>
    public EventHandler OnCustomizationChanged;
    /// <summary>
    /// Значения
    /// </summary>
    public CharacterValuesToken Values;
    /// <summary>
    /// Кастомизация
    /// </summary>
    public CharacterCustomizationToken Customization;
    /// <summary>
    /// Сумка для предметов
    /// </summary>
    public ItemBackpackContainer Backpack;
    /// <summary>
    /// Надетое снаряжение
    /// </summary>
    public ItemEquipmentContainer Equipment;
    /// <summary>
    /// Прокачка снаряжения
    /// </summary>
    public ItemUpgradeContainer UpgradeContainer;
    /// <summary>
    /// Последняя позиция
    /// </summary>
    public Vector3 LastPosition;
    /// <summary>
    /// Last direction
    /// </summary>
    public float LastDirection;
    /// <summary>
    /// Позиция спавна
    /// </summary>
    public Vector3 SpawnPosition;
    /// <summary>
    /// Направление спавна
    /// </summary>
    public float SpawnDirection;
    /// <summary>
    /// Аккаунт
    /// </summary>
    public IDTicket MyIDTicket;

    /// <summary>
    /// Builds a fresh character with copied customization and stats from the hardcore flag. Its
    /// position is the (0, -10, 0) marker that SpawnPlayer reads as "never placed". Its kit is a
    /// 40-slot backpack holding five HealPotion0 plus one class weapon.
    /// </summary>
    public DBCharacter(CharacterCustomizationToken custom, bool hardcoreMode)
    {
		RandomID = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
        MyIDTicket = GameVars.Account.MyIDTicket;
		Customization = new CharacterCustomizationToken(custom);
        Values = new CharacterValuesToken(hardcoreMode);
		var randomForPos = UnityEngine.Random.value;
        LastPosition = new Vector3(0, -10, 0);
        LastDirection = 0;
        SpawnPosition = LastPosition;
        SpawnDirection = LastDirection;

        Backpack = new ItemBackpackContainer((UInt16)40);
        Equipment = new ItemEquipmentContainer();
        UpgradeContainer = new ItemUpgradeContainer();
        Backpack.AddItem(new CountedItem(ItemDatabase.Instance.CreateItem("HealPotion0"), 5));
        ItemWeapon weapon = null;
        // A level-1 Common template for the chosen skill tree fixes the weapon type and its damage
        // range; only the range's minimum reaches the weapon.
        EquipmentGenerator.ItemTemplate myItem = new EquipmentGenerator.ItemTemplate().setLevel(1).setRarity(EItemRarity.Common).setPreferredClass(Customization.MySkilltree);
        myItem.setWeaponType(EquipmentGenerator.getWeaponType(myItem.PreferredClass.Value));
        float minValue, maxValue;
        EquipmentGenerator.getValueRange_Damage(myItem, out minValue, out maxValue);
        // Knight, Archer and Mage differ in damage type, attack stat and hit path; any other class
        // gets no weapon and nothing is equipped.
        if (Customization.MyClass == EPlayerClass.Knight)
        {
            weapon = new ItemWeapon(EquipmentDataHelper.getWeaponName(myItem.WeaponType.Value, EItemRarity.Common)[0], 0, 10, 1, 10, myItem.ItemRarity.Value, myItem.WeaponType.Value, EDamageType.Physical,"Hit/Weapon/Generic", ItemWeapon.EItemAttackStat.Melee, minValue);
        }
        else if (Customization.MyClass == EPlayerClass.Archer)
        {
            weapon = new ItemWeapon(EquipmentDataHelper.getWeaponName(myItem.WeaponType.Value, EItemRarity.Common)[0], 0, 10, 1, 10, myItem.ItemRarity.Value, myItem.WeaponType.Value, EDamageType.Physical, null, ItemWeapon.EItemAttackStat.Range, minValue);
        }
        else if (Customization.MyClass == EPlayerClass.Mage)
        {
            weapon = new ItemWeapon(EquipmentDataHelper.getWeaponName(myItem.WeaponType.Value, EItemRarity.Common)[0], 0, 10, 1, 10, myItem.ItemRarity.Value, myItem.WeaponType.Value, EDamageType.Magical,"Hit/Weapon/Generic", ItemWeapon.EItemAttackStat.Magic, minValue);
        }
        if (weapon != null)
        {
            Equipment.addEquipment(weapon);
        }

        IsLocalCharacter = true;
    }

    /// <summary>
    /// The chained constructor first assigns a random ID and the current account's ticket; these
    /// lines then replace both with the given values.
    /// </summary>
    public DBCharacter(int randomID, IDTicket ticket, CharacterCustomizationToken custom, bool hardcoreMode) : this(custom, hardcoreMode)
    {
        MyIDTicket = ticket;
        RandomID = randomID;
    }

    /// <summary>
    /// Only the ID and ticket come from the source. Values, containers and positions are the
    /// starting defaults for its customization and hardcore mode, and the copy is marked non-local.
    /// </summary>
    public DBCharacter(DBCharacter character) : this(character.Customization, character.Values.HardcoreMode)
    {
        IsLocalCharacter = false;
        RandomID = character.RandomID;
        MyIDTicket = character.MyIDTicket;
    }
    /// <summary>
    /// Reads a record written by Serialize; a version-0 stream has no upgrade data, so an empty
    /// container is made. Throws FileCorruptedException when the hash of the bytes just read,
    /// version byte included, differs from the stored array after them.
    /// </summary>
    public DBCharacter(MemoryStream ms)
    {
        var startStreamPosition = ms.Position;
        byte myVersion = CUtils.ReadFromStreamByte(ms);
        if (myVersion >= 0)
        {
            RandomID = CUtils.ReadFromStreamInt(ms);
            Customization = new CharacterCustomizationToken(ms);
            Values = new CharacterValuesToken(ms);
            LastPosition = CUtils.ReadFromStreamVector3(ms);
            LastDirection = CUtils.ReadFromStreamFloat(ms);
            SpawnPosition = CUtils.ReadFromStreamVector3(ms);
            SpawnDirection = CUtils.ReadFromStreamFloat(ms);
            Backpack = new ItemBackpackContainer(ms);
            Equipment = new ItemEquipmentContainer(ms);
            if (myVersion >= 1)
            {
                UpgradeContainer = new ItemUpgradeContainer(ms);
            }
            else
            {
                UpgradeContainer = new ItemUpgradeContainer();
            }
        }
        else
            throw new Exception("Illegal version");

        var sizeOfData = ms.Position - startStreamPosition;
        var checkSum = CUtils.getHashFromStream(ms, startStreamPosition, sizeOfData);
        var dataCheckSum = CUtils.ReadFromStreamByteArray(ms);
        if (!CUtils.compareByteArray(checkSum, dataCheckSum))
            throw new FileCorruptedException();

        IsLocalCharacter = true;
    }

    

    private BoltEntity m_boltEntity;
    /// <summary>
    /// Setting a non-null entity also caches its Player component into MyPlayer; setting null
    /// leaves the previous MyPlayer.
    /// </summary>
    public BoltEntity MyBoltEntity
    {
        get { return m_boltEntity; }
        set
        {
            m_boltEntity = value;
            if (m_boltEntity != null)
            {
                MyPlayer = m_boltEntity.GetComponent<Player>();
            }
        }
    }
    /// <summary>
    /// [Changed from local] эл. игрока
    /// </summary>
    public Player MyPlayer { get; private set; }
    /// <summary>
    /// Принадлежит ли персонаж данному клиенту
    /// </summary>
    public bool IsLocalCharacter { get; private set; }

    /// <summary>
    /// Hashes RandomID with the ticket's special identifier through MD5 and appends "hm" for
    /// hardcore characters, so one ID and account give distinct results per mode. Uses the current
    /// account's ticket when none is set.
    /// </summary>
    public string getID(bool forceOnline)
    {
        if (MyIDTicket == null)
        {
            MyIDTicket = GameVars.Account.MyIDTicket;
        }
		return CUtils.ConvertMD5ToString(CUtils.CreateMD5(RandomID + MyIDTicket.getSpecialIdentifier (forceOnline)))+(Values.HardcoreMode ? "hm" : string.Empty);
    }

    public void SpawnPlayer()
    {
        if (BoltNetwork.isRunning)
        {
            PrefabId toSpawn = BoltPrefabs.Human;
            // On the never-placed marker, the character moves to the huge object with ObjectID 220
            // in the biome at (0, 0), and the spawn point follows. If no such object exists, the
            // marker stays and the height check below still applies.
            if (LastPosition.x == 0 && LastPosition.y < 0 && LastPosition.z == 0)
            {
                var spawn = TalDoriaWorldGen.getBiomeAt(0, 0);
                foreach (var biome in spawn.HugeObjectsDefinitions)
                {
                    if (biome.ObjectID == 220)
                    {
                        LastPosition = new Vector3(spawn.BiomePosition.x + biome.Position.x, -1, spawn.BiomePosition.y + biome.Position.y);
                        break;
                    }
                }
                SpawnPosition = LastPosition;
            }
			// A height below 0, or 50 and above, is replaced by the world generator's height at
			// that x and z.
			if (SpawnPosition.y < 0 || SpawnPosition.y >= 50) {
				SpawnPosition = new Vector3 (SpawnPosition.x, TalDoriaWorldGen.getBiomeEntityHeight (SpawnPosition), SpawnPosition.z);
			}
			if (LastPosition.y < 0 || LastPosition.y >= 50) {
				LastPosition = new Vector3 (LastPosition.x, TalDoriaWorldGen.getBiomeEntityHeight (LastPosition), LastPosition.z);
			}
            MyBoltEntity = BoltNetwork.Instantiate(toSpawn, new Vector3(LastPosition.x, LastPosition.y, LastPosition.z), Quaternion.AngleAxis(LastDirection, Vector3.up));
            PlayerSpawner.Init(this, MyBoltEntity.gameObject);
        }
        else
        {
            // Without a running network session, the species prefab is created locally and its
            // BoltEntity removed; MyBoltEntity is not assigned here.
            var gobj = GameObject.Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabPlayers(Customization.MySpecies.ToString()));
            GameObject.Destroy(gobj.GetComponent<BoltEntity>());
            MyPlayer = gobj.GetComponent<Player>();
        }
    }
    /// <summary>
    /// Установить новый набор значений данному для подключения сетевых значений
    /// </summary>
    /// <param name="newcharacter">Новые значения</param>
    public void setValuesTo(DBCharacter newcharacter)
    {
        // Containers reach the player before values and customization change. Each event fires
        // after its assignment with null arguments, so handlers read the new data.
        Equipment = newcharacter.Equipment;
        Backpack = newcharacter.Backpack;
        UpgradeContainer = newcharacter.UpgradeContainer;
        if (MyPlayer != null)
        {
            MyPlayer.changeEquipment(Equipment);
            MyPlayer.changeBackpack(Backpack);
            MyPlayer.changeUpgradeContainer(UpgradeContainer);
        }

        Values = newcharacter.Values;
        if (OnValuesChanged != null)
            OnValuesChanged(this, null);
        Customization = newcharacter.Customization;
        if (OnCustomizationChanged != null)
            OnCustomizationChanged(this, null);
    }

    /// <summary>
    /// The stream supplies stats, positions and containers; ID, ticket and a customization copy
    /// come from the given character. The initializer runs after the constructor, so
    /// IsLocalCharacter ends false.
    /// </summary>
    public static DBCharacter Deserialize(MemoryStream ms, DBCharacter character)
    {
        return new DBCharacter(ms)
        {
            RandomID = character.RandomID,
            MyIDTicket = character.MyIDTicket,
            Customization = new CharacterCustomizationToken(character.Customization),
            IsLocalCharacter = false
        };
    }

    /// <summary>
    /// Writes version 1 and the fields in the order the stream constructor reads them, then a hash
    /// of everything from the start position. Any change here needs a matching read and version
    /// check there.
    /// </summary>
    public void Serialize(MemoryStream ms)
    {
        var startStreamPosition = ms.Position;
        CUtils.WriteToStream(ms, (byte)1);
        CUtils.WriteToStream(ms, RandomID);
        Customization.Serialize(ms);
        // Skills are saved from the live player just before Values is written, so keep these steps
        // in this order.
        if (MyPlayer != null)
        {
            MyPlayer.saveSkills();
        }
        Values.Serialize(ms);
        CUtils.WriteToStream(ms, LastPosition);
        CUtils.WriteToStream(ms, LastDirection);
        CUtils.WriteToStream(ms, SpawnPosition);
        CUtils.WriteToStream(ms, SpawnDirection);
        Backpack.Serialize(ms);
        Equipment.Serialize(ms);
        UpgradeContainer.Serialize(ms);

        var sizeOfData = ms.Position - startStreamPosition;
        var checkSum = CUtils.getHashFromStream(ms, startStreamPosition, sizeOfData);
        CUtils.WriteToStream(ms, checkSum);
    }
}
