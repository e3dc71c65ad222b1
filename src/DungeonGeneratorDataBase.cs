/*
 * Builds a dungeon layout as a grid of byte cell codes, and saves or loads its description through
 * streams. prepareDungeon sorts room names into entrance, normal and end lists and seeds a
 * per-dungeon random source. DoGeneration then runs generateDungeon, which sizes an empty grid,
 * places rooms apart from each other, fills the rest with corridor mazes, links rooms to corridors
 * by flooding regions through door cells, and then trims, straightens, widens and crops the
 * result; STEP_ flags switch stages on or off. Every stage reads and writes the shared mySection
 * grid in place, so the order matters: later stages look for codes that earlier ones wrote, such
 * as 4 on linked corridor cells and 5 on linked room cells. Nested types hold rooms, door points
 * and the section, each with a save format and a shorter multiplayer format.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using System;

public abstract class DungeonGeneratorDataBase : ISerializable
{

  /// <summary>
  /// Cell codes stored in the section grid. Reads outside the grid return 255 instead, so no real
  /// code may be 255. ID_ADD_STEP3 and ID_CONNECTOR share the value 3, so the grid cannot tell them
  /// apart. The unnamed codes 4 and 5 are written by the connector stage onto linked corridor cells
  /// and linked room cells.
  /// </summary>
  public const byte ID_NONE = 0;
  public const byte ID_HALLWAY = 1;
  public const byte ID_ROOM = 2;
  public const byte ID_ADD_STEP3 = 3; // MAZE 2
  public const byte ID_CONNECTOR = 3; // MAZE BUILD
  public const byte ID_NEWHALLWAY = 7;
  public const byte ID_WARNING = 8;
  public const byte ID_ERROR = 9;
  public const int ID_MAX = 9;


  /// <summary>
  /// Stage switches and tuning values read by generateDungeon; OnBeforeGeneration runs before any
  /// of them is read, so a derived class can still change them there.
  /// </summary>
  protected bool STEP_ROOMS = true;
  protected bool NeedEndRoom = true;

  /// <summary>
  /// Bounds for the random grid size. getRandomInt with even set to false yields only odd values
  /// counted up from the lower bound, so 25 and 30 give 25, 27 or 29 on each axis.
  /// </summary>
  protected int Section_MinSize = 25;
  protected int Section_MaxSize = 30;

  /// <summary>
  /// NbOfRoomTries caps the single placement attempts made for normal rooms. MaxNormalRooms is
  /// compared with the whole room list, which already holds the entrance and end rooms, so the
  /// default of 10 normally leaves room for eight normal rooms.
  /// </summary>
  protected int NbOfRoomTries = 500;
  protected int MaxNormalRooms = 10;

  protected bool STEP_HALLWAYS = true;
  /// <summary>
  /// Half the spacing of the corridor grid. Maze cells sit on multiples of 2 *
  /// WallplacementMovement, and the cells between two of them are carved too; with 1, corridors run
  /// on even coordinates with one wall cell between them.
  /// </summary>
  protected int WallplacementMovement = 1;

  protected bool STEP_CONNECTORS = true;
  /// <summary>
  /// When above zero, buildMazeWithConnectors stops after this many picks and marks the doors still
  /// pending as ID_ERROR.
  /// </summary>
  protected int STEP_CONNECTORS_DEBUGSTEP;

  protected bool STEP_CORRECTWAY = true;

  protected bool STEP_REMOVEDEADENDS = true;
  /// <summary>
  /// Depth limit for each dead-end fill. Zero or below is passed on as -1, which never counts down
  /// to zero, so whole dead-end branches are erased.
  /// </summary>
  protected int NbOfRemovedTiles = -1;

  protected bool STEP_IMROVEWAYS = true;
  protected int NbOfImprovementTries = 2;

  protected bool STEP_MAKEHALLWAYBIGGER = false;
  /// <summary>
  /// RaiseBorder is the number of empty cells padded onto each side before widening.
  /// RaiseHallwaysDistance is the Euclidean radius that putAround fills around each code 4 cell.
  /// </summary>
  protected int RaiseBorder = 1;
  protected float RaiseHallwaysDistance = 1;

  protected bool STEP_RECALCBOUNDS = true;
  // delete an complete empty line around the section

  public Vector2 MyPosition;

  public string DungeonID;
  public WorldBiomeBase MyBiome;

  /// <summary>
  /// calcEntrance sets these in world units. The BiomeExit values are only stored and serialized
  /// here.
  /// </summary>
  public Vector2 EntrancePosition;
  public EDirection EntranceDirection;

  public Vector2 BiomeExitPosition;
  public EDirection BiomeExitDirection;

  /// <summary>
  /// Grid size chosen by makeEmptySection. Cropping and padding change the grid but not this value,
  /// so it keeps the uncropped size.
  /// </summary>
  protected Index2D mySize;
  protected int HeightID;

  protected SectionDefinition mySection;

  protected string[] myEntranceRooms;
  protected string[] myNormalRooms;
  protected string[] myEndRooms;

  /// <summary>
  /// Seeded from the world seed, the biome type, the biome coordinates and the first four bytes of
  /// the MD5 of DungeonID, so the same inputs give the same sequence. Every random choice in
  /// generation draws from it, which keeps the layout reproducible.
  /// </summary>
  protected System.Random MyRandom;

  public float HeightValue
  {
    get
    {
      // World height of the dungeon: HeightID steps of the global layer height.
      return HeightID * CGlobals.DUNGEON_HEIGHTLAYER;
    }
  }

  public virtual float TileSize
  {
    get
    {
      // World units per grid cell; calcEntrance multiplies cell offsets by this value.
      return 6.4f;
    }
  }

  /// <summary>
  /// Holds room names only between construction and prepareDungeon, which sets it to null.
  /// </summary>
  private string[] myTemporaryRoomList;

  /// <summary>
  /// processRoomList is virtual and called from the base constructor, so an override runs before
  /// the derived constructor body and can rely only on field initializers.
  /// </summary>
  public DungeonGeneratorDataBase(string[] rooms)
  {
    myTemporaryRoomList = processRoomList(rooms);
  }

  /// <summary>
  /// Reads the save format written by Serialize. Version 0 also stored a size and a full section
  /// after the end rooms; that section is read and dropped only to move the stream past it.
  /// mySection therefore stays null, and DoGeneration rebuilds the grid from the restored seed.
  /// MyBiome is assigned first because the seed needs it.
  /// </summary>
  public DungeonGeneratorDataBase(MemoryStream ms, WorldBiomeBase myBiome)
  {
    MyBiome = myBiome;

    byte version = CUtils.ReadFromStreamByte(ms);
    if (version >= 0)
    {
      MyPosition = CUtils.ReadFromStreamVector2(ms);

      DungeonID = CUtils.ReadFromStreamString(ms);

      EntrancePosition = CUtils.ReadFromStreamVector2(ms);
      EntranceDirection = (EDirection)CUtils.ReadFromStreamInt(ms);

      BiomeExitPosition = CUtils.ReadFromStreamVector2(ms);
      BiomeExitDirection = (EDirection)CUtils.ReadFromStreamInt(ms);

      if (version == 0)
        mySize = CUtils.ReadFromStreamIndex2D(ms);

      HeightID = CUtils.ReadFromStreamInt(ms);

      // readCount refuses negative counts and counts larger than the bytes left, so an impossible
      // count throws before the array is allocated.
      int cnt = readCount(ms);
      myEntranceRooms = new string[cnt];
      for (int i = 0; i < cnt; i++)
        myEntranceRooms[i] = CUtils.ReadFromStreamString(ms);

      cnt = readCount(ms);
      myNormalRooms = new string[cnt];
      for (int i = 0; i < cnt; i++)
        myNormalRooms[i] = CUtils.ReadFromStreamString(ms);

      cnt = readCount(ms);
      myEndRooms = new string[cnt];
      for (int i = 0; i < cnt; i++)
        myEndRooms[i] = CUtils.ReadFromStreamString(ms);


      if (version == 0)
        new SectionDefinition(ms);

      // Built the same way as in prepareDungeon, so a loaded dungeon draws the same random
      // sequence as the run that saved it.
      MyRandom = CUtils.getSystemRandom(TalDoriaWorldGen.WorldSeed, new int[] { (int)MyBiome.BiomeType, MyBiome.BiomeCoord.X, MyBiome.BiomeCoord.Y, BitConverter.ToInt32(CUtils.CreateMD5(DungeonID), 0) });
  
    }
    else
      throw new Exception("Illegal version");
  }

  /// <summary>
  /// Reads the multiplayer format in the order SerializeMP writes it. The section arrives with its
  /// rooms but without a grid, and because mySection is now set, DoGeneration does nothing.
  /// </summary>
  public DungeonGeneratorDataBase(MemoryStream ms, bool multiplayer)
  {
    MyPosition = CUtils.ReadFromStreamVector2(ms);
    EntrancePosition = CUtils.ReadFromStreamVector2(ms);
    BiomeExitPosition = CUtils.ReadFromStreamVector2(ms);
    mySize = CUtils.ReadFromStreamIndex2D(ms);
    HeightID = CUtils.ReadFromStreamInt(ms);
    mySection = new SectionDefinition(ms, true);

  }

  /// <summary>
  /// Call this once, on an object built from a room list. It sets identity, height and seed, then
  /// looks up each name's room info and adds it to every category the info flags, so one room can
  /// appear in more than one list. A second call finds the temporary list null and fails.
  /// </summary>
  public void prepareDungeon(WorldBiomeBase biome, string dungeonId, int heightID)
  {
    MyBiome = biome;
    DungeonID = dungeonId;
    HeightID = heightID;

    MyRandom = CUtils.getSystemRandom(TalDoriaWorldGen.WorldSeed, new int[] { (int)MyBiome.BiomeType, MyBiome.BiomeCoord.X, MyBiome.BiomeCoord.Y, BitConverter.ToInt32(CUtils.CreateMD5(DungeonID), 0) });
    // Placeholder until makeEmptySection picks the real size.
    mySize = new Index2D(0, 0);

    List<string> entranceList = new List<string>();
    List<string> normalList = new List<string>();
    List<string> endList = new List<string>();

    for (int i = 0; i < myTemporaryRoomList.Length; i++)
    {

      var roomDef = TalDoriaWorldGen.getDungeonRoomInfo(MyBiome.BiomeType, myTemporaryRoomList[i]);
      if (roomDef.IsEntranceRoom)
        entranceList.Add(roomDef.ID);
      if (roomDef.IsNormalRoom)
        normalList.Add(roomDef.ID);
      if (roomDef.IsEndRoom)
        endList.Add(myTemporaryRoomList[i]);
      // Gives a derived class every room definition, whatever its categories.
      OnPrepareRoom(roomDef);
    }

    myEntranceRooms = entranceList.ToArray();
    myNormalRooms = normalList.ToArray();
    myEndRooms = endList.ToArray();

    myTemporaryRoomList = null;
  }

  public void DoGeneration()
  {
    // Generates only when there is no section yet, so a section loaded from the multiplayer stream
    // is kept.
    if (mySection == null)
      generateDungeon();
  }

  /// <summary>
  /// Static so the nested SectionDefinition can use it for its own counts and grid sizes.
  /// </summary>
  private static int readCount(MemoryStream ms)
  {
    int cnt = CUtils.ReadFromStreamInt(ms);
    if (cnt < 0 || cnt > ms.Length - ms.Position)
      throw new Exception("Illegal count");
    return cnt;
  }

  protected virtual string[] processRoomList(string[] rooms)
  {
    return rooms;
  }

  protected virtual void OnPrepareRoom(DungeonRoomInfo roomInfo)
  {
  }

  /// <summary>
  /// Writes version 1: position, id, entrance, exit, height and the three room name lists, each
  /// prefixed by its length. The grid and size are not written, so a loaded object must go through
  /// DoGeneration to have a grid again.
  /// </summary>
  public virtual void Serialize(MemoryStream ms)
  {
    CUtils.WriteToStream(ms, (byte)1); // version 1
    CUtils.WriteToStream(ms, MyPosition);
    CUtils.WriteToStream(ms, DungeonID);

    CUtils.WriteToStream(ms, EntrancePosition);
    CUtils.WriteToStream(ms, (int)EntranceDirection);
    CUtils.WriteToStream(ms, BiomeExitPosition);
    CUtils.WriteToStream(ms, (int)BiomeExitDirection);

    CUtils.WriteToStream(ms, HeightID);

    CUtils.WriteToStream(ms, myEntranceRooms.Length);
    foreach (var ss in myEntranceRooms)
      CUtils.WriteToStream(ms, ss);

    CUtils.WriteToStream(ms, myNormalRooms.Length);
    foreach (var ss in myNormalRooms)
      CUtils.WriteToStream(ms, ss);

    CUtils.WriteToStream(ms, myEndRooms.Length);
    foreach (var ss in myEndRooms)
      CUtils.WriteToStream(ms, ss);
  }

  /// <summary>
  /// Field order must match the (MemoryStream, bool) constructor. It needs mySection, so it only
  /// works after generation or after a multiplayer load.
  /// </summary>
  public virtual void SerializeMP(MemoryStream ms)
  {
    CUtils.WriteToStream(ms, MyPosition);
    CUtils.WriteToStream(ms, EntrancePosition);
    CUtils.WriteToStream(ms, BiomeExitPosition);
    CUtils.WriteToStream(ms, mySize);
    CUtils.WriteToStream(ms, HeightID);
    mySection.SerializeMP(ms);
  }


  private byte[,] makeEmptySection()
  {
    // With the default bounds, each axis gets 25, 27 or 29 cells, and the two axes are drawn
    // separately.
    int sizeX = getRandomInt(Section_MinSize, Section_MaxSize, false);
    int sizeY = getRandomInt(Section_MinSize, Section_MaxSize, false);
    mySize = new Index2D(sizeX, sizeY);

    // The dungeon origin is the biome position plus half a biome side on both axes.
    MyPosition = new Vector2(MyBiome.BiomePosition.x + TalDoriaWorldGen.BiomeSideSizeHalf, MyBiome.BiomePosition.y + TalDoriaWorldGen.BiomeSideSizeHalf);

    return new byte[sizeX, sizeY];
  }

  protected virtual void OnBeforeGeneration()
  {
  }

  protected virtual void OnAfterGeneration()
  {
  }

  /// <summary>
  /// Stages run on one grid in a fixed order. Rooms are copied in before corridors so the maze
  /// grows only through empty cells. Connectors need both rooms and corridors, and widening looks
  /// for the code 4 cells that the connector stage writes. If no room could be placed, it still
  /// calls OnAfterGeneration and leaves an empty grid of the chosen size.
  /// </summary>
  protected void generateDungeon()
  {
    OnBeforeGeneration();

    mySection = new SectionDefinition();
    mySection.Data = makeEmptySection();


    if (STEP_ROOMS)
    {
      generateRooms();
      if (mySection.RoomList.Count == 0)
      {
        OnAfterGeneration();
        return;
      }
      calcEntrance();
      copyInRooms();

      if (STEP_HALLWAYS)
      {
        generateCorridors();

        if (STEP_CONNECTORS)
        {
          generateConnectorList();
          buildMazeWithConnectors();
          // The debug variant does not open doors; it marks unlinked doors ID_ERROR.
          if (STEP_CORRECTWAY)
          {
            correctUnfittingConnectors();
          }
          else
            correctUnfittingConnectorsDebug();

          if (STEP_REMOVEDEADENDS)
          {
            removeDeadEnds();
          }

          if (STEP_IMROVEWAYS)
          {
            // Each pass scans the grid as the previous pass left it.
            for (int i = 0; i < NbOfImprovementTries; i++)
              improveWays();
          }

        }

        if(STEP_MAKEHALLWAYBIGGER)
        {
          // Padding first gives thickenWay empty cells beyond the old edge; putAround never writes
          // outside the grid in any case.
          if (RaiseBorder >= 1)
            mySection.increaseBorder(RaiseBorder); 

          thickenWay();
        }
      }

      if(STEP_RECALCBOUNDS)
      {
        mySection.recalcBounds();
      }
    }

    OnAfterGeneration();
  }

  /// <summary>
  /// Returns min + 2 * k for k in [0, c), with c = (max - min + 1) / 2, after moving min down by
  /// one when its parity differs from even. Example: 25..30, odd, gives c = 3 and results 25, 27,
  /// 29. Example: 4..16, even, gives c = 6 and results 4 to 14. When min is odd and even is set,
  /// the result can be one below min. With c = 0 the result is always min; a negative c makes
  /// Random.Next throw.
  /// </summary>
  private int getRandomInt(int min, int max, bool even)
  {
    int c = (max - min + 1) / 2;
    if (even ^ (min % 2 == 0))
      min--;

    int sel = MyRandom.Next(c);

    return min + sel * 2;
  }

  /// <summary>
  /// Makes up to 10 rounds of placing an entrance room, then an end room. If the end room does not
  /// fit, the list is cleared and the round repeats while NeedEndRoom is set; otherwise the
  /// entrance room stays alone. Index 0 is always the entrance room, which calcEntrance relies on.
  /// Normal rooms then get NbOfRoomTries single attempts, stopping once the list reaches
  /// MaxNormalRooms.
  /// </summary>
  protected virtual void generateRooms()
  {
    int secX = mySection.Data.GetLength(0);
    int secY = mySection.Data.GetLength(1);

    for (int i = 0; i < 10; i++)
    {
      var room = generateRoom(secX, secY, myEntranceRooms, true);
      if (room != null)
        mySection.RoomList.Add(room);
      else
        continue;

      room = generateRoom(secX, secY, myEndRooms, true);
      if (room != null)
      {
        mySection.RoomList.Add(room);
        break;
      }

      if (NeedEndRoom == false)
        break;
      else
        mySection.RoomList.Clear();
    }

    // An empty entrance list, or an empty end list while NeedEndRoom is set, always ends here,
    // because generateRoom returns null at once for an empty list.
    if (mySection.RoomList.Count == 0)
    {
      Debug.LogError("Dungeon was not completly built. Not enough space for start & end room.");
      return;
    }

    //generate normal rooms
    for (int i = 0; i < NbOfRoomTries; i++)
    {
      var room = generateRoom(secX, secY, myNormalRooms, false);
      if (room != null)
        mySection.RoomList.Add(room);

      if (mySection.RoomList.Count >= MaxNormalRooms)
        break;
    }
  }

  /// <summary>
  /// Picks a random name and sizes the room at 2 * Size + 1 cells per axis; for example, Size (3,2)
  /// gives 7 by 5 cells. It puts the corner on even coordinates no lower than 4 and gives the room
  /// a random rotation. A room whose Outer rect overlaps the Outer rect of any placed room is
  /// rejected: forced rooms retry, and other rooms give up after the first clash.
  /// </summary>
  private RoomDefinition generateRoom(int width, int height, string[] roomlist, bool forcedRoom)
  {
    if (roomlist.Length == 0)
      return null;

    // Pre-decrement from 20 with >= 0 gives exactly 20 attempts.
    int maxtries = 20;
    while (--maxtries >= 0)
    {
      //zufälliger raum
      int curRoomId = MyRandom.Next(roomlist.Length);
      var roomInfo = TalDoriaWorldGen.getDungeonRoomInfo(MyBiome.BiomeType, roomlist[curRoomId]);

      int sizeX = 2 * roomInfo.Size.X + 1;
      int sizeY = 2 * roomInfo.Size.Y + 1;

      int posx = getRandomInt(4, width - sizeX - 2, true);
      int posy = getRandomInt(4, height - sizeY - 2, true);

      RoomDefinition curRoom = new RoomDefinition(roomlist[curRoomId], roomInfo, new Rect(posx, posy, sizeX, sizeY));
      curRoom.RotateRoomRandom(MyRandom);

      bool good = true;
      for (int i = 0; i < mySection.RoomList.Count; i++)
      {
        if (mySection.RoomList[i].isTooClose(curRoom))
        {
          good = false;
          break;
        }
      }

      if (!good)
      {
        if (forcedRoom)
          continue;
        else
          break;
      }

      return curRoom;
    }
    return null;
  }

  private void calcEntrance()
  {
    RoomDefinition room = mySection.RoomList[0];
    // World position of the entrance. Example: MyPosition (100,200), Inner.min (4,6), rotated
    // entrance offset (3,0) and TileSize 6.4 give (144.8, 238.4).
    EntrancePosition = new Vector2(MyPosition.x + ((room.Inner.min.x + room.EntrancePosition.x) * TileSize), MyPosition.y + ((room.Inner.min.y + room.EntrancePosition.y) * TileSize));
    EntranceDirection = room.EntranceDirection;
  }

  private void copyInRooms()
  {
    for (int i = 0; i < mySection.RoomList.Count; i++)
    {
      // Writes ID_ROOM over each room's Inner cells, so the maze sees them as blocked: only
      // ID_NONE counts as open there.
      mySection.Data = mySection.RoomList[i].addToSection(mySection.Data, ID_ROOM);
    }
  }

  /// <summary>
  /// Carves corridor mazes by random walks on the grid lattice. The walk marks the current cell,
  /// picks a random empty lattice neighbour two steps away, carves the cell between, and moves on
  /// until no neighbour is empty. Cells that had a choice are queued and resumed later, so the
  /// other directions get explored.
  /// </summary>
  private void generateCorridors()
  {
    byte[,] section = mySection.Data;

    List<int[]> curCor = new List<int[]>();

    while (true)
    {
      // Each pass starts a new maze in the first empty lattice cell, so separate empty areas each
      // get their own unconnected maze. Carving ends when no lattice cell is empty.
      int[] start = findOneEmptyCell(section);
      if (start == null)
        break;

      curCor.Add(start);
      while (curCor.Count > 0)
      {
        // Queued points are taken from the front in the order recorded. A point with no options
        // left only marks itself again and stops.
        int[] myStart = curCor[0];
        curCor.RemoveAt(0);
        int x = myStart[0];
        int y = myStart[1];

        while (true)
        {
          section[x, y] = ID_HALLWAY;
          int options = 0;
          bool[] dir = new bool[4];
          // Cells outside the grid count as not empty here, which keeps the walk inside the grid.
          if (sectionValueIs(section, x, y + 2 * WallplacementMovement, ID_NONE, false))
          { dir[0] = true; options++; }
          if (sectionValueIs(section, x + 2 * WallplacementMovement, y, ID_NONE, false))
          { dir[1] = true; options++; }
          if (sectionValueIs(section, x, y - 2 * WallplacementMovement, ID_NONE, false))
          { dir[2] = true; options++; }
          if (sectionValueIs(section, x - 2 * WallplacementMovement, y, ID_NONE, false))
          { dir[3] = true; options++; }

          if (options == 0)
            break; // blockade found

          // Cells with more than one way out are queued so their other ways can be tried later.
          if (options > 1)
            curCor.Add(new[] { x, y });

          // Picks the sel-th open direction. Example: with right and left open, options is 2; Next
          // returning 1 gives sel 2, which drops to 1 at index 1 and to 0 at index 3, so the walk
          // goes left.
          int sel = MyRandom.Next(options) + 1;
          int dirsel = 0;
          for (int i = 0; i < dir.Length; i++)
          {
            if (dir[i])
              sel--;

            if (sel == 0)
            {
              dirsel = i;
              break;
            }
          }
          int dx = 0, dy = 0;
          if (dirsel == 0) //gerade hoch
            dy = 1;
          else if (dirsel == 1)
            dx = 1;
          else if (dirsel == 2)
            dy = -1;
          else if (dirsel == 3)
            dx = -1;


          // Carves the cells between the current and the next lattice cell; with
          // WallplacementMovement 1, that is just the middle cell.
          for (int i = 1; i < 2 * WallplacementMovement; i++)
            section[x + dx * i, y + dy * i] = ID_HALLWAY; //1 between!
          x = x + dx * 2 * WallplacementMovement;
          y = y + dy * 2 * WallplacementMovement;
        }
      }
    }
  }

  /// <summary>
  /// Scans column by column for the first ID_NONE cell with both coordinates multiples of 2 *
  /// WallplacementMovement; returns null when none is left.
  /// </summary>
  private int[] findOneEmptyCell(byte[,] section)
  {
    for (int x = 0; x < section.GetLength(0); x++)
    {
      if (x % (2 * WallplacementMovement) != 0)
        continue;

      for (int y = 0; y < section.GetLength(1); y++)
      {
        if (y % (2 * WallplacementMovement) != 0)
          continue;

        if (section[x, y] == ID_NONE)
          return new[] { x, y };
      }
    }
    return null;
  }

  private void generateConnectorList()
  {
    // One connector per door of each room, in grid coordinates: the room's Inner min corner plus
    // the door offset for its rotation.
    mySection.ConnectorList.Clear();
    foreach (var room in mySection.RoomList)
    {
      int bigposiX = (int)room.Inner.min.x;
      int bigposiY = (int)room.Inner.min.y;
      foreach (var door in room.DoorList)
      {
        mySection.ConnectorList.Add(new ConnectorDefinition(bigposiX + door.X, bigposiY + door.Y));

      }

    }

  }

  /// <summary>
  /// After linking, goes through the doors of each room that have no code 4 cell beside them. For
  /// each one it makes the cell just outside the door a code 4 corridor cell, marks the door
  /// ID_CONNECTOR and floods the room behind it to 5 if it is still ID_ROOM.
  /// </summary>
  private void correctUnfittingConnectors()
  {
    byte[,] section = mySection.Data;

    foreach (var room in mySection.RoomList)
    {
      int roomX = (int)room.Inner.min.x;
      int roomY = (int)room.Inner.min.y;

      Queue<Index2D> doors = new Queue<Index2D>();
      room.RoomInfo.shuffleDoorList(MyRandom);
      foreach (var door in room.DoorList)
      {
        // The count is taken for all of a room's doors before any of them is opened, so doors
        // opened in the loop below do not change which doors are queued.
        int count = countNeighbours(section, roomX + door.X, roomY + door.Y, 4, true, false);
        if (count == 0)
          doors.Enqueue(door);
      }

      while (doors.Count > 0)
      {
        Index2D s = doors.Dequeue();
        int x = roomX + s.X;
        int y = roomY + s.Y;
        int dx = 0, dy = 0;

        // dx and dy point away from the room side (ID_ROOM or code 5). With no room neighbour,
        // both stay 0, and only the door cell is rewritten; it ends as ID_CONNECTOR.
        if (getValueFromSection(section, x, y + 1) == ID_ROOM || getValueFromSection(section, x, y + 1) == 5) dy = -1;
        else if (getValueFromSection(section, x + 1, y) == ID_ROOM || getValueFromSection(section, x + 1, y) == 5) dx = -1;
        else if (getValueFromSection(section, x, y - 1) == ID_ROOM || getValueFromSection(section, x, y - 1) == 5) dy = +1;
        else if (getValueFromSection(section, x - 1, y) == ID_ROOM || getValueFromSection(section, x - 1, y) == 5) dx = +1;




        section[x + dx, y + dy] = 4; //make new gate
        section[x, y] = ID_CONNECTOR; //step3 gates are displayed
        section = changeCompletePath(section, x - dx, y - dy, ID_ROOM, ID_ROOM, 5, false, -1); //connect both
      }
    }
  }

  private void correctUnfittingConnectorsDebug()
  {
    byte[,] section = mySection.Data;
    //DEBUG:
    foreach (var room in mySection.RoomList)
    {
      int roomX = (int)room.Inner.min.x;
      int roomY = (int)room.Inner.min.y;

      foreach (var door in room.DoorList)
      {
        // Same test as the linking pass, but unlinked doors are only marked ID_ERROR and the grid
        // is otherwise left alone.
        int count = countNeighbours(section, roomX + door.X, roomY + door.Y, 4, true, false);
        if (count == 0)
          section[roomX + door.X, roomY + door.Y] = ID_ERROR;
      }
    }
  }

  private int getDistanceTo(byte[,] section, int x, int y, int mx, int my, byte search)
  {
    if (x < 0 || y < 0 || x >= section.GetLength(0) || y >= section.GetLength(1))
      return int.MaxValue;

    if (section[x, y] == ID_ROOM)
      return int.MaxValue;

    if (section[x, y] == ID_CONNECTOR)
      return section[x + mx, y + my] == ID_ROOM ? 1 : int.MaxValue;

    if (section[x, y] == 4)
      return 0;

    if (countNeighbours(section, x, y, search, true, false) == 0)
    {
      int next = getDistanceTo(section, x + mx, y + my, mx, my, search);
      if (next == int.MaxValue)
        return int.MaxValue;
      return 1 + next;
    }

    return 1;
  }

  /// <summary>
  /// Links rooms and corridors like a spanning tree. It opens one random door, floods the room
  /// region on one side to 5 and the corridor region on the other side to 4, then collects as
  /// candidates the doors that touch exactly one cell coded 3 to 9. Candidates are recomputed from
  /// the whole list every round, and one of them is opened at random. An empty connector list makes
  /// the first pick fail, so at least one door is required.
  /// </summary>
  private void buildMazeWithConnectors()
  {
    byte[,] section = mySection.Data;
    List<ConnectorDefinition> inner = new List<ConnectorDefinition>();
    inner.Add(mySection.ConnectorList[MyRandom.Next(mySection.ConnectorList.Count)]);
    int debug = 0;
    List<ConnectorDefinition> innerConnectors = new List<ConnectorDefinition>();
    while (inner.Count > 0)
    {
      if (STEP_CONNECTORS_DEBUGSTEP>0)
      {
        if (debug++ >= STEP_CONNECTORS_DEBUGSTEP)
        {
          for (int i = 0; i < inner.Count; i++)
            section[inner[i].X, inner[i].Y] = ID_ERROR;
          break;
        }
      }

      // find connector
      int selected = MyRandom.Next(inner.Count);
      ConnectorDefinition cur = inner[selected];
      inner.RemoveAt(selected);
      // remove connector from list
      mySection.ConnectorList.Remove(cur);
      mySection.Data[cur.X, cur.Y] = ID_CONNECTOR;

      // find direction to the way
      int mx = 0, my = 0;
      // Sets my or mx toward the room: a room cell ahead, or a corridor cell behind on the same
      // axis, and the first axis that matches wins. The room is flooded from the cell ahead and
      // the corridor from the cell behind.
      if (getValueFromSection(section, cur.X, cur.Y + 1) == ID_ROOM || getValueFromSection(section, cur.X, cur.Y - 1) == ID_HALLWAY) my = 1;
      else if (getValueFromSection(section, cur.X + 1, cur.Y) == ID_ROOM || getValueFromSection(section, cur.X - 1, cur.Y) == ID_HALLWAY) mx = 1;
      else if (getValueFromSection(section, cur.X, cur.Y - 1) == ID_ROOM || getValueFromSection(section, cur.X, cur.Y + 1) == ID_HALLWAY) my = -1;
      else if (getValueFromSection(section, cur.X - 1, cur.Y) == ID_ROOM || getValueFromSection(section, cur.X + 1, cur.Y) == ID_HALLWAY) mx = -1;
      // change way to roomInfo & hallway
      section = changeCompletePath(section, cur.X + mx, cur.Y + my, ID_ROOM, ID_ROOM, 5, false, -1);
      section = changeCompletePath(section, cur.X - mx, cur.Y - my, ID_HALLWAY, ID_HALLWAY, 4, false, -1);

      inner.Clear();

      // search for new connectors to the way
      for (int i = 0; i < mySection.ConnectorList.Count; i++)
      {
        // ID_CONNECTOR to ID_ERROR spans codes 3 to 9, which covers opened doors and the linked
        // codes 4 and 5. Cells outside the grid are not counted.
        int count = countNeighbours(section, mySection.ConnectorList[i].X, mySection.ConnectorList[i].Y, ID_CONNECTOR, ID_ERROR, false, false);
        if (count == 1)
          inner.Add(mySection.ConnectorList[i]);
        else if (count > 1)
          innerConnectors.Add(mySection.ConnectorList[i]);
      }

      // delete connectors with more than one way entrance
      for (int i = 0; i < innerConnectors.Count; i++)
      {
        // Doors touching more than one such cell sit between regions that are both already linked.
        // They leave the list and are set to ID_ADD_STEP3.
        mySection.ConnectorList.Remove(innerConnectors[i]);
        section[innerConnectors[i].X, innerConnectors[i].Y] = ID_ADD_STEP3;
      }
      innerConnectors.Clear();

      // No candidate is left, but unlinked doors remain, so a random remaining door starts linking
      // again.
      if (inner.Count == 0 && mySection.ConnectorList.Count > 0)
      {
        inner.Add(mySection.ConnectorList[MyRandom.Next(mySection.ConnectorList.Count)]);
      }
    }
  }

  /// <summary>
  /// Collects every dead end first, then erases each one back toward its junction.
  /// changeCompletePath moves on only while the next cell is itself a dead end, and clearing a
  /// corridor cell turns its single path neighbour into one. Example: in a branch J-A-B-C ending at
  /// C, C is cleared, then B, then A; J, still with two path neighbours, stops the fill. Room cells
  /// coded 5 fall outside the 3 to 4 range and are never erased.
  /// </summary>
  private void removeDeadEnds()
  {
    byte[,] section = mySection.Data;
    Queue<Index2D> ends = new Queue<Index2D>();
    for (int x = 0; x < section.GetLength(0); x++)
      for (int y = 0; y < section.GetLength(1); y++)
      {
        if (isDeadEnd(section, x, y))
          ends.Enqueue(new Index2D(x, y));
      }

    while (ends.Count > 0)
    {
      Index2D cur = ends.Dequeue();
      // An end already cleared by an earlier fill no longer matches, so its fill returns at once.
      changeCompletePath(section, cur.X, cur.Y, ID_ADD_STEP3, 4, ID_NONE, true, NbOfRemovedTiles > 0 ? NbOfRemovedTiles : -1);
    }
  }

  private void improveWays()
  {
    // Checks every cell with removeStrangeEdges; cells changed earlier in the scan affect the
    // checks of later cells.
    byte[,] section = mySection.Data;
    for (int x = 0; x < section.GetLength(0); x++)
      for (int y = 0; y < section.GetLength(1); y++)
      {
        removeStrangeEdges(section, x, y);
      }
  }

  private void thickenWay()
  {
    // Example with RaiseHallwaysDistance 1: the range is 1, and only the four side cells have
    // offsets of length 1 or less, since the diagonals have length 1.414. Those side cells turn
    // ID_NEWHALLWAY if empty. New cells get code 7, not 4, so they are not widened again in the
    // same scan.
    byte[,] section = mySection.Data;
    for (int x = 0; x < section.GetLength(0); x++)
      for (int y = 0; y < section.GetLength(1); y++)
      {
        if (sectionValueIs(section, x, y, 4, false))
          putAround(section, x, y, RaiseHallwaysDistance, ID_NEWHALLWAY);
      }
  }


  /// <summary>
  /// Cells outside the grid match only when emptyAsNONE is set and val is ID_NONE.
  /// </summary>
  protected bool sectionValueIs(byte[,] section, int x, int y, byte val, bool emptyAsNONE)
  {
    var cellValue = getValueFromSection(section, x, y);
    if (cellValue == 255)
      return emptyAsNONE ? val == ID_NONE : false;
    return getValueFromSection(section, x, y) == val;
  }

  /// <summary>
  /// Range test with both ends included; cells outside the grid match only when emptyAsNONE is set
  /// and the range starts at ID_NONE.
  /// </summary>
  protected bool sectionValueIs(byte[,] section, int x, int y, byte from, byte to, bool emptyAsNONE)
  {
    var cellValue = getValueFromSection(section, x, y);
    if (cellValue == 255)
      return emptyAsNONE ? from == ID_NONE : false;
    byte val2 = getValueFromSection(section, x, y);
    return val2 >= from && val2 <= to;
  }

  /// <summary>
  /// 255 stands for outside the grid; the sectionValueIs overloads rely on it.
  /// </summary>
  private byte getValueFromSection(byte[,] section, int x, int y)
  {
    if(x<0 || x >= section.GetLength(0))
      return 255;
    if (y < 0 || y >= section.GetLength(1))
      return 255;
    return section[x, y];
  }


  /// <summary>
  /// Recursive four-way flood fill. It recolours the start cell and every connected cell whose code
  /// lies in [search1, search2] to the value to. That value must lie outside the range, or cells
  /// would be visited again without end; every call here keeps that rule. checkDeadEnd adds the
  /// dead-end test to each cell. amount caps the depth, and -1 never reaches 0, so it sets no
  /// limit. Recursion goes one call deeper for each cell along the path.
  /// </summary>
  private byte[,] changeCompletePath(byte[,] section, int x, int y, byte search1, byte search2, byte to, bool checkDeadEnd, int amount)
  {
    if (!sectionValueIs(section, x, y, search1, search2, false) || (checkDeadEnd && !isDeadEnd(section, x, y)) || amount == 0)
      return section;

    section[x, y] = to;

    try
    {
      section = changeCompletePath(section, x, y + 1, search1, search2, to, checkDeadEnd, amount - 1);
      section = changeCompletePath(section, x + 1, y, search1, search2, to, checkDeadEnd, amount - 1);
      section = changeCompletePath(section, x, y - 1, search1, search2, to, checkDeadEnd, amount - 1);
      section = changeCompletePath(section, x - 1, y, search1, search2, to, checkDeadEnd, amount - 1);
    }
    catch (Exception e)
    {
      // A deeper exception is logged; the directions not yet tried at this level are skipped, and
      // the grid is returned as it stands.
      Debug.Log("changeCompletePathError :o " + e.Message);
    }

    return section;
  }

  private bool isDeadEnd(byte[,] section, int x, int y)
  {
    // A dead end is a cell coded 3 or 4 with exactly three empty sides, counting cells outside the
    // grid as empty.
    if (!sectionValueIs(section, x, y, ID_ADD_STEP3, 4, false))
      return false;

    return countNeighbours(section, x, y, ID_NONE, true, false) == 3;
  }

  /// <summary>
  /// An empty cell qualifies when 7 of its 8 neighbours are code 4, or when 5 or 6 are and their
  /// offset sum leans one way by more than 7 minus that count. Example: 6 code 4 neighbours, with
  /// the left and upper-left missing, sum to (2,-1), and 2 &gt; 1, so the cell qualifies; with the
  /// top and bottom missing, the sum is (0,0) and it does not. Cells outside the grid are not
  /// counted.
  /// </summary>
  private bool canBeImproved(byte[,] section, int x, int y)
  {
    //has to be empty
    if (!sectionValueIs(section, x, y, ID_NONE, false))
      return false;

    int c = countNeighbours(section, x, y, 4, false, true);
    if (c == 7)
      return true;

    if (c >= 5 && c < 7)
    {
      var v = countNeighboursCenter(section, x, y, 4, false, true);
      return Mathf.Abs(v[0]) > (7 - c) || Mathf.Abs(v[1]) > (7 - c);
    }

    return false;
  }

  protected int countNeighbours(byte[,] section, int x, int y, byte search, bool emptyAsNONE, bool diagonal)
  {
    // Counts the four side neighbours, plus the four diagonals when diagonal is set, whose code
    // matches.
    return countNeighbours(section, x, y, search, search, emptyAsNONE, diagonal);
  }

  protected int countNeighbours(byte[,] section, int x, int y, byte from, byte to, bool emptyAsNONE, bool diagonal)
  {
    int ct = 0;

    //select unit at my array position
    if (sectionValueIs(section, x, y + 1, from, to, emptyAsNONE))
      ct++;
    if (sectionValueIs(section, x + 1, y, from, to, emptyAsNONE))
      ct++;
    if (sectionValueIs(section, x, y - 1, from, to, emptyAsNONE))
      ct++;
    if (sectionValueIs(section, x - 1, y, from, to, emptyAsNONE))
      ct++;

    if (diagonal)
    {
      if (sectionValueIs(section, x + 1, y + 1, from, to, emptyAsNONE))
        ct++;
      if (sectionValueIs(section, x + 1, y - 1, from, to, emptyAsNONE))
        ct++;
      if (sectionValueIs(section, x - 1, y - 1, from, to, emptyAsNONE))
        ct++;
      if (sectionValueIs(section, x - 1, y + 1, from, to, emptyAsNONE))
        ct++;
    }
    return ct;
  }

  protected int[] countNeighboursCenter(byte[,] section, int x, int y, byte search, bool emptyAsNONE, bool diagonal)
  {
    int valX = 0, valY = 0, ct = 0;
    // Returns {x sum, y sum, count} of the unit offsets of matching neighbours, so the sums point
    // toward where the matches cluster. Example: matches at the right and upper right give {2, 1,
    // 2}.
    if (sectionValueIs(section, x, y + 1, search, emptyAsNONE))
    {
      valY++;
      ct++;
    }
    if (sectionValueIs(section, x + 1, y, search, emptyAsNONE))
    {
      valX++;
      ct++;
    }
    if (sectionValueIs(section, x, y - 1, search, emptyAsNONE))
    {
      valY--;
      ct++;
    }
    if (sectionValueIs(section, x - 1, y, search, emptyAsNONE))
    {
      valX--;
      ct++;
    }
    if (diagonal)
    {
      if (sectionValueIs(section, x + 1, y + 1, search, emptyAsNONE))
      {
        valX++;
        valY++;
        ct++;
      }
      if (sectionValueIs(section, x + 1, y - 1, search, emptyAsNONE))
      {
        valX++;
        valY--;
        ct++;
      }
      if (sectionValueIs(section, x - 1, y - 1, search, emptyAsNONE))
      {
        valX--;
        valY--;
        ct++;
      }
      if (sectionValueIs(section, x - 1, y + 1, search, emptyAsNONE))
      {
        valX--;
        valY++;
        ct++;
      }
    }
    return new int[3] { valX, valY, ct };
  }

  /// <summary>
  /// Same as above, but matches a code range with both ends included.
  /// </summary>
  protected int[] countNeighboursCenter(byte[,] section, int x, int y, byte search0, byte search1, bool emptyAsNONE, bool diagonal)
  {
    int valX = 0, valY = 0, ct = 0;
    if (sectionValueIs(section, x, y + 1, search0, search1, emptyAsNONE))
    {
      valY++;
      ct++;
    }
    if (sectionValueIs(section, x + 1, y, search0, search1, emptyAsNONE))
    {
      valX++;
      ct++;
    }
    if (sectionValueIs(section, x, y - 1, search0, search1, emptyAsNONE))
    {
      valY--;
      ct++;
    }
    if (sectionValueIs(section, x - 1, y, search0, search1, emptyAsNONE))
    {
      valX--;
      ct++;
    }
    if (diagonal)
    {
      if (sectionValueIs(section, x + 1, y + 1, search0, search1, emptyAsNONE))
      {
        valX++;
        valY++;
        ct++;
      }
      if (sectionValueIs(section, x + 1, y - 1, search0, search1, emptyAsNONE))
      {
        valX++;
        valY--;
        ct++;
      }
      if (sectionValueIs(section, x - 1, y - 1, search0, search1, emptyAsNONE))
      {
        valX--;
        valY--;
        ct++;
      }
      if (sectionValueIs(section, x - 1, y + 1, search0, search1, emptyAsNONE))
      {
        valX--;
        valY++;
        ct++;
      }
    }
    return new int[3] { valX, valY, ct };
  }

  /// <summary>
  /// Returns the first room whose isIn accepts the point, or null.
  /// </summary>
  protected RoomDefinition getRoomAt(SectionDefinition section, int x, int y)
  {
    foreach (var room in section.RoomList)
    {
      if (room.isIn(x, y))
        return room;
    }
    return null;
  }

  private int lineCount(byte[,] section, int x, int y, int dx, int dy, int distance, byte find, bool emptyAsNONE)
  {
    if (distance > 0)
      return lineCount(section, x + dx, y + dy, dx, dy, distance - 1, find, emptyAsNONE) + (sectionValueIs(section, x, y, find, emptyAsNONE) ? 1 : 0);
    return 0;
  }

  /// <summary>
  /// Fills a qualifying empty cell by shifting the path next to it one step toward the open side.
  /// It looks at the three cells in the row or column behind the cell, away from the open side.
  /// When at least two of them each have exactly two sides coded 3 to 5, those cells move forward
  /// one step, and the cell they leave becomes ID_NONE. The walk then repeats one step further
  /// toward the open side until a cell no longer qualifies.
  /// </summary>
  private byte[,] removeStrangeEdges(byte[,] section, int x, int y)
  {
    if (!canBeImproved(section, x, y))
      return section;

    //which direction has an entrance?
    int mx = 0;
    int my = 0;

    // Later tests overwrite earlier ones: with empty cells both above and below, my ends as -1. If
    // both mx and my are set, neither branch runs.
    if (sectionValueIs(section, x, y + 1, ID_NONE, true))
      my = 1;
    if (sectionValueIs(section, x + 1, y, ID_NONE, true))
      mx = 1;
    if (sectionValueIs(section, x, y - 1, ID_NONE, true))
      my = -1;
    if (sectionValueIs(section, x - 1, y, ID_NONE, true))
      mx = -1;

    bool[] hasAllNeighbour = new bool[3];

    if (mx == 0)
    {
      hasAllNeighbour[0] = countNeighbours(section, x, y - my, ID_ADD_STEP3, 5, false, false) == 2;
      hasAllNeighbour[1] = countNeighbours(section, x + 1, y - my, ID_ADD_STEP3, 5, false, false) == 2;
      hasAllNeighbour[2] = countNeighbours(section, x - 1, y - my, ID_ADD_STEP3, 5, false, false) == 2;

      int good = (hasAllNeighbour[0] ? 1 : 0) + (hasAllNeighbour[1] ? 1 : 0) + (hasAllNeighbour[2] ? 1 : 0);
      if (good < 2)
        return section;


      if (hasAllNeighbour[0])
      {
        // Copies the code forward, so doors, linked corridors and linked rooms keep their codes.
        section[x, y] = section[x, y - my];
        section[x, y - my] = ID_NONE;
      }

      if (hasAllNeighbour[1])
      {
        section[x + 1, y] = section[x + 1, y - my];
        section[x + 1, y - my] = ID_NONE;
      }
      if (hasAllNeighbour[2])
      {
        section[x - 1, y] = section[x - 1, y - my];
        section[x - 1, y - my] = ID_NONE;
      }

      // When only the two side cells moved, the centre cell between them gets code 4.
      if (good == 2 && !hasAllNeighbour[0])
        section[x, y] = 4;

      return removeStrangeEdges(section, x, y + my);
    }

    if (my == 0)
    {
      // The same shift along the x axis, looking one column back from the open side.
      hasAllNeighbour[0] = countNeighbours(section, x - mx, y, ID_ADD_STEP3, 5, false, false) == 2;
      hasAllNeighbour[1] = countNeighbours(section, x - mx, y + 1, ID_ADD_STEP3, 5, false, false) == 2;
      hasAllNeighbour[2] = countNeighbours(section, x - mx, y - 1, ID_ADD_STEP3, 5, false, false) == 2;

      int good = (hasAllNeighbour[0] ? 1 : 0) + (hasAllNeighbour[1] ? 1 : 0) + (hasAllNeighbour[2] ? 1 : 0);
      if (good < 2)
        return section;


      if (hasAllNeighbour[0])
      {
        section[x, y] = section[x - mx, y];
        section[x - mx, y] = ID_NONE;
      }

      if (hasAllNeighbour[1])
      {
        section[x, y + 1] = section[x - mx, y + 1];
        section[x - mx, y + 1] = ID_NONE;
      }
      if (hasAllNeighbour[2])
      {
        section[x, y - 1] = section[x - mx, y - 1];
        section[x - mx, y - 1] = ID_NONE;
      }

      if (good == 2 && !hasAllNeighbour[0])
        section[x, y] = 4;
      return removeStrangeEdges(section, x + mx, y);
    }

    return section;
  }

  private byte[,] putAround(byte[,] section, int x, int y, float maxdistance, byte newID)
  {
    // Fills each ID_NONE cell whose offset lies within a Euclidean distance of maxdistance; cells
    // already coded and cells outside the grid are left as they are.
    int range = Mathf.FloorToInt(maxdistance);
    for (int tx = -range; tx <= range; tx++)
      for (int ty = -range; ty <= range; ty++)
      {
        if (new Vector2(tx, ty).magnitude > maxdistance)
          continue;
        if (sectionValueIs(section, x + tx, y + ty, ID_NONE, false))
          section[x + tx, y + ty] = newID;
      }

    return section;

  }

  /// <summary>
  /// Placed room: Inner is the area of grid cells it covers, and Outer is Inner grown by one cell
  /// on each side for spacing checks. The rotation index picks which door, entrance and orientation
  /// data of RoomInfo apply.
  /// </summary>
  public class RoomDefinition : ISerializable
  {
    public string ID;
    public DungeonRoomInfo RoomInfo;
    public Rect Inner;
    public Rect Outer;

    int m_curRotation;

    public RoomDefinition(string id, DungeonRoomInfo roomInfo, Rect dim)
    {
      ID = id;
      RoomInfo = roomInfo;
      Inner = dim;
      refreshOuter();
    }

    /// <summary>
    /// RoomInfo is not stored, so after either stream constructor it is null. EntrancePosition,
    /// DoorList and hasConnectorAt need it assigned before use.
    /// </summary>
    public RoomDefinition(MemoryStream ms)
    {
      byte version = CUtils.ReadFromStreamByte(ms);
      if (version == 0)
      {
        ID = CUtils.ReadFromStreamString(ms);
        Inner = CUtils.ReadFromStreamRect(ms);
        m_curRotation = CUtils.ReadFromStreamInt(ms);
      }
      else
        throw new Exception("Illegal version");

      refreshOuter();
    }

    public RoomDefinition(MemoryStream ms, bool multiplayer)
    {
      ID = CUtils.ReadFromStreamString(ms);
      Inner = CUtils.ReadFromStreamRect(ms);
      m_curRotation = CUtils.ReadFromStreamInt(ms);
      refreshOuter();

    }

    public float CenterX
    {
      get
      {
        // Floor of the midpoint; Inner from 4 to 11 gives 7.5, floored to 7.
        return Mathf.Floor((Inner.max.x + Inner.min.x) / 2f);
      }
    }

    public float CenterY
    {
      get
      {
        return Mathf.Floor((Inner.max.y + Inner.min.y) / 2f);
      }
    }

    public bool isTooClose(RoomDefinition other)
    {
      // Spacing test: the Outer rects, each one cell larger than Inner, must not overlap.
      return Outer.Overlaps(other.Outer);
    }

    public bool isIn(ConnectorDefinition cd)
    {
      // Includes both edges of Outer but leaves out its four corner points.
      return cd.X >= Outer.xMin && cd.X <= Outer.xMax && cd.Y >= Outer.yMin && cd.Y <= Outer.yMax && !((cd.X == Outer.xMin || cd.X == Outer.xMax) && (cd.Y == Outer.yMin || cd.Y == Outer.yMax));
    }

    public bool isIn(int x, int y)
    {
      // Includes xMax and yMax, which lie one cell beyond what addToSection fills, and leaves out
      // the four corner points of Inner.
      return x >= Inner.xMin && x <= Inner.xMax && y >= Inner.yMin && y <= Inner.yMax && !((x == Inner.xMin || x == Inner.xMax) && (y == Inner.yMin || y == Inner.yMax));
    }

    public byte[,] addToSection(byte[,] section, byte val)
    {
      // The max edges are exclusive, so exactly width by height cells are written; the caller must
      // keep Inner inside the grid.
      for (int tx = (int)Inner.xMin; tx < (int)Inner.xMax; tx++)
        for (int ty = (int)Inner.yMin; ty < (int)Inner.yMax; ty++)
        {
          section[tx, ty] = val;
        }
      return section;
    }

    public void move(int dx, int dy)
    {
      // Keeps the size and shifts the corner; recalcBounds and increaseBorder use it to keep rooms
      // aligned with the grid.
      Inner = new Rect(Inner.xMin + dx, Inner.yMin + dy, Inner.size.x, Inner.size.y);
      refreshOuter();
    }

    public bool hasConnectorAt(int x, int y)
    {
      // Door offsets for the current rotation, taken relative to Inner's min corner.
      foreach (Index2D p in RoomInfo.getDoorList(m_curRotation))
      {
        if (Inner.min.x + p.X == x && Inner.min.y + p.Y == y)
          return true;
      }
      return false;
    }

    public void RotateRoomTo(int i)
    {
      rotateRoom(i);
    }

    public void RotateRoomRandom(System.Random rnd)
    {
      rotateRoom(rnd.Next(4));
    }

    private void rotateRoom(int rot)
    {
      // Swaps width and height only when the new rotation's parity differs from the current one.
      // Example: a 7x5 room at rotation 0 turned to 1 becomes 5x7; from 1 to 3, no swap happens.
      // The min corner stays fixed.
      int realrot = rot % 4;
      if (m_curRotation % 2 != realrot % 2)
      {
        Inner = new Rect(Inner.min.x, Inner.min.y, Inner.size.y, Inner.size.x);
        refreshOuter();
      }


      m_curRotation = realrot;
    }

    private void refreshOuter()
    {
      Outer = new Rect(Inner.xMin - 1, Inner.yMin - 1, Inner.size.x + 2, Inner.size.y + 2);
    }

    public Vector2 EntrancePosition
    {
      get
      {
        return RoomInfo.getEntrancePosition(m_curRotation);
      }
    }

    public EDirection EntranceDirection
    {
      get
      {
        return RoomInfo.getEntranceDirection(m_curRotation);
      }
    }

    public IEnumerable<Index2D> DoorList
    {
      get
      {
        return RoomInfo.getDoorList(m_curRotation);
      }
    }

    public int RotationID
    {
      get
      {
        return m_curRotation;
      }
    }

    public float RotationY
    {
      get
      {
        // Quarter turns in degrees: rotation 3 gives 270.
        return 90f * m_curRotation;
      }
    }

    public void Serialize(MemoryStream ms)
    {
      // Version byte 0, then ID, Inner and rotation, in the order the stream constructor reads
      // them.
      CUtils.WriteToStream(ms, (byte)0);
      CUtils.WriteToStream(ms, ID);
      CUtils.WriteToStream(ms, Inner);
      CUtils.WriteToStream(ms, m_curRotation);
    }

    public void SerializeMP(MemoryStream ms)
    {
      CUtils.WriteToStream(ms, ID);
      CUtils.WriteToStream(ms, Inner);
      CUtils.WriteToStream(ms, m_curRotation);
    }
  }

  /// <summary>
  /// A door point in grid coordinates. Equals is not overridden, so List.Remove finds the same
  /// object only, while Contains below compares coordinates.
  /// </summary>
  public class ConnectorDefinition
  {
    public int X, Y, SectionID = -1;

    public ConnectorDefinition(int x, int y)
    {
      X = x;
      Y = y;
    }

    public static bool Contains(List<ConnectorDefinition> cds, int x, int y)
    {
      foreach (var d in cds)
      {
        if (d.X == x && d.Y == y)
          return true;
      }
      return false;
    }
  }

  /// <summary>
  /// The generated grid with its position and rooms. ConnectorList is not written to any stream,
  /// and both stream constructors leave it null.
  /// </summary>
  public class SectionDefinition : ISerializable
  {
    public int PosX;
    public int PosY;
    public byte[,] Data;

    public List<RoomDefinition> RoomList;
    public List<ConnectorDefinition> ConnectorList;

    public SectionDefinition()
    {
      RoomList = new List<RoomDefinition>();
      ConnectorList = new List<ConnectorDefinition>();
    }

    /// <summary>
    /// lenX * lenY is computed as a long so that a large product, such as 50000 by 50000 at 2.5
    /// billion, is not wrapped by int overflow before the remaining-bytes check.
    /// </summary>
    public SectionDefinition(MemoryStream ms)
    {
      byte version = CUtils.ReadFromStreamByte(ms);
      if (version == 0)
      {
        PosX = CUtils.ReadFromStreamInt(ms);
        PosY = CUtils.ReadFromStreamInt(ms);
        int lenX = readCount(ms);
        int lenY = readCount(ms);
        if ((long)lenX * lenY > ms.Length - ms.Position)
          throw new Exception("Illegal size");
        Data = new byte[lenX, lenY];
        // Reads y in the outer loop and x in the inner loop, matching Serialize.
        for (int y = 0; y < lenY; y++)
          for (int x = 0; x < lenX; x++)
          {
            Data[x, y] = CUtils.ReadFromStreamByte(ms);
          }

        int cnt = readCount(ms);
        RoomList = new List<RoomDefinition>(cnt);
        for (int i = 0; i < cnt; i++)
          RoomList.Add(new RoomDefinition(ms));
      }
      else
        throw new Exception("Illegal version");
    }

    /// <summary>
    /// The multiplayer format has no grid, so Data stays null here.
    /// </summary>
    public SectionDefinition(MemoryStream ms, bool multiplayer)
    {
      PosX = CUtils.ReadFromStreamInt(ms);
      PosY = CUtils.ReadFromStreamInt(ms);
      int cnt = readCount(ms);
      RoomList = new List<RoomDefinition>(cnt);
      for (int i = 0; i < cnt; i++)
        RoomList.Add(new RoomDefinition(ms, true));

    }

    /// <summary>
    /// Crops Data to the box around its non-empty cells and shifts PosX, PosY and every room to
    /// match. The box starts at the centre cell, so an all-empty grid becomes 1x1. Example: a 29x27
    /// grid used from x 3 to 25 and y 2 to 24 becomes 23x23, PosX grows by 3, PosY by 2, and the
    /// rooms move by (-3,-2).
    /// </summary>
    public void recalcBounds()
    {
      int minX = Data.GetLength(0) / 2;
      int maxX = Data.GetLength(0) / 2;
      int minY = Data.GetLength(1) / 2;
      int maxY = Data.GetLength(1) / 2;

      for (int x = 0; x < Data.GetLength(0); x++)
        for (int y = 0; y < Data.GetLength(1); y++)
        {
          if (Data[x, y] != ID_NONE)
          {
            if (minX > x)
              minX = x;

            if (maxX < x)
              maxX = x;

            if (minY > y)
              minY = y;

            if (maxY < y)
              maxY = y;
          }
        }

      // now build section
      byte[,] right = new byte[maxX - minX + 1, maxY - minY + 1];
      for (int x = 0; x < right.GetLength(0); x++)
        for (int y = 0; y < right.GetLength(1); y++)
        {
          right[x, y] = Data[x + minX, y + minY];
        }

      Data = right;
      PosX += minX;
      PosY += minY;

      for (int i = 0; i < RoomList.Count; i++)
        RoomList[i].move(-minX, -minY);
    }

    /// <summary>
    /// Pads the grid with amount empty cells on each side and moves the rooms by the same amount;
    /// PosX and PosY are left unchanged.
    /// </summary>
    public void increaseBorder(int amount)
    {
      if (amount < 1)
        return;

      byte[,] right = new byte[Data.GetLength(0) + 2 * amount, Data.GetLength(1) + 2 * amount];

      for (int x = 0; x < Data.GetLength(0); x++)
        for (int y = 0; y < Data.GetLength(1); y++)
        {
          right[x + amount, y + amount] = Data[x, y];
        }

      Data = right;

      for (int i = 0; i < RoomList.Count; i++)
        RoomList[i].move(amount, amount);
    }

    public bool isTooClose(bool isRoom, SectionDefinition other)
    {
      // Compares this section's plain rect with the other's rect, using the other's rect grown by
      // one cell when isRoom is set.
      return getRect(false).Overlaps(other.getRect(isRoom));
    }

    /// <summary>
    /// Lists the non-empty cells on one grid edge: 0 is the top row, 1 the right column, 2 the
    /// bottom row, and 3 the left column. Any other value returns an empty list.
    /// </summary>
    public List<ConnectorDefinition> calcCornerPoints(int dir)
    {
      List<ConnectorDefinition> ret = new List<ConnectorDefinition>();
      if (dir == 0) //north
      {
        for (int i = 0; i < Data.GetLength(0); i++)
        {
          if (Data[i, Data.GetLength(1) - 1] != ID_NONE)
            ret.Add(new ConnectorDefinition(i, Data.GetLength(1) - 1));
        }
      }
      if (dir == 1) //east
      {
        for (int i = 0; i < Data.GetLength(1); i++)
        {
          if (Data[Data.GetLength(0) - 1, i] != ID_NONE)
            ret.Add(new ConnectorDefinition(Data.GetLength(0) - 1, i));
        }
      }
      if (dir == 2) //south
      {
        for (int i = 0; i < Data.GetLength(0); i++)
        {
          if (Data[i, 0] != ID_NONE)
            ret.Add(new ConnectorDefinition(i, 0));
        }
      }
      if (dir == 3) //west
      {
        for (int i = 0; i < Data.GetLength(1); i++)
        {
          if (Data[0, i] != ID_NONE)
            ret.Add(new ConnectorDefinition(0, i));
        }
      };

      return ret;
    }

    private Rect getRect(bool outer)
    {
      if (outer)
        return new Rect(PosX - 1, PosY - 1, Data.GetLength(0) + 2, Data.GetLength(1) + 2);
      else
        return new Rect(PosX, PosY, Data.GetLength(0), Data.GetLength(1));
    }

    public Rect getRoomPosition(int id)
    {
      // Room rect shifted by the section position, one cell smaller per axis than Inner. Example:
      // Inner at (4,6) sized 7x9, with PosX 10 and PosY 20, gives (14, 26, 6, 8).
      return new Rect(RoomList[id].Inner.xMin + PosX, RoomList[id].Inner.yMin + PosY, RoomList[id].Inner.xMax - RoomList[id].Inner.xMin - 1, RoomList[id].Inner.yMax - RoomList[id].Inner.yMin - 1);
    }

    public void Serialize(MemoryStream ms)
    {
      // Version byte 0, position, dimensions, then the cells with y in the outer loop, then the
      // rooms.
      CUtils.WriteToStream(ms, (byte)0);
      CUtils.WriteToStream(ms, PosX);
      CUtils.WriteToStream(ms, PosY);
      CUtils.WriteToStream(ms, Data.GetLength(0));
      CUtils.WriteToStream(ms, Data.GetLength(1));
      for (int y = 0; y < Data.GetLength(1); y++)
        for (int x = 0; x < Data.GetLength(0); x++)
        {
          CUtils.WriteToStream(ms, Data[x, y]);
        }

      CUtils.WriteToStream(ms, RoomList.Count);
      foreach (var r in RoomList)
        r.Serialize(ms);
    }

    public void SerializeMP(MemoryStream ms)
    {
      // Position and rooms only, without the grid.
      CUtils.WriteToStream(ms, PosX);
      CUtils.WriteToStream(ms, PosY);

      CUtils.WriteToStream(ms, RoomList.Count);
      foreach (var r in RoomList)
        r.SerializeMP(ms);
    }
  }
}
